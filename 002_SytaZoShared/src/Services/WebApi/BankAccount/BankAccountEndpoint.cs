/*
 * Streams pages of bank accounts for one group, which is identified by a numeric id, a Guid, or
 * both. The arguments are checked and turned into a query string. The resulting URL goes to the
 * shared paging helper, and its results are yielded unchanged.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api.BankAccount;
using SytaZo.Shared.Api.Pagination;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Net;

namespace SytaZo.Shared.Services.WebApi.BankAccount
{
    public class BankAccountEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly JsonSerializerOptions _serializerOptions;

        public BankAccountEndpoint(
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

		public async IAsyncEnumerable<Result<PaginatedResponse<BankAccountDto>>> ListBankAccountsAsync(
			int? groupId,
			Guid? groupGuid,
			int page = 0,
			int pageSize = 100)
		{
			// At least one identifier must be usable. For example, groupId 5 with no Guid passes,
			// while groupId 0 with Guid.Empty yields one BadRequest result holding an empty page
			// and ends the stream without any request.
			if ((groupId == null || groupId <= 0) && (groupGuid == null || groupGuid == Guid.Empty))
			{
				yield return new Result<PaginatedResponse<BankAccountDto>>(false, new PaginatedResponse<BankAccountDto>(0, 0, 0, 0, null, new List<BankAccountDto>()), "groupId and groupGuid cannot be null or empty", HttpStatusCode.BadRequest);
				yield break;
			}

			var query = new StringBuilder("?");
			QueryParameterHelper.AddQueryParameter(query, "groupId", groupId?.ToString());
			QueryParameterHelper.AddQueryParameter(query, "groupGuid", groupGuid?.ToString());

			// The default token is passed here, so this listing cannot be cancelled through the
			// helper.
			await foreach (var result in PagableEndpointHelper.PageResultAsync<BankAccountDto>(_webApiService, _httpClient, $"api/v1/bankAccount{query}", page, pageSize, true, default))
			{
				yield return result;
			}
		}
	}
}
