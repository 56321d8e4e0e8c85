/*
 * Sends authenticated GET requests to limited web API endpoints using a bearer token held in the
 * "token/limited" cookie. Each public method reads that cookie and, if it is blank, asks the web
 * API service's limited-token component for a token and reads the cookie again. It then
 * deserializes the cookie into a TokenCookie, sets the token as the shared HttpClient's default
 * Authorization header, and issues its request.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Caching.Memory;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Function;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.Security;
using SytaZo.Shared.Api.SettingRow;
using SytaZo.Shared.Services.WebApi.Security;
using System.Net;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi._Limited
{
    public class LimitedEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;
        /// <summary>
        /// Only stores the injected services; no cookie or network work happens until a method is
        /// called.
        /// </summary>
        public LimitedEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }
        /// <summary>
        /// Defaults ask for page 0 with up to 100 items; the pages themselves come from
        /// PagableEndpointHelper and are passed on unchanged.
        /// </summary>
        public async IAsyncEnumerable<Result<PaginatedResponse<FunctionDto>>> GetActiveFunctionsAsync(int page = 0, int pageSize = 100)
        {
            TokenCookie? tokenCookie = null;
            var cookie = await _cookieService.GetCookieAsync("token/limited", "");
            if (string.IsNullOrWhiteSpace(cookie))
            {
                var result = await _webApiService.LimitedToken.RequestLimitedTokenAsync();
                // On token failure the stream yields exactly one failed result, carrying the token
                // request's description and status code, and then ends.
                if (!result.Success) { yield return new Result<PaginatedResponse<FunctionDto>>(false, null, result.Description, result.StatusCode); yield break; }
                else
                {
                    // After a successful token request the token is taken from the cookie again,
                    // not from the request's result.
                    cookie = await _cookieService.GetCookieAsync("token/limited", "");
                }
            }

            tokenCookie = JsonSerializer.Deserialize<TokenCookie>(cookie);

            // Setting DefaultRequestHeaders changes the header for every later request sent
            // through this same HttpClient instance.
            _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenCookie.TheToken);

            await foreach (var r in PagableEndpointHelper.PageResultAsync<FunctionDto>(_webApiService, _httpClient, "api/v1/_limited/ActiveFunctions", page, pageSize, false, default))
            {
                yield return r;
            }
        }
        public async Task<Result<SettingRowDto>> GetByIdentifierAsync(string parentSettingIdentifier, string settingRowIdentifier)
        {
            // Blank identifiers return BadRequest before any cookie read or network call.
            if (string.IsNullOrWhiteSpace(parentSettingIdentifier) || string.IsNullOrWhiteSpace(settingRowIdentifier)) return new Result<SettingRowDto>(false, null, "parentSettingIdentifier and settingRowIdentifier must be specified", HttpStatusCode.BadRequest);
            TokenCookie? tokenCookie = null;
            var cookie = await _cookieService.GetCookieAsync("token/limited", "");
            if (string.IsNullOrWhiteSpace(cookie))
            {
                var result = await _webApiService.LimitedToken.RequestLimitedTokenAsync();
                if (!result.Success) return new Result<SettingRowDto>(false, null, result.Description, result.StatusCode);
                else
                {
                    cookie = await _cookieService.GetCookieAsync("token/limited", "");
                }
            }

            tokenCookie = JsonSerializer.Deserialize<TokenCookie>(cookie);

            _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenCookie.TheToken);
            // For identifiers "a" and "b" the request path is "api/v1/settingrow/a/b".
            return await ResultHandler.HandleResultAsync<SettingRowDto>(await _httpClient.GetAsync("api/v1/settingrow/" + parentSettingIdentifier + "/" + settingRowIdentifier), null, null, default);
        }
    }
}
