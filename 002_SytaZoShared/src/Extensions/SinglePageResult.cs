/*
 * Holds one page of items together with the overall total count and the HTTP status.
 */
using SytaZo.Shared.Api;

namespace SytaZo.Shared.Extensions;

using System.Net;
using System.Text.Json;

public record struct SinglePageResult<T>(IList<T> Items, int TotalCount, HttpStatusCode StatusCode);
