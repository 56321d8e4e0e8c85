/*
 * Lists roles from the web API as an async stream of paginated results, filtered by optional role
 * ids, type ids, group ids, identifiers and type identifiers. ListRolesInGroupsAsync forwards to
 * ListRolesAsync with only the group filter set. ListRolesAsync builds the query string and hands
 * the URL to PagableEndpointHelper.PageResultAsync, relaying each page result to the caller as it
 * arrives.
 */
using System.Net.Http.Json;
using System.Text;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using System.Text.Json;
using System.Web;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.Role;

namespace SytaZo.Shared.Services.WebApi.Role;

public class RoleEndpoint
{
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly WebApiService _webApiService;
    private readonly ICookieService _cookieService;
    private readonly JsonSerializerOptions _serializerOptions;

    public RoleEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
    {
        _httpClient = httpClient;
        _navigationmanager = navigationmanager;
        _webApiService = webApiService;
        _cookieService = cookieService;
        _serializerOptions = serializerOptions;
    }

    public async IAsyncEnumerable<Result<PaginatedResponse<RoleDto>>> ListRolesInGroupsAsync(IEnumerable<int> groupIds, int page = 0, int pageSize = 100)
    {
        // Other filters are passed as null, so only groupIds can narrow the request.
        await foreach (var item in ListRolesAsync(null, null, groupIds, null, null, page, pageSize))
        {
            yield return item;
        }
    }

    public async IAsyncEnumerable<Result<PaginatedResponse<RoleDto>>> ListRolesAsync(
        IEnumerable<int>? roleIds = null,
        IEnumerable<int>? typeIds = null,
        IEnumerable<int>? groupIds = null,
        IEnumerable<string>? identifiers = null,
        IEnumerable<string>? typeIdentifiers = null,
        int page = 0,
        int pageSize = 100)
    {

        // The builder starts with "?" so each AddQueryParameter call appends its filter to an
        // already opened query string.
        StringBuilder parameters = new StringBuilder("?");
        parameters
            .AddQueryParameter("ids", roleIds)
            .AddQueryParameter("typeIds", typeIds)
            .AddQueryParameter("groupIds", groupIds)
            .AddQueryParameter("identifiers", identifiers)
            .AddQueryParameter("typeIdentifiers", typeIdentifiers);

        // The builder is interpolated straight after "api/v1/role", so the route and its filters
        // form one relative URL against the client's base address; each page arrives as a Result,
        // so failures reach the caller as values.
        await foreach (var item in PagableEndpointHelper.PageResultAsync<RoleDto>(_webApiService, _httpClient, $"api/v1/role{parameters}", page, pageSize, true))
        {
            yield return item;
        }
    }
}
