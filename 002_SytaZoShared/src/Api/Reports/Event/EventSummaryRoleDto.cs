/*
 * Holds registration totals for one role, nested in a role type's Role list, with that role's
 * price ranges beneath it; Max and SpotsLeft are nullable, unlike the counts.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Reports.Event;

public record EventSummaryRoleDto(
    [property: JsonPropertyName("roleId")] int RoleId,
    [property: JsonPropertyName("max")] int? Max,
    [property: JsonPropertyName("spotsLeft")] int? SpotsLeft,
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("confirmedCount")] int ConfirmedCount,
    [property: JsonPropertyName("nonConfirmedCount")] int NonConfirmedCount,
    [property: JsonPropertyName("priceRange")] IEnumerable<EventSummaryPriceRangeDto> PriceRange);
