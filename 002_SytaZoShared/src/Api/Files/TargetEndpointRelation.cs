namespace SytaZo.Shared.Api.Files;

/// <summary>
/// When <see cref="TargetEndpoint"/>s are related between each other (have common fields)
/// those relations can be described using this structure. If a <see cref="TargetEndpoint"/>
/// has dependencies, then it will be processed after its dependencies are processed
/// </summary>
public record TargetEndpointRelation(
    string TargetIdentifier,
    string? QueryParameterName,
    string? PathParameterName,
    string RelatedToField);
