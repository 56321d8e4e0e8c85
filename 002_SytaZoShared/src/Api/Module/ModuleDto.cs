/*
 * Module as returned, with a string Id and translated name and description.
 */
namespace SytaZo.Shared.Api.Module;

public record ModuleDto(
    string Id,
    string TranslatedName,
    string? TranslatedDescription,
    string Identifier,
    bool IsActive);
