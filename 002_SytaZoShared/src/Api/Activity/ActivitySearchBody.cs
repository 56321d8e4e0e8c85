/*
 * Holds activity search criteria as an immutable record: optional filters plus ordering flags.
 */
namespace SytaZo.Shared.Api.Activity;

/// <summary>
/// Only the ordering flags have defaults: OrderByStartDate and OrderByDecending are true, all other
/// order flags false.
/// </summary>
public record ActivitySearchBody
	(IEnumerable<int>? Ids,
	int? EventId,
	int? GroupId,
	int? ContactId,
	bool? IsActive,
	string GroupNameContains,
	DateTime? FromStartDate,
	DateTime? ToEndDate,
	bool OrderByActivityName = false,
	bool OrderByGroupName = false,
	bool OrderByPublishFrom = false,
	bool OrderByPublishTo = false,
	bool OrderByStartDate = true,
	bool OrderByEndDate = false,
	bool OrderByDecending = true);
