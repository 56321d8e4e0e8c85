/*
 * Drives the server's BankID sign-in flow. StartOrderAsync posts the personal number and gets back
 * an order reference. GetQrCodeDatasAsync and GetStatusAsync query that reference, and LoginAsync
 * trades it, with a chosen user or contact id, for a JWT. The later calls are keyed by the
 * reference from the first, so they are expected in that order. The injected HttpClient's default
 * Authorization header is shared state: the start and login calls clear it, and a successful login
 * sets it to the new bearer token and writes the access and refresh tokens to cookies.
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
    public class AuthBankid
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public AuthBankid(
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
        /// Starts a new BankID order on basis of SSN.
        /// </summary>
        public async Task<Result<BankIdReference>> StartOrderAsync(string ssn)
        {
            // Clearing any bearer header left from an earlier session keeps it off this request
            // and every later request on the same client, so the order is started without
            // credentials.
            _httpClient.DefaultRequestHeaders.Authorization = null;

            var credentials = new BankIdCredentials(ssn);
            var content = new StringContent(JsonSerializer.Serialize(credentials, _serializerOptions), Encoding.UTF8, "application/json");

            return await ResultHandler.HandleResultAsync<BankIdReference>(
                await _httpClient.PostAsync("api/v1/security/Bankidtoken/NewOrder", content));
        }

        /// <summary>
        /// Asks for count QR payload strings for the order; count goes into the query as given, 120
        /// unless the caller passes another value.
        /// </summary>
        public async Task<Result<IList<string>>> GetQrCodeDatasAsync(Guid reference, int count = 120)
        {
            return await ResultHandler.HandleResultAsync<IList<string>>(
                await _httpClient.GetAsync($"api/v1/security/bankidtoken/QrCodes?reference={reference}&count={count}"));
        }

        /// <summary>
        /// Returns the users matched to the order as a list; the ids passed to LoginAsync are taken
        /// from these.
        /// </summary>
        public async Task<Result<IList<SlimUser>>> GetStatusAsync(Guid reference)
        {
            return await ResultHandler.HandleResultAsync<IList<SlimUser>>(
                await _httpClient.GetAsync($"api/v1/security/bankidtoken/Status?reference={reference}"));
        }
        public async Task<Result<Jwt>> LoginAsync(Guid reference, int? userId, int? contactId)
        {
            // Accepted inputs: userId must be present, a negative userId passes only when
            // contactId is given, and a given contactId must be 0 or more. For example (5, null)
            // and (-1, 3) pass, while (-1, null) and (5, -2) return BadRequest without any HTTP
            // call.
            if (userId == null || (userId < 0 && contactId == null) || contactId < 0)
            {
                return new(
                    false,
                    null!,
                    $"userId and contactId cannot be null or less than 0",
                    System.Net.HttpStatusCode.BadRequest);
            }

            _httpClient.DefaultRequestHeaders.Authorization = null;

            var body = new BankIdLoginBody(reference, userId, contactId);
            var content = new StringContent(JsonSerializer.Serialize(body, _serializerOptions), Encoding.UTF8, "application/json");

            var result = await ResultHandler.HandleResultAsync<Jwt>(
                await _httpClient.PostAsync("api/v1/security/bankidtoken/Login", content));

            // Both token cookies are deleted on failure so a failed login leaves no older tokens
            // in them; the header stays cleared from above.
            if (!result.Success)
            {
                await _cookieService.DeleteCookieAsync("token");
                await _cookieService.DeleteCookieAsync("token/refresh");
                return result;
            }

            // set authorization header
            var tokenCookie = new TokenCookie(result.Item.AccessToken, result.Item.AccessTokenExpiresOnUtc);
            // The header is set before the cookies are written, so requests made after this line
            // carry the new token.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.Item.AccessToken);

            // set token cookie
            var tokenCookieString = JsonSerializer.Serialize(tokenCookie, _serializerOptions);
            await _cookieService.SetCookieAsync("token", tokenCookieString, result.Item.AccessTokenExpiresOnUtc);

            // set refresh token cookie
            var refreshTokenCookieString = JsonSerializer.Serialize(new TokenCookie(result.Item.RefreshToken, result.Item.RefreshTokenExpiresOnUtc), _serializerOptions);
            // Each cookie is given its own token's UTC expiry, so the access and refresh cookies
            // expire independently.
            await _cookieService.SetCookieAsync("token/refresh", refreshTokenCookieString, result.Item.RefreshTokenExpiresOnUtc);

            return result;
        }
    }
}
