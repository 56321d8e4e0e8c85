/*
 * Sends address reads, creations and updates to the web API and wraps each response in a Result.
 * Each method first checks its input locally and, when that check fails, returns an unsuccessful
 * Result with a status code and message without touching the network. Only after the check passes
 * does it await the WebApiService refresh step, then send the request through the shared
 * HttpClient and hand the response to ResultHandler for conversion.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Address;
using SytaZo.Shared.Api.General;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.Address
{
    public class AddressEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;
        public AddressEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }
        public async Task<Result<AddressDto>> GetAddressAsync(int id)
        {
            // Zero and negative ids are rejected here with BadRequest and null data, so an id such
            // as 0 never reaches the route api/v1/address/0.
            if (id <= 0) { return new Result<AddressDto>(false, null, $"id cannot be <= 0", System.Net.HttpStatusCode.BadRequest); }
            // Awaited before the request is built, so whatever the refresh step changes is already
            // done when GetAsync runs.
            await _webApiService.RefreshIfNessesaryAsync();
            return await ResultHandler.HandleResultAsync<AddressDto>(await _httpClient.GetAsync($"api/v1/address/{id}"));
        }
        public async Task<Result<IdDto>> AddAddressAsync(AddressPost payload, CancellationToken cancellationToken = default)
        {
            // A null, empty or whitespace-only value in any of these four fields fails the check;
            // the payload's other fields are not inspected here.
            if (string.IsNullOrWhiteSpace(payload.City) || string.IsNullOrWhiteSpace(payload.Address2) || string.IsNullOrWhiteSpace(payload.PostalCode) || string.IsNullOrWhiteSpace(payload.CountryCode))
            {
                var error = "Following parameters must have a value 'City', 'Address2', 'PostalCode', 'CountryCode'";
                // Unlike the other failures in this class, the data here is an IdDto with id -1
                // rather than null.
                return new Result<IdDto>(false, new IdDto(-1, null), error, System.Net.HttpStatusCode.BadRequest);
            }
            await _webApiService.RefreshIfNessesaryAsync();
            var stringContent = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), Encoding.UTF8, "application/json");
            // The cancellation token only reaches PostAsync; the refresh and serialization steps
            // run regardless of it.
            return await ResultHandler.HandleResultAsync<IdDto>(await _httpClient.PostAsync("api/v1/address", stringContent, cancellationToken));
        }
        public async Task<Result<IdDto>> UpdateAddressAsync(AddressPut payload)
        {
            if (payload.AddressId < 1)
            {
                return payload.AddressId < 1 ? new Result<IdDto>(false, null, "AddressId cannot be < 1", System.Net.HttpStatusCode.BadRequest) : new Result<IdDto>(false, null, "Payload cannot be validated", System.Net.HttpStatusCode.UnprocessableEntity);
            }
            await _webApiService.RefreshIfNessesaryAsync();
            var stringContent = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), Encoding.UTF8, "application/json");
            // The route carries no id, so the server learns which address to update only from
            // AddressId in the JSON body.
            return await ResultHandler.HandleResultAsync<IdDto>(await _httpClient.PutAsync("api/v1/address", stringContent));
        }
    }
}
