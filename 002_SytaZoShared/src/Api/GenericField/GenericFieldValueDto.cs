/*
 * Carries one stored value of a generic field together with its bookkeeping data.
 */
namespace SytaZo.Shared.Api.GenericField;

/// <summary>
/// Each value kind has its own nullable slot, beside the value and field ids, sort order, created
/// and updated dates, a default flag and the optional field definition.
/// </summary>
public record GenericFieldValueDto(int ValueId, int GenericFieldId, string? StringValue, decimal? MoneyValue,
    int? Numericvalue, double? PrecisionValue, DateTime? DatetimeValue, bool? BooleanValue, int? SortOrder,
    DateTime CreatedDate, DateTime? UpdateDate, bool IsDefault, GenericFieldDto? GenericField);
