/*
 * Generates and decodes short URLs through the web API. GenerateShortUrlsAsync validates the
 * target list locally and returns a failed Result with an empty list on any violation. Otherwise
 * both methods await the WebApiService refresh step, send the request through the shared
 * HttpClient and let ResultHandler turn the response into a Result.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.ShortUrl;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.ApiKey
{
    public class ShortUrlEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;
        public ShortUrlEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }
        public async Task<Result<IList<GeneratedShortUrl>>> GenerateShortUrlsAsync(GenerateShortUrlPost payload)
        {
            // The checks run in order: size, then emptiness, then unique ids. Exactly 1000 targets
            // still pass; 1001 fail.
            if (payload.Targets.Count() > 1000)
                return new Result<IList<GeneratedShortUrl>>(false, new List<GeneratedShortUrl>(), "Tokens cannot exceed 1000", System.Net.HttpStatusCode.BadRequest);
            if (!payload.Targets.Any())
                return new Result<IList<GeneratedShortUrl>>(false, new List<GeneratedShortUrl>(), "Atleast 1 target is required", System.Net.HttpStatusCode.BadRequest);
            // Targets are grouped by Id and any group with more than one member fails the batch;
            // for example, ids 1, 2, 1 produce a group for 1 of size two.
            if (payload.Targets.GroupBy(s => s.Id).Any(g => g.Count() > 1))
                return new Result<IList<GeneratedShortUrl>>(false, new List<GeneratedShortUrl>(), "Each Id for your targets must be unique", System.Net.HttpStatusCode.BadRequest);
            await _webApiService.RefreshIfNessesaryAsync();
            var stringContent = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), Encoding.UTF8, "application/json");
            return await ResultHandler.HandleResultAsync<IList<GeneratedShortUrl>>(await _httpClient.PostAsync($"api/v1/shortUrl", stringContent));
        }
        /// <summary>
        /// No local validation happens here; a null shortUrl makes the ToString call below throw a
        /// NullReferenceException after the refresh has already run.
        /// </summary>
        public async Task<Result<GenericSingleResponse<Uri>>> DecodeShortUrlAsync(Uri shortUrl)
        {
            await _webApiService.RefreshIfNessesaryAsync();
            StringBuilder query = new StringBuilder("?");
            // The full URL text is sent as the shortUrl query parameter of a GET to
            // api/v1/shortUrl.
            query.AddQueryParameter(nameof(shortUrl), shortUrl.ToString());
            return await ResultHandler.HandleResultAsync<GenericSingleResponse<Uri>>(await _httpClient.GetAsync($"api/v1/shortUrl{query}"));
        }
    }
}
