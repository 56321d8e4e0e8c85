namespace SytaZo.Shared.Api.Function;

/// <summary>
/// A data transfer object that represents a function.
/// </summary>
/// <param name="Id"> A unique identifier for the function entity.</param>
/// <param name="TranslatedName"> The translated name of the function entity.  Translated in the context of the regular user requesting it.</param>
/// <param name="TranslatedDescription"> The translated description of the function entity.  Translated in the context of the regular user requesting it.</param>
/// <param name="Identifier"> An identifier for endpoint linkage and duplicate protection.</param>
/// <param name="IsActive"> Indicator which can be used for new entries moving them from InReview to Active.</param>
public record FunctionDto(
    int Id,
    string? TranslatedName,
    string? TranslatedDescription,
    string Identifier,
    bool IsActive);
