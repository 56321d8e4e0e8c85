/*
 * Record that pairs any HttpStatusCode value with a description and an error code string.
 */
using System.Net;

namespace SytaZo.Shared.Api.StatusCodes;

public record Unauthorized401Result(HttpStatusCode HttpStatusCode, string Description, string ErrorCode);
