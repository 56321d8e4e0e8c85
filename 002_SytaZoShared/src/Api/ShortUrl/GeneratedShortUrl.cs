/*
 * Immutable short URL result carrying its id and URI, plus an error flag and details.
 */
using System;

namespace SytaZo.Shared.Api.ShortUrl
{
    public record GeneratedShortUrl(
        string Id,
        Uri ShortUri,
        bool HasError,
        string ErrorDetails);
}
