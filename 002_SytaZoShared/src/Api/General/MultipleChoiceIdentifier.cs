namespace SytaZo.Shared.Api.General;

/// <summary>
/// Represents a multiple-choice identifier with an ID and a translated name.
/// </summary>
/// <param name="Id"> Id that represents the chosen value within the multiple-choice question pool.</param>
/// <param name="Identifier"> Alternative identifier / label for the multiple-choice value.</param>
/// <param name="TranslatedName"> The translated name of the multiple-choice identifier (always requested as the current authenticated user).</param>
/// <param name="IdGuid"> In some cases, the Id is implemented as a GUID.  This property is mutually exclusive with the Id property.</param>
public record MultipleChoiceIdentifier<T>(int? Id, string? Identifier, string? TranslatedName, Guid? IdGuid, T Value);

/// <summary>
/// Very similar to a MultipleChoiceItem, but without the name translated and therefore for very high performance purposes.
/// </summary>
public record MultipleChoiceIdentifierSlim(int? Id, string? Identifier, Guid? IdGuid);
