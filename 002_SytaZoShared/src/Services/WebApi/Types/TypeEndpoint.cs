/*
 * Reads Type records from the server by id, by exact identifier, or as filtered pages.
 * GetByIdAsync validates the id and makes a single GET. GetByIdentifierAsync reuses ListTypesAsync
 * with a one-item page and takes its first item. ListTypesAsync builds the filter query and
 * streams page results from PagableEndpointHelper. Bad input returns a failed Result with a status
 * code instead of throwing, so callers check Success in every case.
 */
using Microsoft.AspNetCore.Components;

using Bonigi.Common;

using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Types;
using SytaZo.Shared.Api.Pagination;

using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using SytaZo.Shared.Extensions;

namespace SytaZo.Shared.Services.WebApi.Types
{
    public class TypeEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public TypeEndpoint(
            WebApiService webApiService,
            HttpClient httpClient,
            NavigationManager navigationmanager,
            ICookieService cookieService,
            JsonSerializerOptions serializerOptions
            )
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// Gets a Type by its ID.
        /// </summary>
        /// <param name="id">Type ID</param>
        public async Task<Result<TypeDto>> GetByIdAsync(int id)
        {
            // An id of 0 or below returns BadRequest without contacting the server.
            if (id <= 0)
            {
                return new(
                    false,
                    null!,
                    "id cannot be <= 0",
                    HttpStatusCode.BadRequest);
            }

            // This is awaited before the GET, as in the other endpoints that call it.
            await _webApiService.RefreshIfNessesaryAsync();

            return await ResultHandler.HandleResultAsync<TypeDto>(
                await _httpClient.GetAsync($"api/v1/type/{id}"));
        }

        /// <summary>
        /// Exact Identifier must be provided. Gets a Type by its Identifier.
        /// </summary>
        /// <param name="identifier">Exact identifier</param>
        public async Task<Result<TypeDto>> GetByIdentifierAsync(string identifier)
        {
            // A null, empty or whitespace-only identifier is rejected with BadRequest before any
            // listing is started.
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return new(
                    false,
                    null!,
                    "identifier cannot be null or empty",
                    HttpStatusCode.BadRequest);
            }

            // Lists page 0 with a page size of 1, filtered on this identifier alone, so at most
            // one Type is read. The null! for typeIds equals that parameter's null default and
            // only silences the nullability warning.
            var result = await ListTypesAsync(null!, [identifier], null, 0, 1).GetPageAsync();

            // An empty page, as when no Type carries this identifier, is reported as NotFound.
            if(result.Items.Count == 0)
            {
                return new(
                    false,
                    null!,
                    "Type with identifier not found",
                    HttpStatusCode.NotFound);
            }

            // On success the first item is returned together with the page's own status code.
            return new(
                true,
                result.Items[0],
                string.Empty,
                result.StatusCode);
        }

        /// <summary>
        /// Lists all Types with a Filter on Typeids, identifiers or Type name.
        /// Leave empty for all Types.
        /// </summary>
        /// <param name="typeIds">list of Type ids</param>
        /// <param name="identifiers">list of Identifiers</param>
        /// <param name="typeName">Type name</param>
        public async IAsyncEnumerable<Result<PaginatedResponse<TypeDto>>> ListTypesAsync(
            int[]? typeIds = null,
            string[]? identifiers = null,
            string? typeName = null,
            int page = 0,
            int pageSize = 100)
        {
            // The query starts with "?" and is appended directly to api/v1/type below; typeIds is
            // sent under the name "ids".
            var parametersBuilder = new System.Text.StringBuilder("?")
                .AddQueryParameter("ids", typeIds)
                .AddQueryParameter("identifiers", identifiers)
                .AddQueryParameter("typeName", typeName);

            // As an async iterator, this body runs only when the caller enumerates it. The
            // WebApiService, client, start page and page size go to PageResultAsync, and each
            // Result it produces is passed on unchanged.
            await foreach (var result in PagableEndpointHelper.PageResultAsync<TypeDto>(_webApiService, _httpClient, $"api/v1/type{parametersBuilder}", page, pageSize, true))
            {
                yield return result;
            }
        }
    }
}
