/*
 * Fetches setting rows from the web API, either one row by its parent and row identifiers or a
 * paged list filtered by setting identifiers. Both paths await
 * _webApiService.RefreshIfNessesaryAsync before any request. The single lookup returns one Result,
 * while the list passes its URL to PagableEndpointHelper and re-yields each page's Result as it
 * arrives.
 */
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.SettingRow;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Bonigi.Common;

namespace SytaZo.Shared.Services.WebApi.Role
{
    public class SettingRowEndpoint
    {
        private readonly HttpClient _httpClient;

        private readonly NavigationManager _navigationmanager;

        private readonly WebApiService _webApiService;

        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public SettingRowEndpoint(WebApiService webApiService,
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

        public async Task<Result<SettingRowDto>> GetByIdentifierAsync(string parentSettingIdentifier, string settingRowIdentifier)
        {
            // Whitespace-only values count as missing, so " " for either identifier returns
            // BadRequest without a request.
            if (string.IsNullOrWhiteSpace(parentSettingIdentifier) || string.IsNullOrWhiteSpace(settingRowIdentifier))
            {
                return new Result<SettingRowDto>(false, null, "parentSettingIdentifier and settingRowIdentifier must be specified", System.Net.HttpStatusCode.BadRequest);
            }

            await _webApiService.RefreshIfNessesaryAsync();

            // The two identifiers become consecutive path segments, parent first.
            HttpResponseMessage response = await _httpClient.GetAsync($"api/v1/settingrow/{parentSettingIdentifier}/{settingRowIdentifier}");

            return await ResultHandler.HandleResultAsync<SettingRowDto>(response);
        }

        /// <summary>
        /// As an async iterator, nothing here runs, not even the query building, until the caller
        /// starts enumerating; page defaults to 0 and pageSize to 100.
        /// </summary>
        public async IAsyncEnumerable<Result<PaginatedResponse<SettingRowDto>>> ListSettingRowsAsync(string[] settingIdentifiers, int page = 0, int pageSize = 100)
        {
            StringBuilder queryParams = new StringBuilder("?");
            QueryParameterHelper.AddQueryParameter(queryParams, "settingIdentifiers", settingIdentifiers);

            string url = $"api/v1/settingrow{queryParams}";

            // Each Result is passed on as soon as it is produced, so a caller that stops
            // enumerating early also stops this loop.
            await foreach (Result<PaginatedResponse<SettingRowDto>> result in PagableEndpointHelper.PageResultAsync<SettingRowDto>(_webApiService, _httpClient, url, page, pageSize, true))
            {
                yield return result;
            }
        }
    }
}
