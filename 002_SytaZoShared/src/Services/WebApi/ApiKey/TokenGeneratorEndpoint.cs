/*
 * Generates tokens for subjects and validates tokens through the web API, both as batch POST
 * requests. Each method checks its batch locally first. More than 1000 entries or none at all
 * gives a failed Result with an empty list and BadRequest without any request; for generation, so
 * does a repeated subject Id. Valid batches are sent as UTF-8 JSON after the WebApiService refresh
 * step, and ResultHandler turns each response into a Result holding a list.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.ShortUrl;
using SytaZo.Shared.Api.TokenGenerator;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.ApiKey
{
    public class TokenGeneratorEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;
        public TokenGeneratorEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }
        public async Task<Result<IList<TokenizedStringDto>>> GenerateTokensAsync(GenerateTokenPost payload)
        {
            // Count() may enumerate Subjects, and the following Any and GroupBy enumerate it
            // again, so the sequence can be read up to three times.
            if (payload.Subjects.Count() > 1000)
                return new Result<IList<TokenizedStringDto>>(false, new List<TokenizedStringDto>(), "Subjects cannot exceed 1000", System.Net.HttpStatusCode.BadRequest);
            if (!payload.Subjects.Any())
                return new Result<IList<TokenizedStringDto>>(false, new List<TokenizedStringDto>(), "Atleast 1 subject is required", System.Net.HttpStatusCode.BadRequest);
            // Two subjects sharing an Id, such as ids 5 and 5, form a group of two and reject the
            // whole batch.
            if (payload.Subjects.GroupBy(s => s.Id).Any(g => g.Count() > 1))
                return new Result<IList<TokenizedStringDto>>(false, new List<TokenizedStringDto>(), "Each Id for your subjects must be unique", System.Net.HttpStatusCode.BadRequest);
            await _webApiService.RefreshIfNessesaryAsync();
            var stringContent = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), Encoding.UTF8, "application/json");
            return await ResultHandler.HandleResultAsync<IList<TokenizedStringDto>>(await _httpClient.PostAsync($"api/v1/tokengenerator", stringContent));
        }
        public async Task<Result<IList<TokenValidationResult>>> ValidateTokensAsync(ValidateTokenPost payload)
        {
            // Validation applies the same 1000 limit and emptiness check as generation, but tokens
            // are not checked for duplicates.
            if (payload.Tokens.Count() > 1000)
                return new Result<IList<TokenValidationResult>>(false, new List<TokenValidationResult>(), "Tokens cannot exceed 1000", System.Net.HttpStatusCode.BadRequest);
            if (!payload.Tokens.Any())
                return new Result<IList<TokenValidationResult>>(false, new List<TokenValidationResult>(), "Atleast 1 token is required", System.Net.HttpStatusCode.BadRequest);
            await _webApiService.RefreshIfNessesaryAsync();
            var stringContent = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), Encoding.UTF8, "application/json");
            // Posts to the validate sub-route of the same token generator route used above.
            return await ResultHandler.HandleResultAsync<IList<TokenValidationResult>>(await _httpClient.PostAsync($"api/v1/tokengenerator/validate", stringContent));
        }
    }
}
