/*
 * Request body that carries the sequence of short URL targets to generate.
 */
namespace SytaZo.Shared.Api.ShortUrl;

public record GenerateShortUrlPost(IEnumerable<ShortUrlTarget> Targets);
