/*
 * Searches memberships through the paged web API and streams each page's Result as it arrives.
 * MyMembersAsync narrows the search to one contact and delegates to ListMembersAsync.
 * ListMembersAsync packs the filters into a MemberSearchPostBody, serializes it with the injected
 * options, and relays every item that PagableEndpointHelper.PageResultByPostAsync produces for the
 * member search route. Both methods are lazy: no request is made until the caller starts
 * enumerating.
 */
using SytaZo.Shared.Api.Member;
using SytaZo.Shared.Api.Pagination;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Bonigi.Common;

namespace SytaZo.Shared.Services.WebApi.Member
{
    public class MemberEndpoint
    {
        private readonly System.Net.Http.HttpClient _httpClient;
        private readonly Microsoft.AspNetCore.Components.NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly System.Text.Json.JsonSerializerOptions _serializerOptions;


        public MemberEndpoint(
            WebApiService webApiService,
            System.Net.Http.HttpClient httpClient,
            Microsoft.AspNetCore.Components.NavigationManager navigationmanager,
            ICookieService cookieService,
            System.Text.Json.JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// Get a list of all my membership
        /// </summary>
        /// <param name="contactId">ContactId for current user</param>
        /// <param name="onlyIncludeActive">Serch only active member</param>
        /// <param name="onlyIncludePaid">Search only member that have paid</param>
        public IAsyncEnumerable<Result<PaginatedResponse<MemberDto>>> MyMembersAsync(
            int contactId,
            bool onlyIncludeActive = false,
            bool onlyIncludePaid = false,
            int page = 0, 
            int pageSize = 100, 
            CancellationToken cancellationToken = default)
        {
            // The contact id becomes a one-element collection, and the member id, member number
            // and group filters are passed as null. The two flags map onto includeActive and
            // includePaid. Because this method is not an iterator itself, it returns the sequence
            // without starting it.
            return ListMembersAsync([contactId], null, null, null, includeActive: onlyIncludeActive, includePaid: onlyIncludePaid, page: page, pageSize: pageSize, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Search for members
        /// </summary>
        /// <param name="contactIds">ContactIds of members</param>
        /// <param name="memberIds">MemberIds(AKA. contactIds) to search for. (Not memberNumbers)</param>
        /// <param name="memberNumbers">MembershipNumbers</param>
        /// <param name="groupId">GroupId search for</param>
        /// <param name="includeActive">Serch only active member</param>
        /// <param name="includePaid">Search only member that have paid</param>
        public async IAsyncEnumerable<Result<PaginatedResponse<MemberDto>>> ListMembersAsync(
            IEnumerable<int>? contactIds,
            IEnumerable<int>? memberIds,
            IEnumerable<int>? memberNumbers,
            int? groupId,
            bool? includeActive = false,
            bool? includePaid = false,
            int page = 0, 
            int pageSize = 100, 
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            //Build postbody
            MemberSearchPostBody postBody = new MemberSearchPostBody(contactIds, memberIds, memberNumbers, groupId, includeActive, includePaid);
            // The post body is serialized here once, when enumeration begins, and passed to the
            // helper with page and pageSize (0 and 100 unless given). Because the token is marked
            // EnumeratorCancellation, a token supplied through WithCancellation also lands in it
            // and is forwarded to the helper.
            await foreach (Result<PaginatedResponse<MemberDto>> item in PagableEndpointHelper.PageResultByPostAsync<MemberDto>(
                _webApiService,
                _httpClient,
                "api/v1/member/search",
                page: page,
                pageSize: pageSize,
                content: new System.Net.Http.StringContent(System.Text.Json.JsonSerializer.Serialize(postBody, _serializerOptions), Encoding.UTF8, "application/json"),
                true,
                cancellationToken: cancellationToken))
            {
                // Each Result from the helper is yielded unchanged and in the helper's order, so
                // the caller decides how to treat failed Results and when to stop enumerating.
                yield return item;
            }
        }
    }
}
