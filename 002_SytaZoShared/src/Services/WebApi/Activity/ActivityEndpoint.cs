/*
 * Wraps the activity web API behind typed calls that return Result values: creating, fetching by
 * id, searching with paging, and patching activities. Create and fetch check their input locally
 * and return a BadRequest result without any HTTP call when that check fails. Request bodies are
 * JSON serialized with the injected serializer options and sent through the shared HttpClient.
 * Responses go through HandleResultAsync or, for searches, the paging helper. Fetching by id
 * reuses the search path with a one-item filter.
 */
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Activity;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Services.WebApi;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Api.General;

namespace SytaZo.Shared.Services.WebApi.Activity
{
    public class ActivityEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        /// <summary>
        /// Shared options used for all three request bodies, so property naming stays consistent
        /// across create, search and patch.
        /// </summary>
        private readonly JsonSerializerOptions _serializerOptions;

        public ActivityEndpoint(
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

        /// <summary>
        /// Posts a new activity and returns the created id; validation runs before serialization,
        /// so an invalid payload never reaches the server.
        /// </summary>
        public async Task<Result<IdDto>> CreateAsync(ActivityPost payload, CancellationToken cancellationToken = default)
        {
            // Null, empty or whitespace-only names such as "  " are rejected with BadRequest.
            if (string.IsNullOrWhiteSpace(payload.Name))
            {
                return new Result<IdDto>(false, default!, "Name must have a value", HttpStatusCode.BadRequest);
            }

            // A type counts as set when it carries either a numeric Id or an Identifier; a missing
            // Type, or one with both values null, is rejected.
            if (payload.Type is null || (!payload.Type.Id.HasValue && payload.Type.Identifier is null))
            {
                return new Result<IdDto>(false, default!, "Type is invalid", HttpStatusCode.BadRequest);
            }

            StringContent request = new StringContent(JsonSerializer.Serialize(payload, _serializerOptions), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PostAsync("api/v1/activity", request, cancellationToken);

            return await response.HandleResultAsync<IdDto>(cancellationToken: cancellationToken);
        }


        /// <summary>
        /// Looks up one activity by filtering the search endpoint on a single id and reading only
        /// the first page.
        /// </summary>
        public async Task<Result<ActivityDto>> GetActivity(int id, CancellationToken cancellationToken = default)
        {
            // Zero and negative ids are rejected before any request is made.
            if (id <= 0)
            {
                return new Result<ActivityDto>(false, default!, "id cannot be <= 0", HttpStatusCode.BadRequest);
            }
            IEnumerable<int> ids = [id];
            // For id 42 this searches with activityIds [42] and pageSize 1, so at most one item
            // comes back on the first page.
            var result = await ListActivitiesAsync(ids, pageSize: 1, cancellationToken: cancellationToken).GetPageAsync(cancellationToken);

            // An empty page is reported as NotFound.
            if (result.Items.Count == 0)
            {
                return new Result<ActivityDto>(false, default!, "Event with id not found", HttpStatusCode.NotFound);
            }

            // The status code of the page result is passed through together with the single item.
            return new Result<ActivityDto>(true, result.Items[0], string.Empty, result.StatusCode);
        }

        /// <summary>
        /// As an async iterator, this method builds no request body and sends nothing until the
        /// caller starts enumerating. Each yielded item is one paginated result from the paging
        /// helper, beginning at page with pageSize items.
        /// </summary>
        public async IAsyncEnumerable<Result<PaginatedResponse<ActivityDto>>> ListActivitiesAsync(
            IEnumerable<int>? activityIds = null,
            int? eventId = null,
            int? groupId = null,
            int? contactId = null,
            string? groupNameContains = null,
            DateTime? fromStartDate = null,
            DateTime? toEndDate = null,
            bool? isActive = null,
            bool orderByDescending = true,
            bool orderByActivityName = false,
            bool orderByGroupName = false,
            bool orderByPublishFrom = false,
            bool orderByPublishedTo = false,
            bool orderByStartDate = true,
            bool orderByEndDate = false,
            int page = 0,
            int pageSize = 100,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default
        )
        {
            // Arguments are positional and follow the search body's constructor order, which
            // differs from this method's parameter order: isActive moves up and orderByDescending
            // goes last. Keep both aligned when adding filters.
            var searchBody = new ActivitySearchBody(
                activityIds,
                eventId,
                groupId,
                contactId,
                isActive,
                groupNameContains,
                fromStartDate,
                toEndDate,
                orderByActivityName,
                orderByGroupName,
                orderByPublishFrom,
                orderByPublishedTo,
                orderByStartDate,
                orderByEndDate,
                orderByDescending);

            // The serialized body is built once and handed to the paging helper together with the
            // endpoint path and the paging values.
            StringContent request = new StringContent(JsonSerializer.Serialize(searchBody, _serializerOptions), Encoding.UTF8, "application/json");
            var results = PagableEndpointHelper.PageResultByPostAsync<ActivityDto>(_webApiService, _httpClient, "api/v1/activity/search", page, pageSize, request,
                true, cancellationToken);

            // Pages are re-yielded one at a time, so the caller's enumeration and cancellation
            // drive the paging.
            await foreach (var item in results)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Sends a partial update. It first calls the web API service's refresh-if-necessary step,
        /// then PATCHes only the properties marked dirty, so unchanged fields are left out of the
        /// body.
        /// </summary>
        public async Task<Result<IdDto>> UpdateActivityAsync(ActivityPatch payload, CancellationToken cancellationToken = default)
        {
            await _webApiService.RefreshIfNessesaryAsync();
            StringContent request = new StringContent(JsonSerializer.Serialize(payload.GetDirtyProperties(), _serializerOptions), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PatchAsync("api/v1/activity", request, cancellationToken);

            return await response.HandleResultAsync<IdDto>(cancellationToken: cancellationToken);
        }
    }
}
