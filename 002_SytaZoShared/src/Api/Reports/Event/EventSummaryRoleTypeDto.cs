/*
 * Groups a role type's registration totals with its roles, the middle level between
 * EventSummaryDto.RoleTypes and each role's price ranges; its key is unconfirmedCount, not
 * nonConfirmedCount as elsewhere.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Reports.Event;

public record EventSummaryRoleTypeDto(
    [property: JsonPropertyName("typeId")] int TypeId,
    [property: JsonPropertyName("typeIdentifier")] string TypeIdentifier,
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("confirmedCount")] int ConfirmedCount,
    [property: JsonPropertyName("unconfirmedCount")] int UnconfirmedCount,
    [property: JsonPropertyName("role")] IEnumerable<EventSummaryRoleDto> Role);
