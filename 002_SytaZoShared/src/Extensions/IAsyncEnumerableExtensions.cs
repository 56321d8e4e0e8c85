/*
 * Reads only the first page from an asynchronous sequence of paginated API results and packs its
 * items, total count and status code into a SinglePageResult.
 */
namespace SytaZo.Shared.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Bonigi.Common;
    using SytaZo.Shared.Api.Pagination;

    public static class IAsyncEnumerableExtensions
    {
        /// <summary>
        /// Asynchronously retrieves a single page of results from the specified enumerable asynchronous sequence.
        /// </summary>
        public static async Task<SinglePageResult<T>> GetPageAsync<T>(this IAsyncEnumerable<Result<PaginatedResponse<T>>> enumerable, CancellationToken cancellationToken = default)
        {
            // A token that is already cancelled returns an empty page with BadRequest without
            // starting the sequence.
            if (cancellationToken.IsCancellationRequested)
            {
                return new SinglePageResult<T>(new List<T>(), 0, HttpStatusCode.BadRequest);
            }

            await foreach (var result in enumerable.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                if (!result.Success)
                {
                    return new SinglePageResult<T>(new List<T>(), 0, result.StatusCode);
                }

                // Returning inside the loop stops after the first element, so later pages are
                // never fetched; a failed first result instead gives an empty page with its
                // status.
                return new SinglePageResult<T>(result.Item.Results, result.Item.TotalCount, result.StatusCode);
            }

            // An empty sequence gives an empty page with OK.
            return new SinglePageResult<T>(new List<T>(), 0, HttpStatusCode.OK);
        }
    }
}
