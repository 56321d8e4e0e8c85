/*
 * Search filter whose ContactIds is null when the caller omits it.
 */
namespace SytaZo.Shared.Api.Event;

public record EventParticipantClaimSearch(IEnumerable<int>? ContactIds = null);
