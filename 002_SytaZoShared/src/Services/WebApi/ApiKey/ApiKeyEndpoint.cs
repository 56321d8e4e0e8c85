/*
 * Wraps the web API's API key routes: it creates or replaces a key with PUT, pages through keys
 * filtered by an alias prefix, and deletes a key by id. Each method awaits the shared
 * WebApiService refresh step before it sends its request on the injected HttpClient. Responses
 * become Result values in three ways: ResultHandler handles PUT, the paging helper handles
 * listing, and delete builds its result inline.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.ApiKey;
using SytaZo.Shared.Api.Pagination;
using System.Text.Json;
using System.Net;

namespace SytaZo.Shared.Services.WebApi.ApiKey
{
    public class ApiKeyEndpoint
    {
		private readonly HttpClient _httpClient;
		private readonly NavigationManager _navigationmanager;
		private readonly WebApiService _webApiService;
		private readonly ICookieService _cookieService;
		private readonly JsonSerializerOptions _serializerOptions;

        public ApiKeyEndpoint(
			WebApiService webApiService, 
			HttpClient httpClient, 
			NavigationManager navigationmanager, 
			ICookieService cookieService,
			JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
			_cookieService = cookieService;
			_serializerOptions = serializerOptions;
        }

		public async Task<Result<ApiKeyDto>> PutApiKeyAsync(ApiKeyPut newKey)
		{
			await _webApiService.RefreshIfNessesaryAsync();

			// The body is serialized with the injected options, so property naming follows
			// whatever the caller configured.
			var content = new StringContent(JsonSerializer.Serialize(newKey, _serializerOptions), Encoding.UTF8, "application/json");
			var response = await _httpClient.PutAsync("api/v1/apikey", content);

			return await ResultHandler.HandleResultAsync<ApiKeyDto>(response);
		}

		public async IAsyncEnumerable<Result<PaginatedResponse<ApiKeyDto>>> ListApiKeys(
			string aliasStartsWith = "",
            int page = 0,
			int pageSize = 100,
			[EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			await _webApiService.RefreshIfNessesaryAsync(cancellationToken);

			// A blank or whitespace prefix sends no filter. Otherwise the prefix is escaped, so "a
			// b" becomes alias=a%20b.
			string alias = string.IsNullOrWhiteSpace(aliasStartsWith) ? string.Empty : $"alias={Uri.EscapeDataString(aliasStartsWith)}";

			await foreach (var result in PagableEndpointHelper.PageResultAsync<ApiKeyDto>(_webApiService, _httpClient, $"api/v1/apikey?{alias}", page, pageSize, true, cancellationToken))
			{
				yield return result;
			}
		}


		public async Task<Result<bool>> DeleteApiKeyAsync(int keyId)
		{
			// An id of zero or below is rejected here with BadRequest, without refreshing or
			// calling the server.
			if (keyId <= 0)
			{
				return new Result<bool>(false, false, "keyId cannot be <= 0", System.Net.HttpStatusCode.BadRequest);
			}

			await _webApiService.RefreshIfNessesaryAsync();

			var response = await _httpClient.DeleteAsync($"api/v1/apikey/{keyId}");
			
			// Any 2xx status, 204 included, is reported as true with OK. Any other status is
			// reported as false and keeps the server's code.
			return response.IsSuccessStatusCode ? 
				new Result<bool>(true, true, null, HttpStatusCode.OK) : 
				new Result<bool>(false, false, null, response.StatusCode);
		}


	}
}
