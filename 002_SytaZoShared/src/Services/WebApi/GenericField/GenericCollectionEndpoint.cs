/*
 * Fetches one generic collection by numeric id from the web API and returns it wrapped in a
 * Result. GetByIdAsync rejects non-positive ids locally, then awaits the shared WebApiService's
 * RefreshIfNessesaryAsync, issues a GET, and leaves turning the response into a Result to
 * ResultHandler.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.IdentityModel.Tokens;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Pagination;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace SytaZo.Shared.Services.WebApi.GenericField
{
    public class GenericCollectionEndpoint
    {
        private readonly System.Net.Http.HttpClient _httpClient;
        private readonly Microsoft.AspNetCore.Components.NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly System.Text.Json.JsonSerializerOptions _serializerOptions;


        public GenericCollectionEndpoint(
            WebApiService webApiService,
            System.Net.Http.HttpClient httpClient,
            Microsoft.AspNetCore.Components.NavigationManager navigationmanager,
            ICookieService cookieService,
            System.Text.Json.JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        public async Task<Result<Api.GenericField.GenericCollectionDto>> GetByIdAsync(int id)
        {
            // Ids of zero or below fail fast with a BadRequest Result and no network call. For
            // example, id 0 never reaches the server.
            if (id <= 0)
                return new Result<Api.GenericField.GenericCollectionDto>(success: false, value: null, error: $"id cannot be <= 0", System.Net.HttpStatusCode.BadRequest);

            // This is awaited before the request, the same step the other endpoints sharing
            // WebApiService take before calling the API.
            await _webApiService.RefreshIfNessesaryAsync();

            // The path is relative, so it is resolved against the HttpClient's BaseAddress. For
            // example, id 7 requests api/v1/genericCollection/7.
            HttpResponseMessage httpResponseMessage = await _httpClient.GetAsync($"api/v1/genericCollection/{id}");

            return await ResultHandler.HandleResultAsync<Api.GenericField.GenericCollectionDto>(httpResponseMessage);
        }
    }
}
