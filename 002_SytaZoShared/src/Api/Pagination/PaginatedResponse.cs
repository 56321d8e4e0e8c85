/*
 * Generic page of results with page number, size, totals and a NextPage link.
 */
namespace SytaZo.Shared.Api.Pagination;

public record PaginatedResponse<T>(
    int Page,
    int PageSize,
    int TotalCount,
    int TotalPages,
    Uri NextPage,
    IList<T> Results);
