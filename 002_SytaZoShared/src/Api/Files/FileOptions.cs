namespace SytaZo.Shared.Api.Files;

/// <summary>
/// Defines the options for a file export operation.
/// </summary>
/// <param name="Name">  The name of the output file. </param>
/// <param name="FileType"> The file type of the output (but determined in the host service) </param>
/// <param name="Columns"> Defines how many columns are in the output and the data sourcing. </param>
public record FileOptions(
    string Name,
    string SheetName,
    FileType FileType,
    IList<FileColumn> Columns
);
