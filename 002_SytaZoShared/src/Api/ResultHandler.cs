/*
 * Converts an HttpResponseMessage into a Result<T>. A non-success status gives a failed result
 * whose description is the caller's text or the response body. A success status has its body
 * deserialized as JSON into Item. ErrorResult builds every failure result. Deserialization uses
 * this class's private options, which only turn on case-insensitive matching, rather than
 * JsonSerializerHelper.DefaultSerializerOptions.
 */
namespace SytaZo.Shared.Api;

using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Bonigi.Common;

/// <summary>
/// Turns http responses from the api into results
/// </summary>
internal static class ResultHandler
{

    #region Public

    /// <summary>
    /// Handles the result of an http response from the api
    /// </summary>
    public static async Task<Result<T>> HandleResultAsync<T>(this HttpResponseMessage response, T itemIfUnsuccsesful = default!, string? descriptionIfUnsuccessful = null, CancellationToken cancellationToken = default)
    {
        // The body is read only when no description is supplied, and the cancellation token is not
        // passed to that read.
        if (!response.IsSuccessStatusCode)
            return ErrorResult(response.IsSuccessStatusCode, response.StatusCode, descriptionIfUnsuccessful ?? await response.Content.ReadAsStringAsync().ConfigureAwait(false),itemIfUnsuccsesful);

        using (var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
        {
            T? entity = default;
            try
            {
                // A token already cancelled gives a failed result with itemIfUnsuccsesful and a
                // fixed message, before any JSON is parsed.
                if (cancellationToken.IsCancellationRequested)
                {
                    return ErrorResult(false, response.StatusCode, "Result handler CANCELLED", itemIfUnsuccsesful);
                }
                // An empty body skips deserialization, so a success response with no content gives
                // a successful result with Item left at default(T).
                if (stream.Length > 0)
                {
                    entity = await JsonSerializer.DeserializeAsync<T>(stream, _serializerOptions, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Any exception here, including cancellation during deserialization, gives a
                // failed result with the exception message and default(T), not itemIfUnsuccsesful.
                return ErrorResult(false, response.StatusCode, e.Message, default(T));
            }
            return new Result<T>()
            {
                StatusCode = response.StatusCode,
                Success = response.IsSuccessStatusCode,
                Item = entity,
                Description = string.Empty
            };
        }
    }
    #endregion

    public static Result<T> ErrorResult<T>(bool isSuccessStatusCode, System.Net.HttpStatusCode statusCode, string message, T? item = default )
    {
        return new Result<T>
        {
            StatusCode = statusCode,
            Success = isSuccessStatusCode,
            Item = item,
            Description = message
        };
    }

    /// <summary>
    /// SerializerOptions which every API call uses
    /// </summary>
    private static JsonSerializerOptions _serializerOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };
}
