using System.Text;
using System.Text.Json;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api.GenericField;
using SytaZo.Shared.Api.Pagination;

namespace SytaZo.Shared.Services.WebApi.GenericField;

/// <summary>
/// Client for generic fields, covering lists by type, group or role, per-contact values, and
/// combination counts.
/// </summary>
public class GenericFieldEndpoint
{
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly WebApiService _webApiService;
    private readonly ICookieService _cookieService;
    private readonly JsonSerializerOptions _serializerOptions;


    public GenericFieldEndpoint(WebApiService webApiService,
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
    /// Retrieves the count of generic fields for a specified type, group and role within an asynchronous context.
    /// This function sequentially fetches paginated generic field data, aggregates the results, and computes counts
    /// based on unique combinations of identifiers.
    /// </summary>
    /// <param name="typeId">
    /// The optional type identifier used to filter generic fields. A null value applies no filtering on type.
    /// </param>
    /// <param name="groupId">
    /// The optional group identifier used to filter generic fields. A null value applies no filtering on group.
    /// </param>
    /// <param name="roleId">
    /// The optional role identifier used to filter generic fields. A null value applies no filtering on role.
    /// </param>
    /// <returns>
    /// A task that represents the asynchronous operation. Once completed, the task result contains
    /// a list of <see cref="GenericFieldListCount"/> items, each representing a unique combination
    /// with the count of generic fields that match that combination.
    /// </returns>
    /// <exception cref="HttpRequestException">A page of generic fields could not be read.</exception>
    public async Task<IList<GenericFieldListCount>> ListGenericFieldsCountAsync(int? typeId, int? groupId,
        int? roleId = null)
    {
        var genericFields = new List<GenericFieldDto>();
        // Reads every page in steps of 1000 and collects all fields in memory, because the counts
        // need the complete set.
        await foreach (var page in ListGenericFieldsAsync(typeId, groupId, roleId, 0, 1000))
        {
            // The first failed page aborts the whole count, and any pages already read are
            // discarded. The exception carries that page's description and status code.
            if (!page.Success)
            {
                throw new HttpRequestException(page.Description, null, page.StatusCode);
            }

            // Item is assumed non-null whenever Success is true.
            genericFields.AddRange(page.Item!.Results);
        }

        return GetUniqueCombinations(genericFields).ToList();
    }


    /// <summary>
    /// Example: field A has groups {1,2} and role {5}; field B has group {2} and role {5}; neither
    /// has type ids. The types collapse to {0}, giving the combinations (1,5,0) with count 1 and
    /// (2,5,0) with count 2.
    /// </summary>
    private static IEnumerable<GenericFieldListCount> GetUniqueCombinations(IEnumerable<GenericFieldDto> instances)
    {
        // Precompute a list of every distinct ID in each dimension

        HashSet<int> allGroupIds = new HashSet<int>(instances.SelectMany(i => i.GroupIds));
        HashSet<int> allRoleIds = new HashSet<int>(instances.SelectMany(i => i.RoleIds));
        HashSet<int> allTypeIds = new HashSet<int>(instances.SelectMany(i => i.TypeIds));

        // Now generate combos of each possible group and subgroup, using 0 as a wildcard for ID
        var combinations =
            from groupId in allGroupIds.DefaultIfEmpty() // .DefaultIfEmpty() gives us a single `0` entry if allGroupIds is empty
            from roleId in allRoleIds.DefaultIfEmpty()
            from typeId in allTypeIds.DefaultIfEmpty()
            select (groupId, roleId, typeId);

        // The number of results is the product of the distinct group, role and type id counts,
        // each at least 1. A field with no ids in a dimension where other fields do have ids
        // matches no combination.
        foreach (var combination in combinations)
        {
            // matches no groups OR exact group
            int count = instances.Count(i =>
                (combination.groupId == 0 || i.GroupIds.Contains(combination.groupId)) &&
                (combination.roleId == 0 || i.RoleIds.Contains(combination.roleId)) &&
                (combination.typeId == 0 || i.TypeIds.Contains(combination.typeId)));

            yield return new GenericFieldListCount(combination.groupId, combination.roleId, combination.typeId, count);
        }
    }


    /// <summary>
    /// A call with two int arguments binds to the (int typeId, int page) overload, not this one. An
    /// exact int-to-int match beats the conversion to int?.
    /// </summary>
    public async IAsyncEnumerable<Result<PaginatedResponse<GenericFieldDto>>>
        ListGenericFieldsAsync(int groupId, int? roleId, int page = 0, int pageSize = 100)
    {
        await foreach (var result in ListGenericFieldsAsync(null, groupId, roleId, page, pageSize))
        {
            yield return result;
        }
    }

    public async IAsyncEnumerable<Result<PaginatedResponse<GenericFieldDto>>>
        ListGenericFieldsAsync(int typeId, int page = 0, int pageSize = 100)
    {
        await foreach (var result in ListGenericFieldsAsync(typeId, null, null, page, pageSize))
        {
            yield return result;
        }
    }

    public async IAsyncEnumerable<Result<PaginatedResponse<GenericFieldDto>>>
        ListGenericFieldsAsync(int? typeId, int? groupId, int? roleId = null, int page = 0, int pageSize = 100)
    {
        // At least one of typeId, groupId or roleId must be 1 or more. Otherwise one BadRequest
        // result is yielded and the sequence ends before any request.
        if (typeId is null or < 1 && groupId is null or < 1 && roleId is null or < 1)
        {
            yield return new Result<PaginatedResponse<GenericFieldDto>>(false, null,
                "typeId, groupId and roleId cannot be null or < 1",
                System.Net.HttpStatusCode.BadRequest);
            yield break;
        }

        StringBuilder sb = new("?");
        // Filters that are null are passed to the query builder as null.
        QueryParameterHelper.AddQueryParameter(sb, "typeId", typeId?.ToString())
            .AddQueryParameter("groupId", groupId?.ToString())
            .AddQueryParameter("roleId", roleId?.ToString());

        await foreach (var result in PagableEndpointHelper.PageResultAsync<GenericFieldDto>(_webApiService, _httpClient,
                           $"api/v1/genericField{sb}", page, pageSize, true))
        {
            yield return result;
        }
    }

    public async IAsyncEnumerable<Result<PaginatedResponse<GenericFieldValue2ContactDto>>>
        GetContactsGenericFieldsInGroupAsync(int contactId, int? groupId = null, int? roleId = null, int page = 0,
            int pageSize = 100)
    {
        StringBuilder sb = new("?");
        QueryParameterHelper.AddQueryParameter(sb, "groupId", groupId.ToString())
            .AddQueryParameter("roleId", roleId.ToString());


        await foreach (var result in PagableEndpointHelper
                           .PageResultAsync<GenericFieldValue2ContactDto>(_webApiService, _httpClient,
                               $"api/v1/genericField/contact/{contactId}{sb}", page, pageSize, true))
        {
            yield return result;
        }
    }


    public async IAsyncEnumerable<Result<PaginatedResponse<GenericFieldValue2ContactDto>>>
        GetContactsGenericFieldsInGroupAsync(IEnumerable<int> contactIds, int groupId, int? roleId = null,
            int page = 0,
            int pageSize = 100)
    {
        // The contact ids go in the JSON body of a POST search, not the query string.
        var content = new StringContent(
            JsonSerializer.Serialize(new ContactsGenericFieldSearch(contactIds, groupId, roleId),
                _serializerOptions), Encoding.UTF8,
            "application/json");

        await foreach (var result in PagableEndpointHelper
                           .PageResultByPostAsync<GenericFieldValue2ContactDto>(_webApiService, _httpClient,
                               "api/v1/genericField/contact/search", page, pageSize, content, true))
        {
            yield return result;
        }
    }
}
