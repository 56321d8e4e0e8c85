using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Reports.Event;

/// <summary>
/// Represents the summary of an event.
/// </summary>
/// <param name="EventId">The unique identifier of the event.</param>
/// <param name="Max">The maximum capacity of the event.</param>
/// <param name="SpotsLeft">The number of available spots left in the event.</param>
/// <param name="Count">The total number of registrations for the event.</param>
/// <param name="ConfirmedCount">The number of confirmed registrations for the event.</param>
/// <param name="NonConfirmedCount">The number of unconfirmed registrations for the event.</param>
/// <param name="RoleTypes">The collection of role types with their respective role and price range registration and confirmed summary.</param>
public record EventSummaryDto(
    [property: JsonPropertyName("eventId")] int EventId,
    [property: JsonPropertyName("max")] int? Max,
    [property: JsonPropertyName("spotsLeft")] int? SpotsLeft,
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("confirmedCount")] int ConfirmedCount,
    [property: JsonPropertyName("nonConfirmedCount")] int NonConfirmedCount,
    [property: JsonPropertyName("roleTypes")] IEnumerable<EventSummaryRoleTypeDto> RoleTypes
);
