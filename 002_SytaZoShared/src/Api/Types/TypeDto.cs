/*
 * Immutable record carrying a type's ids, optional extension and fundraise values, default flag,
 * translated texts and identifier.
 */
namespace SytaZo.Shared.Api.Types;

public record TypeDto(
    int Id,
    int? ObjectExtensionId,
    int? FundraiseValue,
    bool IsDefault,
    string TranslatedName,
    string TranslatedDescription,
    string TranslatedChildName,
    string TranslatedChildDescription,
    string TypeName,
    string? Identifier);
