/*
 * Fetches price ranges from the web API as a lazily produced stream of paged results, and derives
 * a total count from that same stream. The optional filters (role, group and generic field ids,
 * plus an amount range) become a query string. That string is appended to the route and passed
 * with the paging settings to PagableEndpointHelper. CountAsync reuses ListPriceRangesAsync rather
 * than calling the API itself.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.PriceRange;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.ApiKey
{
    public class PriceRangeEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;
        public PriceRangeEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }
        /// <summary>
        /// Count PriceRanges
        /// </summary>
        /// <returns></returns>
        public async Task<int> CountAsync
        (
            IEnumerable<int>? roleIds = null,
            IEnumerable<int>? groupIds = null,
            IEnumerable<int>? genericFieldIds = null,
            decimal? minAmount = null,
            decimal? maxAmount = null
        )
        {
            // Page 0 with page size 0 asks for no items; only the TotalCount of the page obtained
            // through GetPageAsync is used, giving the count of price ranges matching the same
            // filters.
            var result = await ListPriceRangesAsync(roleIds, groupIds, genericFieldIds, minAmount, maxAmount, 0, 0).GetPageAsync();
            return result.TotalCount;
        }
        /// <summary>
        /// Retrieve a list of PriceRanges 
        /// </summary>
        /// <returns>An asynchronous stream of paged result objects with price ranges</returns>
        public async IAsyncEnumerable<Result<PaginatedResponse<PriceRangeDto>>> ListPriceRangesAsync
        (
            IEnumerable<int>? roleIds = null,
            IEnumerable<int>? groupIds = null,
            IEnumerable<int>? genericFieldIds = null,
            decimal? minAmount = null,
            decimal? maxAmount = null,
            int page = 0,
            int pageSize = 100
        )
        {
            // The builder starts with '?' so the finished query can be appended directly to the
            // route, for example api/v1/pricerange followed by the filter parameters.
            StringBuilder query = new StringBuilder("?");
            query
            .AddQueryParameter(nameof(roleIds), roleIds)
            .AddQueryParameter(nameof(groupIds), groupIds)
            .AddQueryParameter(nameof(genericFieldIds), genericFieldIds)
            .AddQueryParameter(nameof(minAmount), minAmount?.ToString())
            .AddQueryParameter(nameof(maxAmount), maxAmount?.ToString());
            await foreach (var res in PagableEndpointHelper.PageResultAsync<PriceRangeDto>(_webApiService, _httpClient, $"api/v1/pricerange{query}", page, pageSize, true))
            {
                // Each page result is passed on as it arrives. Because this is an async iterator,
                // nothing here runs until the caller starts enumerating, not even the query
                // building.
                yield return res;
            }
        }
    }
}
