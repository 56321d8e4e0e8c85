using System.Runtime.CompilerServices;
using Bonigi.Common;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Pagination;

namespace SytaZo.Shared.Services.WebApi;

/// <summary>
/// "Iterator pattern" for pagable endpoint.Converts a paginated API endpoint into an IAsyncEnumerable.
/// Implements an iterator to handle pagination and token expiration automatically.
/// </summary>
internal static class PagableEndpointHelper
{

    /// <summary>
    /// Returns all paginated content from a certain url
    /// </summary>
    public static async IAsyncEnumerable<Result<PaginatedResponse<T>>> PageResultAsync<T>(
        this WebApiService webApiService, HttpClient httpClient, string url, int page, int pageSize, 
        bool tryRefresh = true, CancellationToken cancellationToken = default)
    {
        // The next-page URL - null on the first pass
        Uri? nextPage = null;

        // Each pass refreshes tokens, then requests one page. Only the first request uses page and
        // pageSize; after that, the server's NextPage URI is followed unchanged. Cancellation ends
        // the enumeration quietly instead of throwing.
        while (true)
        {
            // Stop if cancel requested
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // Refresh token(s) if we are supposed to
            if (tryRefresh)
                await webApiService.RefreshIfNessesaryAsync(cancellationToken);


            // Stop if cancel requested
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // We need to determine what the query separator should be
            var querySeparator = url.Contains('?') ? '&' : '?';

            // Send the request to what the next-page URL is - (on first pass is just the url passed)
            var response = nextPage == null
                // First time - append pagination to actual requested url
                ? await httpClient.GetAsync($"{url}{querySeparator}page={page}&pageSize={pageSize}", cancellationToken)
                : await httpClient.GetAsync(nextPage, cancellationToken);

            // Read the result - this will be the response for this specific page
            var result = await ResultHandler.HandleResultAsync<PaginatedResponse<T>>(response, cancellationToken: cancellationToken);

            // If we failed to pull the result - yield and stop the loop
            if (result.Success == false)
            {
                // A failed page is still yielded so the caller can inspect the error, then
                // enumeration stops and no later page is attempted.
                yield return result;
                yield break;
            }

            // Give back the paged data
            yield return result;

            // If no next page - then we are done.
            if (result.Item!.NextPage == null)
            {
                // A successful result is assumed to carry Item. A null NextPage marks the last
                // page and ends enumeration.
                yield break;
            }
               
            // Assign the next URI
            nextPage = result.Item!.NextPage;
        }
    }

    /// <summary>
    /// Returns all paginated content from a certain POST url
    /// </summary>
    public static async IAsyncEnumerable<Result<PaginatedResponse<T>>> PageResultByPostAsync<T>(
        this WebApiService webApiService, HttpClient httpClient, string url, int page, int pageSize, HttpContent content, 
        bool tryRefresh = true, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The next-page URL - null on the first pass
        Uri? nextPage = null;

        // Same flow as the GET version, except the same content object is posted with every page
        // request. Only the URL changes between pages.
        while (true)
        {
            // Stop if cancel requested
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // Refresh token(s) if we are supposed to
            if (tryRefresh)
                await webApiService.RefreshIfNessesaryAsync();


            // Stop if cancel requested
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // We need to determine what the query separator should be
            var querySeparator = url.Contains('?') ? '&' : '?';

            // Send the request to what the next-page URL is - (on first pass is just the url passed)
            var response = nextPage == null
                // First time - append pagination to actual requested url
                ? await httpClient.PostAsync($"{url}{querySeparator}page={page}&pageSize={pageSize}", content ,cancellationToken)
                : await httpClient.PostAsync(nextPage!, content, cancellationToken);


            // Read the result - this will be the response for this specific page
            var result = await ResultHandler.HandleResultAsync<PaginatedResponse<T>>(response, cancellationToken: cancellationToken);


            // If we failed to pull the result - yield and stop the loop
            if (result.Success == false)
            {
                // Yield the failure before stopping so the caller sees why paging ended.
                yield return result;
                yield break;
            }
         

            // Give back the paged data
            yield return result;

            // If no next page - then we are done.
            if (result.Item!.NextPage == null)
            {
                // A null NextPage marks the last page.
                yield break;
            }

            // Assign the next URI
            nextPage = result.Item!.NextPage;
        }
    }

}
