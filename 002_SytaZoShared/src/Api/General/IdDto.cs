/*
 * Pairs an integer identifier with an optional URL of its resource, compared by value.
 */
namespace SytaZo.Shared.Api.General;

public record IdDto(int Id, Uri? ResourceUrl);
