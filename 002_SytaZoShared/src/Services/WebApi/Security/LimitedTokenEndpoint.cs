/*
 * Obtains a limited token and keeps it in its own cookie. RequestLimitedTokenAsync clears the
 * Authorization header and posts an empty JSON object. On success it stores the access token and
 * its expiry under "token/limited", and on failure it deletes that cookie. It leaves the bearer
 * header unset and touches neither the "token" nor the "token/refresh" cookie.
 */
using Microsoft.AspNetCore.Components;

using Bonigi.Common;

using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Security;

using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.Security
{
    public class LimitedTokenEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public LimitedTokenEndpoint(
            WebApiService webApiService,
            HttpClient httpClient,
            NavigationManager navigationmanager,
            ICookieService cookieService,
            JsonSerializerOptions serializerOptions
            )
        {
            _httpClient = httpClient;
            _webApiService = webApiService;
            _navigationmanager = navigationmanager;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// Creates a Limited Token for the user.
        /// </summary>
        public async Task<Result<Jwt>> RequestLimitedTokenAsync()
        {
            // The request goes out anonymously, and any bearer header set by an earlier login is
            // also removed for later requests on this client.
            _httpClient.DefaultRequestHeaders.Authorization = null;

            // The endpoint is sent an empty JSON object "{}" rather than no body.
            var content = new StringContent("{}", Encoding.UTF8, "application/json");
            var result = await ResultHandler.HandleResultAsync<Jwt>(
                await _httpClient.PostAsync("api/v1/security/LimitedToken/request", content));

            if (!result.Success)
            {
                await _cookieService.DeleteCookieAsync("token/limited");
                return result;
            }

            // set token cookie
            var tokenCookieString = JsonSerializer.Serialize(new TokenCookie(result.Item.AccessToken, result.Item.AccessTokenExpiresOnUtc), _serializerOptions);
            // Only the access token part of the Jwt is stored, with the cookie expiring when that
            // token does.
            await _cookieService.SetCookieAsync("token/limited", tokenCookieString, result.Item.AccessTokenExpiresOnUtc);

            return result;
        }
    }
}
