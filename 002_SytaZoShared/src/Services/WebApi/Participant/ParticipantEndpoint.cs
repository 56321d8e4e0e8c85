using System.Text;
using System.Text.Json;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.Participant;
using SytaZo.Shared.Api.Pagination;

namespace SytaZo.Shared.Services.WebApi.Participant;

/// <summary>
/// Wraps the participant API: listings per event and per activity, participant logs, and adding a
/// log entry.
/// </summary>
public class ParticipantEndpoint
{
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly WebApiService _webApiService;
    private readonly ICookieService _cookieService;
    private readonly JsonSerializerOptions _serializerOptions;
    
    public ParticipantEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
    {
        this._httpClient = httpClient;
        this._navigationmanager = navigationmanager;
        this._webApiService = webApiService;
        this._cookieService = cookieService;
        this._serializerOptions = serializerOptions;
    }

    /// <summary>
    /// Get all participants for an event with optional filtering
    /// </summary>
    /// <param name="eventId">The ID of the event</param>
    /// <param name="contactId">Optional filter by contact ID</param>
    /// <param name="identityNumber">Optional filter by identity number</param>
    /// <param name="firstName">Optional filter by first name</param>
    /// <param name="lastName">Optional filter by last name</param>
    /// <param name="fullName">Optional filter by full name</param>
    /// <param name="roleId">Optional filter by role ID</param>
    /// <param name="roleTypeId">Optional filter by role type ID</param>
    /// <param name="isConfirmed">Optional filter by confirmation status</param>
    /// <param name="orderByIsConfirmed">Optional sort by confirmation status</param>
    /// <param name="orderByStatus">Optional sort by status</param>
    /// <param name="orderByFirstName">Optional sort by first name (default: true)</param>
    /// <param name="orderByLastName">Optional sort by last name</param>
    /// <param name="orderByFullName">Optional sort by full name</param>
    /// <param name="orderByIdentityNumber">Optional sort by identity number</param>
    /// <param name="orderByRole">Optional sort by role</param>
    /// <param name="orderByRoleType">Optional sort by role type</param>
    /// <param name="orderById">Optional sort by ID</param>
    /// <param name="orderByDescending">Optional sort in descending order</param>
    /// <param name="page">Page number (starting from 0)</param>
    /// <param name="pageSize">Items per page</param>
    /// <returns>List of participants for the specified event</returns>
    public async IAsyncEnumerable<Result<PaginatedResponse<ParticipantDto>>> GetParticipantsForEventAsync(
        int eventId, 
        int? contactId = null, 
        string? identityNumber = null, 
        string? firstName = null, 
        string? lastName = null, 
        string? fullName = null, 
        int? roleId = null, 
        int? roleTypeId = null, 
        bool? isConfirmed = null,
        bool orderByIsConfirmed = false,
        bool orderByStatus = false,
        bool orderByFirstName = true,
        bool orderByLastName = false,
        bool orderByFullName = false,
        bool orderByIdentityNumber = false,
        bool orderByRole = false,
        bool orderByRoleType = false,
        bool orderById = false,
        bool orderByDescending = false,
        int page = 0,
        int pageSize = 100)
    {
        // A non-positive id yields one failed BadRequest result and ends the sequence without
        // calling the server. Callers enumerating it see exactly one item.
        if (eventId <= 0)
        {
            yield return new Result<PaginatedResponse<ParticipantDto>>(false, null, "eventId cannot be <= 0", System.Net.HttpStatusCode.BadRequest);
            yield break;
        }

        // The builder starts with "?" and each call appends one parameter. Unset filters are
        // passed as null, while every order-by flag is always passed, as "True" or "False".
        var queryParams = new StringBuilder("?");
        
        queryParams = queryParams.AddQueryParameter("contactId", contactId?.ToString());
        queryParams = queryParams.AddQueryParameter("identityNumber", identityNumber);
        queryParams = queryParams.AddQueryParameter("firstName", firstName);
        queryParams = queryParams.AddQueryParameter("lastName", lastName);
        queryParams = queryParams.AddQueryParameter("fullName", fullName);
        queryParams = queryParams.AddQueryParameter("roleId", roleId?.ToString());
        queryParams = queryParams.AddQueryParameter("roleTypeId", roleTypeId?.ToString());
        // isConfirmed has three states: null leaves confirmation unfiltered, and true or false
        // selects confirmed or unconfirmed participants.
        queryParams = queryParams.AddQueryParameter("isConfirmed", isConfirmed?.ToString());
        queryParams = queryParams.AddQueryParameter("orderByIsConfirmed", orderByIsConfirmed.ToString());
        queryParams = queryParams.AddQueryParameter("orderByStatus", orderByStatus.ToString());
        // First-name ordering is on by default, so results are sorted by first name unless the
        // caller passes false.
        queryParams = queryParams.AddQueryParameter("orderByFirstName", orderByFirstName.ToString());
        queryParams = queryParams.AddQueryParameter("orderByLastName", orderByLastName.ToString());
        queryParams = queryParams.AddQueryParameter("orderByFullName", orderByFullName.ToString());
        queryParams = queryParams.AddQueryParameter("orderByRole", orderByRole.ToString());
        queryParams = queryParams.AddQueryParameter("orderByRoleType", orderByRoleType.ToString());
        queryParams = queryParams.AddQueryParameter("orderById", orderById.ToString());
        queryParams = queryParams.AddQueryParameter("orderByIdentityNumber", orderByIdentityNumber.ToString());
        queryParams = queryParams.AddQueryParameter("orderByDescending", orderByDescending.ToString());
        
        // The event id is a path segment and the query string follows it. For example, event 42
        // requests "api/v1/participant/event/42?..." with the filters built above.
        await foreach (var result in PagableEndpointHelper.PageResultAsync<ParticipantDto>(_webApiService, _httpClient, $"api/v1/participant/event/{eventId}{queryParams}", page, pageSize))
        {
            yield return result;
        }
    }

