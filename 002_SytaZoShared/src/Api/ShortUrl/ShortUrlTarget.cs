/*
 * Immutable record for one short URL target: two strings, integer parameters, and an authority
 * string.
 */
namespace SytaZo.Shared.Api.ShortUrl;

public record ShortUrlTarget(string Id, string Identifier, IEnumerable<int> Parameters, string Authority);
