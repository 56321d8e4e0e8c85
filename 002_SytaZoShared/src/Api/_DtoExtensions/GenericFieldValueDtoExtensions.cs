/*
 * Reduces a GenericFieldValueDto to one display string: the first non-null of string, money,
 * boolean ("Ja" or "Nej"), datetime, precision and numeric values, or null when all are empty.
 */
using SytaZo.Shared.Api.GenericField;
using SytaZo.Shared.Api.Pagination;

namespace SytaZo.Shared.Api._DtoExtensions;

public static class GenericFieldValueDtoExtensions
{
    public static string? GetFirstNonNullValue(this GenericFieldValueDto gfv)
    {
        return gfv.StringValue ?? gfv.MoneyValue?.ToString() ??
                        (gfv.BooleanValue.HasValue ? (gfv.BooleanValue.Value ? "Ja" : "Nej") : null) ??
                        gfv.DatetimeValue?.ToString() ?? gfv.PrecisionValue?.ToString() ?? gfv.Numericvalue?.ToString();
    }
}
