/*
 * Wraps the group endpoints of the web API with typed calls that return Result values instead of
 * throwing on failed responses. Filter and order arguments are turned into a query string and
 * streamed page by page through PagableEndpointHelper. CountAsync reuses that same listing path
 * with page and size set to zero and reads only the total count. Single-group reads and partial
 * updates first call RefreshIfNessesaryAsync on the shared WebApiService before sending through
 * the injected HttpClient.
 */
using Bonigi.Common;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.ApiKey;

public class GroupEndpoint
{
    /// <summary>
    /// Every request here uses a relative path such as "api/v1/group", so this client must already
    /// carry the API's base address.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly WebApiService _webApiService;
    private readonly ICookieService _cookieService;
    /// <summary>
    /// Used only when serializing the patch body, so the JSON naming the server sees follows these
    /// options.
    /// </summary>
    private readonly JsonSerializerOptions _serializerOptions;

    public GroupEndpoint(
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
    /// The filter and order arguments mirror ListGroupsAsync so that a count matches the listing
    /// built from the same arguments.
    /// </summary>
    public async Task<int> CountAsync(
        IEnumerable<int>? groupIds = default,
        IEnumerable<Guid>? guids = default,
        IEnumerable<string>? groupTypes = default,
        string? mustBeAllowedChildOfType = default,
        string? name = default,
        string? path = default,
        string? hasConnectionToModule = default,
        IEnumerable<string>? excludeTypes = default,
        string? hasNoConnectionToModule = default,
        bool orderByType = default,
        bool orderByName = true,
        bool orderByPath = default,
        bool orderById = default,
        bool orderByDescending = default,
        CancellationToken cancellationToken = default)
    {
        // Page 0 with page size 0 asks for no rows. The count comes from the TotalCount of the
        // page that GetPageAsync takes from the stream.
        var page = await ListGroupsAsync(
            groupIds,
            guids,
            groupTypes,
            mustBeAllowedChildOfType,
            name,
            path,
            hasConnectionToModule,
            excludeTypes,
            hasNoConnectionToModule,
            orderByType,
            orderByName,
            orderByPath,
            orderById,
            orderByDescending,
            0,
            0,
            cancellationToken)
            .GetPageAsync(cancellationToken);

        return page.TotalCount;
    }

    /// <summary>
    /// A shortcut that passes only the child-type filter, so every other argument keeps its
    /// default, including ordering by name.
    /// </summary>
    public async IAsyncEnumerable<Result<PaginatedResponse<GroupDto>>> ListGroupsThatAllowsChildOfTypeAsync(
        string mustBeAllowedChildOfType,
        int page = 0,
        int pageSize = 100,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var result in ListGroupsAsync(mustBeAllowedChildOfType: mustBeAllowedChildOfType, page: page, pageSize: pageSize, cancellationToken: cancellationToken))
        {
            yield return result;
        }
    }

    public async IAsyncEnumerable<Result<PaginatedResponse<GroupDto>>> ListGroupsAsync(
        IEnumerable<int>? groupIds = default,
        IEnumerable<Guid>? guids = default,
        IEnumerable<string>? groupTypes = default,
        string? mustBeAllowedChildOfType = default,
        string? name = default,
        string? path = default,
        string? hasConnectionToModule = default,
        IEnumerable<string>? excludeTypes = default,
        string? hasNoConnectionToModule = default,
        bool orderByType = default,
        bool orderByName = true,
        bool orderByPath = default,
        bool orderById = default,
        bool orderByDescending = default,
        int page = 0,
        int pageSize = 100,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The builder starts with "?" so that the finished string can be appended straight after
        // the endpoint path.
        var sb = new StringBuilder("?");
        QueryParameterHelper.AddQueryParameter(sb, "types", groupTypes);
        QueryParameterHelper.AddQueryParameter(sb, "excludeTypes", excludeTypes);
        QueryParameterHelper.AddQueryParameter(sb, "ids", groupIds);
        QueryParameterHelper.AddQueryParameter(sb, "guids", guids);

        QueryParameterHelper.AddQueryParameter(sb, "mustBeAllowedChildOfType", mustBeAllowedChildOfType);
        QueryParameterHelper.AddQueryParameter(sb, "name", name);
        QueryParameterHelper.AddQueryParameter(sb, "path", path);
        QueryParameterHelper.AddQueryParameter(sb, "hasConnectionToModule", hasConnectionToModule);
        QueryParameterHelper.AddQueryParameter(sb, "hasNoConnectionToModule", hasNoConnectionToModule);

        // The order flags are sent on every call as bool.ToString() text ("True" or "False"), so
        // the server always receives an explicit value even when the caller left the default.
        QueryParameterHelper.AddQueryParameter(sb, "orderByType", orderByType.ToString());
        QueryParameterHelper.AddQueryParameter(sb, "orderByName", orderByName.ToString());
        QueryParameterHelper.AddQueryParameter(sb, "orderByPath", orderByPath.ToString());
        QueryParameterHelper.AddQueryParameter(sb, "orderById", orderById.ToString());
        QueryParameterHelper.AddQueryParameter(sb, "orderByDescending", orderByDescending.ToString());

        // The final true argument and the paging itself are handled by PagableEndpointHelper. Each
        // element is the Result for one page, so a failed page reaches the caller as a value and
        // is not thrown.
        await foreach (var result in PagableEndpointHelper.PageResultAsync<GroupDto>(_webApiService, _httpClient, $"api/v1/group{sb.ToString()}", page, pageSize, true, cancellationToken))
        {
            yield return result;

            // Checked after each yield, so the loop stops at the next page boundary once the
            // caller requests cancellation, even if the helper would keep fetching.
            if (cancellationToken.IsCancellationRequested)
                yield break;
        }
    }

    public async Task<Result<GroupDto>> GetGroupAsync(int id)
    {
        // Non-positive ids are rejected locally with NotFound and no request is sent. For example,
        // id 0 returns "id cannot be <= 0".
        if (id <= 0)
        {
            return new Result<GroupDto>(false, default, "id cannot be <= 0", System.Net.HttpStatusCode.NotFound);

        }
        await _webApiService.RefreshIfNessesaryAsync();
        return await ResultHandler.HandleResultAsync<GroupDto>(await _httpClient.GetAsync($"api/v1/group/{id}"));
    }

    public async Task<Result<IdDto>> PartialUpdateGroupAsync(GroupPatch payload)
    {
        if ((payload.GroupId >= 1) &&
            !(payload.TypeId < 1) &&
            !(payload.ObjectExtensionId < 1))
        {
            await _webApiService.RefreshIfNessesaryAsync();

            // Only the properties that GetDirtyProperties reports are serialized, so unchanged
            // fields are left out of the PATCH body.
            var changes = payload.GetDirtyProperties();
            var jsonContent = new StringContent(JsonSerializer.Serialize(changes, _serializerOptions), Encoding.UTF8, "application/json");
            return await ResultHandler.HandleResultAsync<IdDto>(await _httpClient.PatchAsync($"api/v1/group", jsonContent));
        }
        else if (payload.GroupId < 1)
            return new(false, default, "GroupId cannot be < 1", System.Net.HttpStatusCode.BadRequest);
        else if (payload.TypeId < 1)
            return new(false, default, "TypeId cannot be < 1", System.Net.HttpStatusCode.BadRequest);
        else if (payload.ObjectExtensionId < 1)
            return new(false, default, "ObjectExtensionId cannot be < 1", System.Net.HttpStatusCode.BadRequest);

        return new(false, default, "Payload cannot be validated", System.Net.HttpStatusCode.UnprocessableEntity);
    }
}
