/*
 * Asks the server to send a password reset link. SendPasswordResetLinkAsync first checks locally
 * that a user name or an email address is filled in, then posts the body as JSON. It builds the
 * Result from the raw response itself instead of going through ResultHandler, and it changes
 * neither the Authorization header nor any cookie.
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
    public class PasswordEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public PasswordEndpoint(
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
        /// Only UserName or EmailAddress must be entered
        /// </summary>
        public async Task<Result<object>> SendPasswordResetLinkAsync(ResetPasswordLinkPost body)
        {
            // A body is rejected only when both fields are null, empty or whitespace; a body with
            // both fields filled is still sent.
            if(string.IsNullOrWhiteSpace(body.UserName) && string.IsNullOrWhiteSpace(body.EmailAddress))
            {
                return new(
                    false,
                    null!,
                    $"Either UserName´or EmailAddress must be specified",
                    System.Net.HttpStatusCode.BadRequest);
            }

            var content = new StringContent(JsonSerializer.Serialize(body, _serializerOptions), Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync("api/v1/security/password/resetlink", content);
            // On a non-success status the response body text becomes the error message, paired
            // with the server's own status code.
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();

                return new(
                    false,
                    null!,
                    message,
                    response.StatusCode);
            }

            // Any success status is reported as OK with an empty message and no item, so a 204
            // from the server also comes back as OK.
            return new(
                    true,
                    null!,
                    string.Empty,
                    System.Net.HttpStatusCode.OK);
        }
    }
}
