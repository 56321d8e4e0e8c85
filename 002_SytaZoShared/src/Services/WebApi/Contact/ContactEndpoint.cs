/*
 * Client-side wrapper for the contact routes of the web API. Each call first awaits
 * WebApiService.RefreshIfNessesaryAsync, either itself or through PagableEndpointHelper with
 * tryRefresh set. It then sends the request on the injected HttpClient and wraps the reply in a
 * Result. Search and generic-field listings are streamed as async sequences of pages. CountAsync
 * reuses the search stream and reads only TotalCount from the page it gets. Ids of zero or less
 * are rejected locally with a BadRequest result, and no request is sent for them.
 */
using Bonigi.Common;

using Microsoft.AspNetCore.Components;

using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Contact;
using SytaZo.Shared.Api.GenericField;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Extensions;

using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Web;

using static System.Net.WebRequestMethods;

namespace SytaZo.Shared.Services.WebApi.Contact
{
    /// <summary>
    /// Holds only injected dependencies and no per-call state, so one instance can serve many
    /// calls.
    /// </summary>
    public class ContactEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        /// <summary>
        /// Used to serialize the search body, so property naming follows whatever options the
        /// caller registered.
        /// </summary>
        private readonly JsonSerializerOptions _serializerOptions;

        public ContactEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// If no filter was applied count contacts in organization
        /// Logged on user must have MemberType = owner OR Rule.CanViewSensitiveInformations
        /// </summary>
        public async Task<int> CountAsync(IEnumerable<int> contactIds, IEnumerable<int> ignoreContactIds, int? groupId, string identityNumber, string name, string firstName, string lastName, string emailAddress, string phoneNumber, bool? isEmailContactAllowed = null, bool? isSmsContactAllowed = null, bool? isPhoneContactAllwoed = null)
        {
            // Arguments line up with ListContactsAsync, which takes email and phone before first
            // and last name. Ordering is switched off and page and page size are both 0, because
            // only TotalCount of the returned page is read.
            var page = await ListContactsAsync(contactIds, ignoreContactIds, groupId, identityNumber, name, emailAddress, phoneNumber, firstName, lastName, isEmailContactAllowed, isSmsContactAllowed, isPhoneContactAllwoed, false, false, false, false, false, 0, 0).GetPageAsync();
            return page.TotalCount;
        }

        /// <summary>
        /// Get my contact
        /// </summary>
        public async Task<Result<ContactDto>> MeAsync()
        {
            // Awaited before the GET, so any refresh WebApiService performs has finished before
            // the request goes out.
            await _webApiService.RefreshIfNessesaryAsync();
            var response = await _httpClient.GetAsync($"api/v1/contact/me");
            return await ResultHandler.HandleResultAsync<ContactDto>(response);
        }

        /// <summary>
        /// Get contact by id
        /// </summary>
        public async Task<Result<ContactDto>> GetByIdAsync(int id)
        {
            // Ids must be positive. For example, GetByIdAsync(0) returns a failed Result with
            // BadRequest and makes no HTTP call.
            if (id <= 0)
            {
                return new Result<ContactDto>(false, null, $"id cannot be <= 0", HttpStatusCode.BadRequest);
            }
            await _webApiService.RefreshIfNessesaryAsync();
            var response = await _httpClient.GetAsync($"api/v1/contact/{id}");
            return await ResultHandler.HandleResultAsync<ContactDto>(response);
        }

        /// <summary>
        /// Returns all contacts of current user organisation
        /// items are ordered by Firstname, LastName and Identity Number
        /// pageination is optional, page starts at 0
        /// Logged on user must have MemberType = owner OR Rule.CanViewSensitiveInformations
        /// </summary>
        public async IAsyncEnumerable<Result<PaginatedResponse<ContactDto>>> ListContactsAsync(IEnumerable<int> contactIds, IEnumerable<int> ignoreContactIds, int? groupId, string identityNumber, string name, string? emailAddress = null, string? phoneNumber = null, string? firstName = null, string? lastName = null, bool? isEmailContactAllowed = null, bool? isSmsContactAllowed = null, bool? isPhoneContactAllowed = null, bool orderBycontactId = false, bool orderByFirstName = true, bool orderByLastName = false, bool orderByIdentityNumber = false, bool orderByDescending = false, int page = 0, int pageSize = 100, CancellationToken cancellationToken = default)
        {
            // Filters and ordering flags travel as one UTF-8 JSON body. The record takes the
            // contact-allowed flags in sms, phone, email order, unlike this method's email, sms,
            // phone parameters, so keep positions aligned when editing.
            var content = new StringContent(
                       JsonSerializer.Serialize(new ContactGetSearchBody(contactIds, ignoreContactIds, groupId, identityNumber, name, firstName, lastName, emailAddress, phoneNumber, isSmsContactAllowed, isPhoneContactAllowed, isEmailContactAllowed, orderBycontactId, orderByFirstName, orderByLastName, orderByIdentityNumber, orderByDescending),
                        _serializerOptions),
                       Encoding.UTF8,
                       "application/json");

            // Pages are fetched by POST to the search route with this same content and the
            // requested page and size. Each page's Result is yielded unchanged, so a caller can
            // stop enumerating early.
            await foreach (var response in PagableEndpointHelper.PageResultByPostAsync<ContactDto>(_webApiService, _httpClient, "api/v1/contact/search", page, pageSize, content, tryRefresh: true))
            {
                yield return response;
            }
        }

        /// <summary>
        /// Returns all contactGenericFields of current user organisation
        /// pageination is optional, page starts at 0
        /// Logged on user must have MemberType = owner OR Rule.CanViewSensitiveInformations
        /// </summary>
        public async IAsyncEnumerable<Result<PaginatedResponse<GenericFieldValue2ContactDto>>> ListContactGenericFieldsAsync(int contactId, int? groupId = null, int? roleId = null, int page = 0, int pageSize = 100)
        {
            // Because this is an iterator, the check runs only when enumeration starts. It yields
            // a single failed BadRequest result and then ends the sequence.
            if (contactId <= 0)
            {
                yield return new Result<PaginatedResponse<GenericFieldValue2ContactDto>>(false, null, $"contactId cannot be <= 0", HttpStatusCode.BadRequest);
                yield break;
            }

            // The query string starts with "?" and is appended to the route path. groupId and
            // roleId are added under their parameter names, and the paging helper then handles
            // page and pageSize.
            var queryBuilder = new StringBuilder("?");
            QueryParameterHelper.AddQueryParameter(queryBuilder, nameof(groupId), groupId.ToString());
            QueryParameterHelper.AddQueryParameter(queryBuilder, nameof(roleId), roleId?.ToString());

            await foreach (var response in PagableEndpointHelper.PageResultAsync<GenericFieldValue2ContactDto>(_webApiService, _httpClient, $"api/v1/genericField/contact/{contactId}{queryBuilder}", page, pageSize, tryRefresh: true))
            {
                yield return response;
            }
        }
    }
}
