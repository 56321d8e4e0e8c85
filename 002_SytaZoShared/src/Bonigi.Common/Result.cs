using System.Net;

namespace Bonigi.Common;

/// <summary>
/// The outcome of a call: whether it succeeded, its item, a description and the http status code
/// </summary>
public class Result<T>
{
    /// <summary>
    /// Callers check Success before trusting Item.
    /// </summary>
    public bool Success { get; set; }
    public T? Item { get; set; }
    public string? Description { get; set; }
    public HttpStatusCode StatusCode { get; set; }

    public Result()
    {
    }

    /// <summary>
    /// The error text goes into Description. The status defaults to OK even when success is false.
    /// </summary>
    public Result(bool success, T? value, string? error, HttpStatusCode statusCode = HttpStatusCode.OK)
    {
        Success = success;
        Item = value;
        Description = error;
        StatusCode = statusCode;
    }
}
