/*
 * Wraps the event endpoints of the web API in calls that return Result wrappers. Listing and claim
 * searches build a query string or a JSON body and relay each page from the WebApiService paging
 * helpers as an async stream. GetEvent reuses the listing with a single id. Copy and update first
 * call RefreshIfNessesaryAsync, then send through the shared HttpClient and turn the response into
 * a Result with HandleResultAsync.
 */
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.Pagination;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Api;
using System.Text;

namespace SytaZo.Shared.Services.WebApi.ApiKey
{
    public class EventEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;

        public EventEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// A non-positive id is answered with BadRequest without any request. Otherwise the listing
        /// is asked for that one id with page size 1. An empty page becomes NotFound, and a found
        /// event carries the listing's status code.
        /// </summary>
        public async Task<Result<EventDto>> GetEvent(int id)
        {
            if (id <= 0)
            {
                return new Result<EventDto>(false, null, "id cannot be <= 0", HttpStatusCode.BadRequest);
            }

            var res = await ListEventsAsync(new int[] { id }, pageSize: 1).GetPageAsync();
            if (res.Items.Count == 0)
            {
                return new Result<EventDto>(false, null, "Event with id not found", HttpStatusCode.NotFound);
            }
            else
            {
                return new Result<EventDto>(true, res.Items[0], string.Empty, res.StatusCode);
            }
        }

        /// <param name="eventIds"> all ids is given. if none, all is given</param>
        /// <param name="page"> Zero-indexed (beginning 0).</param>
        public async IAsyncEnumerable<Result<PaginatedResponse<EventDto>>> ListEventsAsync(int[] eventIds = null, string groupNameContains = null
            , bool orderByDescending = true, bool orderByEventName = false, bool orderByGroupName = false, bool orderByPublishFrom = false
            , bool orderByPublishedTo = false, bool orderByStartDate = true, bool orderByEndDate = false,  int page = 0, int pageSize = 100)
        {
            // The query starts with "?" and AddQueryParameter appends name=value pairs to it. The
            // booleans are sent through ToString, so they appear as "True" or "False".
            var request = new StringBuilder("?");
            request
                .AddQueryParameter("ids", eventIds)
                .AddQueryParameter("groupNameContains", groupNameContains)
                .AddQueryParameter("orderByDescending", orderByDescending.ToString())
                .AddQueryParameter("orderByEventName", orderByEventName.ToString())
                .AddQueryParameter("orderByGroupName", orderByGroupName.ToString())
                .AddQueryParameter("orderByPublishFrom", orderByPublishFrom.ToString())
                .AddQueryParameter("orderByPublishedTo", orderByPublishedTo.ToString())
                .AddQueryParameter("orderByStartDate", orderByStartDate.ToString())
                .AddQueryParameter("orderByEndDate", orderByEndDate.ToString())
                ;
            // This drops the separator left after the last pair. For example,
            // "?orderByDescending=True&" becomes "?orderByDescending=True". Without it the URL
            // would end in a dangling '&'.
            if (request[^1] == '&')
                request.Length--;

            // Page and pageSize go to the helper apart from the query string, and each page it
            // produces is passed straight to the caller.
            await foreach (var result in _webApiService.PageResultAsync<EventDto>(_httpClient, $"api/v1/event{request}", page, pageSize))
                yield return result;
        }


        public async IAsyncEnumerable<Result<PaginatedResponse<EventClaimDto>>> EventClaimGetForContactsAsync(int eventId, int[] contactIds, int page = 0, int pageSize = 100)
        {
            // An eventId of zero or less, or an empty contactIds array, yields one BadRequest
            // result and ends the sequence without a request.
            if (eventId <= 0 || contactIds.Length == 0)
            {
                yield return new Result<PaginatedResponse<EventClaimDto>>(false, null, "contactIds or eventId cannot be <= 0", HttpStatusCode.BadRequest);
            }
            else
            {
                // The contact ids travel in the POST body as JSON written with the shared
                // serializer options, not in the query string.
                var payload = new EventParticipantClaimSearch(contactIds);
                var content = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), System.Text.Encoding.UTF8, "application/json");
                await foreach (var result in _webApiService.PageResultByPostAsync<EventClaimDto>(_httpClient, $"api/v1/event/{eventId}/participant/claim/search", page, pageSize, content))
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Returns ID of the new event
        /// </summary>
        public async Task<Result<IdDto>> CopyEventAsync(EventCopyBody payload)
        {
            // This call goes directly through HttpClient rather than a paging helper, so it runs
            // the refresh step itself before posting.
            await _webApiService.RefreshIfNessesaryAsync();

            var content = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), System.Text.Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync("api/v1/event/copy", content);
            return await response.HandleResultAsync<IdDto>();
        }

        public async Task<Result<IdDto>> UpdateEventAsync(EventPatch payload)
        {
            await _webApiService.RefreshIfNessesaryAsync();

            // Only the properties returned by GetDirtyProperties are serialized, so the PATCH body
            // holds just the changed fields.
            var content = new StringContent(JsonSerializer.Serialize(payload.GetDirtyProperties(), _serializerOptions), System.Text.Encoding.UTF8, "application/json");

            var response = await _httpClient.PatchAsync("api/v1/event", content);
            return await response.HandleResultAsync<IdDto>();
        }
    }
}
