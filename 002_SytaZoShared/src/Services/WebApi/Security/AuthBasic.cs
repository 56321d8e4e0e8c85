/*
 * Signs a user in with user name and password and keeps the resulting tokens on the client.
 * LoginAsync clears the HttpClient's default Authorization header, posts the credentials as JSON
 * and turns the response into a Result<Jwt>. On success the access token becomes the bearer
 * header, and both tokens are written as serialized TokenCookie values. On failure both cookies
 * are deleted. The cookie names and format are the same as those the BankID login writes.
 */
using Microsoft.AspNetCore.Components;

using Bonigi.Common;

using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Security;

using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.Security
{
    public class AuthBasic
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public AuthBasic(
            WebApiService webApiService,
            HttpClient httpClient,
            NavigationManager navigationmanager,
            ICookieService cookieService,
            JsonSerializerOptions serializerOptions
            )
        {
            _webApiService = webApiService;
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// Creates a new Token on basis of Credentials.
        /// </summary>
        /// <param name="userName">The UserName</param>
        /// <param name="password">The Password</param>
        public async Task<Result<Jwt>> LoginAsync(string userName, string password)
        {
            // Removing the old bearer header keeps a previous session's token off the login
            // request, and the client stays anonymous if the login fails.
            _httpClient.DefaultRequestHeaders.Authorization = null;

            var credentials = new Credentials(userName, password);
            var content = new StringContent(JsonSerializer.Serialize(credentials, _serializerOptions), Encoding.UTF8, "application/json");

            var result = await ResultHandler.HandleResultAsync<Jwt>(
                await _httpClient.PostAsync("api/v1/security/BasicToken/Login", content));

            // Deleting both cookies on failure means a rejected login leaves no earlier tokens
            // stored for later requests.
            if (!result.Success)
            {
                await _cookieService.DeleteCookieAsync("token");
                await _cookieService.DeleteCookieAsync("token/refresh");
                return result;
            }

            // set authorization header
            var tokenCookie = new TokenCookie(result.Item.AccessToken, result.Item.AccessTokenExpiresOnUtc);
            // Later requests through this client now send the new access token as a bearer token.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.Item.AccessToken);

            // set token cookie
            var tokenCookieString = JsonSerializer.Serialize(tokenCookie, _serializerOptions);
            await _cookieService.SetCookieAsync("token", tokenCookieString, result.Item.AccessTokenExpiresOnUtc);

            // set refresh token cookie
            var refreshTokenCookieString = JsonSerializer.Serialize(new TokenCookie(result.Item.RefreshToken, result.Item.RefreshTokenExpiresOnUtc), _serializerOptions);
            // The refresh token is stored in the same JSON form as the access token, with the
            // refresh token's own expiry as the cookie expiry.
            await _cookieService.SetCookieAsync("token/refresh", refreshTokenCookieString, result.Item.RefreshTokenExpiresOnUtc);

            return result;
        }
    }
}
