using System.Collections;

namespace SytaZo.Shared.Api.Files;

/// <summary>
/// When used in <see cref="FileEndpoint.Targets"/>, this describes
/// a given API request required to populate columns.
/// </summary>
/// <param name="Identifier">A unique name that will be referenced in
/// <see cref="FileColumn.TargetIdentifier"/> when requesting columns.
///
/// Used internally only to specify the API request from which to pull
/// the columns from.</param>
public record TargetEndpoint(
    string Identifier,
    string RelativeUrl,
    uint ProcessPriority,
    IDictionary PathParameters,
    IList<TargetEndpointRelation> Relationships);