    /// <summary>
    /// Get all participants for an activity with optional filtering
    /// </summary>
    /// <param name="activityId">The ID of the activity</param>
    /// <param name="contactId">Optional filter by contact ID</param>
    /// <param name="identityNumber">Optional filter by identity number</param>
    /// <param name="firstName">Optional filter by first name</param>
    /// <param name="lastName">Optional filter by last name</param>
    /// <param name="fullName">Optional filter by full name</param>
    /// <param name="roleId">Optional filter by role ID</param>
    /// <param name="roleTypeId">Optional filter by role type ID</param>
    /// <param name="isConfirmed">Optional filter by confirmation status</param>
    /// <param name="orderByIsConfirmed">Optional sort by confirmation status</param>
    /// <param name="orderByStatus">Optional sort by status</param>
    /// <param name="orderByFirstName">Optional sort by first name (default: true)</param>
    /// <param name="orderByLastName">Optional sort by last name</param>
    /// <param name="orderByFullName">Optional sort by full name</param>
    /// <param name="orderByIdentityNumber">Optional sort by identity number</param>
    /// <param name="orderByRole">Optional sort by role</param>
    /// <param name="orderByRoleType">Optional sort by role type</param>
    /// <param name="orderById">Optional sort by ID</param>
    /// <param name="orderByDescending">Optional sort in descending order</param>
    /// <param name="page">Page number (starting from 0)</param>
    /// <param name="pageSize">Items per page</param>
    /// <returns>List of participants for the specified activity</returns>
    public async IAsyncEnumerable<Result<PaginatedResponse<ParticipantDto>>> GetParticipantsForActivityAsync(
        int activityId, 
        int? contactId = null, 
        string? identityNumber = null, 
        string? firstName = null, 
        string? lastName = null, 
        string? fullName = null, 
        int? roleId = null, 
        int? roleTypeId = null, 
        bool? isConfirmed = null,
        bool orderByIsConfirmed = false,
        bool orderByStatus = false,
        bool orderByFirstName = true,
        bool orderByLastName = false,
        bool orderByFullName = false,
        bool orderByIdentityNumber = false,
        bool orderByRole = false,
        bool orderByRoleType = false,
        bool orderById = false,
        bool orderByDescending = false,
        int page = 0,
        int pageSize = 100,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Same guard as the event listing: a non-positive activity id gives a single BadRequest
        // result and no request.
        if (activityId <= 0)
        {
            yield return new Result<PaginatedResponse<ParticipantDto>>(false, null, "activityId cannot be <= 0", System.Net.HttpStatusCode.BadRequest);
            yield break;
        }

        var queryParams = new StringBuilder("?");
        
        queryParams = queryParams.AddQueryParameter("contactId", contactId?.ToString());
        queryParams = queryParams.AddQueryParameter("identityNumber", identityNumber);
        queryParams = queryParams.AddQueryParameter("firstName", firstName);
        queryParams = queryParams.AddQueryParameter("lastName", lastName);
        queryParams = queryParams.AddQueryParameter("fullName", fullName);
        queryParams = queryParams.AddQueryParameter("roleId", roleId?.ToString());
        queryParams = queryParams.AddQueryParameter("roleTypeId", roleTypeId?.ToString());
        queryParams = queryParams.AddQueryParameter("isConfirmed", isConfirmed?.ToString());
        queryParams = queryParams.AddQueryParameter("orderByIsConfirmed", orderByIsConfirmed.ToString());
        queryParams = queryParams.AddQueryParameter("orderByStatus", orderByStatus.ToString());
        queryParams = queryParams.AddQueryParameter("orderByFirstName", orderByFirstName.ToString());
        queryParams = queryParams.AddQueryParameter("orderByLastName", orderByLastName.ToString());
        queryParams = queryParams.AddQueryParameter("orderByFullName", orderByFullName.ToString());
        queryParams = queryParams.AddQueryParameter("orderByRole", orderByRole.ToString());
        queryParams = queryParams.AddQueryParameter("orderByRoleType", orderByRoleType.ToString());
        queryParams = queryParams.AddQueryParameter("orderById", orderById.ToString());
        queryParams = queryParams.AddQueryParameter("orderByIdentityNumber", orderByIdentityNumber.ToString());
        queryParams = queryParams.AddQueryParameter("orderByDescending", orderByDescending.ToString());
        
        // The token reaches this call through [EnumeratorCancellation] even when it is supplied
        // with WithCancellation on the returned sequence, and it is passed on to the paging
        // helper.
        await foreach (var result in PagableEndpointHelper.PageResultAsync<ParticipantDto>(_webApiService, _httpClient, $"api/v1/participant/activity/{activityId}{queryParams}", page, pageSize, true, cancellationToken))
        {
            yield return result;
        }
    }

