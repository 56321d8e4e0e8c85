/*
 * Empty record with no members, so any two instances of the same runtime type compare equal.
 */
namespace SytaZo.Shared.Api.SystemLog;

public record SystemLogDto
{
}
