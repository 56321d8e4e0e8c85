/*
 * Binds a string identifier to a URL; unlike IdentifierDto, the Url is required rather than
 * nullable.
 */
namespace SytaZo.Shared.Api.General;

public record Link(string Identifier, Uri Url);
