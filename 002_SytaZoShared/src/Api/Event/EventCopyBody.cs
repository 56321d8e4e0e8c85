/*
 * Names the event to copy with its parent group, name and start date.
 */
namespace SytaZo.Shared.Api.Event;

public record EventCopyBody(int EventId, int ParentGroupId, string Name, DateTime StartDate);