    /// <summary>
    /// Get all participant logs with optional filtering
    /// </summary>
    /// <param name="contactId">Optional filter by contact ID</param>
    /// <param name="roleId">Optional filter by role ID</param>
    /// <param name="groupId">Optional filter by group ID</param>
    /// <param name="activityId">Optional filter by activity ID</param>
    /// <param name="page">Page number (starting from 0)</param>
    /// <param name="pageSize">Items per page</param>
    /// <returns>List of participant logs</returns>
    public async IAsyncEnumerable<Result<PaginatedResponse<ParticipantLogDto>>> GetParticipantLogsAsync(
        int? contactId,
        int? roleId,
        int? groupId,
        int? activityId = null, 
        int page = 0, 
        int pageSize = 100)
    {
        // At least one of contactId, roleId or groupId must be set. activityId alone is not
        // enough, because it only narrows one of those searches.
        if (contactId == null && roleId == null && groupId == null)
        {
            yield return new Result<PaginatedResponse<ParticipantLogDto>>(false, null, "Atleast one must be supplied. contactId, contactId, contactId", System.Net.HttpStatusCode.BadRequest);
            yield break;
        }

        var queryParams = new StringBuilder("?");
        
        queryParams = queryParams.AddQueryParameter("contactId", contactId?.ToString());
        queryParams = queryParams.AddQueryParameter("roleId", roleId?.ToString());
        queryParams = queryParams.AddQueryParameter("groupId", groupId?.ToString());
        // activityId is optional and is added alongside the required filter, narrowing the result
        // further.
        queryParams = queryParams.AddQueryParameter("activityId", activityId?.ToString());
        
        await foreach (var result in PagableEndpointHelper.PageResultAsync<ParticipantLogDto>(_webApiService, _httpClient, $"api/v1/participant/logs{queryParams}", page, pageSize))
        {
            yield return result;
        }
    }
    /// <summary>
    /// Add a log to a participants history
    /// </summary>
    public async Task<Result<SingleValueBody>> AddLogAsync(ParticipantLogAddPost body)
    {
        #region Validate Input

        // The rules are: ContactId must be at least 1, Group needs Id or TranslatedName, and Type
        // and Role each need Id or Identifier. A null Group, Type or Role counts as missing
        // through the ?. operator.
        var isValid = body.ContactId >= 1
                      && (body.Group?.TranslatedName != null || body.Group?.Id != null)
                      && (body.Type?.Id != null || body.Type?.Identifier != null)
                      && (body.Role?.Id != null || body.Role?.Identifier != null);

        // The checks are repeated in a fixed order, so the caller gets the message for the first
        // rule that fails. A body with ContactId 0 reports the contact error even if Group is also
        // missing.
        if (!isValid)
        {
            if (body.ContactId < 1)
            {
                return new Result<SingleValueBody>(false, null, "ContactId cannot be < 1", System.Net.HttpStatusCode.BadRequest);
            }

            if (body.Group?.Id == null && body.Group?.TranslatedName == null)
            {
                return new Result<SingleValueBody>(false, null, "Group must be supplied with either 'id' or 'TranslatedName'", System.Net.HttpStatusCode.BadRequest);
            }

            if (body.Type?.Id == null && body.Type?.Identifier == null)
            {
                return new Result<SingleValueBody>(false, null, "Type must be supplied with either 'id' or 'Identifier'", System.Net.HttpStatusCode.BadRequest);
            }

            if (body.Role?.Id == null && body.Role?.Identifier == null)
            {
                return new Result<SingleValueBody>(false, null, "Role must be supplied with either 'id' or 'Identifier'", System.Net.HttpStatusCode.BadRequest);
            }

            return new Result<SingleValueBody>(false, null, "Payload cannot be validated", System.Net.HttpStatusCode.UnprocessableEntity);
        }
        
        #endregion

        #region Invoke Endpoint

        // This runs before the request is built, like the other direct calls in these endpoints,
        // so any refresh it performs applies to this POST.
        await _webApiService.RefreshIfNessesaryAsync();

        var jsonContent = new StringContent(JsonSerializer.Serialize(body, _serializerOptions), Encoding.UTF8, "application/json");
        
        var result = await _httpClient.PostAsync($"api/v1/participant/logs", jsonContent);
        
        // The response is turned into a Result here. No status code is checked in this method.
        return await ResultHandler.HandleResultAsync<SingleValueBody>(result);

        #endregion
    }
}
