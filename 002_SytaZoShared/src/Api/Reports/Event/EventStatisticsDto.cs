/*
 * Holds an event's per-date statistics and whether they are grouped by role.
 */
namespace SytaZo.Shared.Api.Reports.Event;

public record EventStatisticsDto(int EventId, bool IsGroupedByRole, IEnumerable<EventDateStatisticDto> Statistics);
