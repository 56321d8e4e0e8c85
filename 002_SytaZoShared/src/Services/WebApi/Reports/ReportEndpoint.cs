/*
 * Calls the report endpoints of the web API over the injected HttpClient and wraps every outcome
 * in a Result. Each method first checks its required argument and, if it fails, returns a
 * BadRequest Result without sending anything. Otherwise it builds a query string, awaits
 * _webApiService.RefreshIfNessesaryAsync, and only then sends a GET whose response goes to
 * ResultHandler.HandleResultAsync.
 */
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.Reports.Event;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Bonigi.Common;

namespace SytaZo.Shared.Services.WebApi.Reports
{
    /// <summary>
    /// Stores its constructor dependencies; both GET methods read only _httpClient and
    /// _webApiService.
    /// </summary>
    public class ReportEndpoint
    {
        private readonly HttpClient _httpClient;

        private readonly NavigationManager _navigationmanager;

        private readonly WebApiService _webApiService;

        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public async Task<Result<IList<EventSummaryDto>>> GetEventSummaryAsync(IEnumerable<int> eventIds, IEnumerable<int>? roleTypeIds = null, IEnumerable<string>? roleTypeIdentifiers = null, IEnumerable<int>? roleIds = null, IEnumerable<int>? priceRangeIds = null)
        {
            // Count() walks the sequence, so a lazy eventIds is enumerated here and again when the
            // query is built; null or empty input gives BadRequest with an empty list, not null,
            // as the value.
            if(eventIds == null || eventIds.Count() == 0)
            {
                return new Result<IList<EventSummaryDto>>(false, new List<EventSummaryDto>(), "Atleast 1 event id must be specified", System.Net.HttpStatusCode.BadRequest);
            }

            // Starting the builder with "?" lets the finished text be appended straight after the
            // path; all five filters are added to this one builder in order.
            StringBuilder queryParams = new StringBuilder("?");
            QueryParameterHelper.AddQueryParameter(queryParams, "eventIds", eventIds);
            QueryParameterHelper.AddQueryParameter(queryParams, "roleTypeIds", roleTypeIds);
            QueryParameterHelper.AddQueryParameter(queryParams, "roleTypeIdentifiers", roleTypeIdentifiers);
            QueryParameterHelper.AddQueryParameter(queryParams, "roleIds", roleIds);
            QueryParameterHelper.AddQueryParameter(queryParams, "priceRangeIds", priceRangeIds);

            // Awaited before GetAsync, so the request is sent only after this call has finished.
            await _webApiService.RefreshIfNessesaryAsync();

            // The empty list passed as the second argument matches the value used for the
            // validation failure above.
            return await ResultHandler.HandleResultAsync<IList<EventSummaryDto>>(await _httpClient.GetAsync($"api/v1/report/event/summary{queryParams}"), new List<EventSummaryDto>());
        }

        public async Task<Result<EventStatisticsDto>> GetEventDailyStatisticsAsync(int eventId, IEnumerable<int>? roleTypeIds = null, IEnumerable<string>? roleTypeIdentifiers = null, IEnumerable<int>? roleIds = null)
        {
            // Zero and negative ids are rejected; for example, eventId 0 gives BadRequest with a
            // null value.
            if (eventId <= 0)
            {
                return new Result<EventStatisticsDto>(false, null, "eventId must be > 0", System.Net.HttpStatusCode.BadRequest);
            }

            StringBuilder queryParams = new StringBuilder("?");
            // Unlike the summary call, a single id is sent, converted to text first.
            QueryParameterHelper.AddQueryParameter(queryParams, "eventId", eventId.ToString());
            QueryParameterHelper.AddQueryParameter(queryParams, "roleTypeIds", roleTypeIds);
            QueryParameterHelper.AddQueryParameter(queryParams, "roleTypeIdentifiers", roleTypeIdentifiers);
            QueryParameterHelper.AddQueryParameter(queryParams, "roleIds", roleIds);

            await _webApiService.RefreshIfNessesaryAsync();

            return await ResultHandler.HandleResultAsync<EventStatisticsDto>(await _httpClient.GetAsync($"api/v1/report/event/statistics{queryParams}"), null);
        }

        public ReportEndpoint(WebApiService webApiService,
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
    }
}
