namespace SytaZo.Shared.Api.Files;

/// <summary>
/// When used in <see cref="FileEndpoint.Columns"/>, describes a given column
/// within an API file. The <paramref name="Order"/> is useful to make sure the columns are always
/// put in the same position within the file in case the API response changes.
/// When this value is higher than the number of columns in a given API response,
/// the column will be appended to the end of the file.
/// </summary>
public record FileColumn(string Name, string TargetIdentifier, string Field, uint Order);
