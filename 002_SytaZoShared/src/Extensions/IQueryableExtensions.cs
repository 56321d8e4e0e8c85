/*
 * Adds an ordering only when a condition holds, using OrderBy for the first applied key and ThenBy
 * for later ones, while the ref flag tracks whether a first ordering was applied.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace SytaZo.Shared.Extensions;

public static class IQueryableExtensions
{
    public static IQueryable<T> OrderByConditional<T, TKey>(
        this IQueryable<T> source,
        bool condition,
        bool ascending,
        ref bool isFirstOrder,
        Expression<Func<T, TKey>> keySelector)
    {
        if (!condition)
            return source;

        // If the flag is already false but the source is not ordered, the code falls through and
        // starts a new primary ordering.
        if (!isFirstOrder && source is IOrderedQueryable<T> orderedSource)
            return ascending ? orderedSource.ThenBy(keySelector) : orderedSource.ThenByDescending(keySelector);

        isFirstOrder = false;
        return ascending ? source.OrderBy(keySelector) : source.OrderByDescending(keySelector);
    }
}
