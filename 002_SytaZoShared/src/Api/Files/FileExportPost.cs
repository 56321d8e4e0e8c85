namespace SytaZo.Shared.Api.Files;

/// <summary>
/// This would be the body of an endpoint to request a new file generation.
/// </summary>
/// <param name="Options"> Deifnition of the output file</param>
/// <param name="Endpoints">  List of endpoints that must first be executed to produce the data to be output.</param>
public record FileExportPost(
    FileOptions Options,
    IList<TargetEndpoint> Endpoints
);
