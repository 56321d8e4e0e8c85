/*
 * Sends GET requests that carry a body, which HttpClient.GetAsync has no parameter for, by
 * building the request message and passing it to SendAsync.
 */
namespace SytaZo.Shared.Services.Extensions
{
    public static class HttpClientExtensions
    {
        public static async Task<HttpResponseMessage> GetWithBodyAsync(this HttpClient client, string requestUri,
            HttpContent content, CancellationToken cancellationToken = default)
        {
            // The response is returned as is, whatever its status code, so callers check success
            // themselves.
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri) { Content = content };
            return await client.SendAsync(requestMessage, cancellationToken);
        }

        /// <summary>
        /// A null Uri makes HttpClient resolve the request against its BaseAddress.
        /// </summary>
        public static async Task<HttpResponseMessage> GetWithBodyAsync(this HttpClient client, Uri? requestUri,
            HttpContent content, CancellationToken cancellationToken = default)
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri) { Content = content };
            return await client.SendAsync(requestMessage, cancellationToken);
        }
    }
}
