/*
 * Pairs an id and name with its daily registration counts; the list is serialized under the exact
 * key DailyStatistics.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Reports.Event;

public record EventDateStatisticDto(
    [property: JsonPropertyName("id")] int Id, 
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("DailyStatistics")] IEnumerable<EventDailyStatisticDto> DailyStatistics);
