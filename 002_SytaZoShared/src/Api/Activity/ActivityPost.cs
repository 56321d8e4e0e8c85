/*
 * Carries an activity's data as an immutable record: name, description, type, optional related
 * ids, capacity, standby choice and several date windows.
 */
using SytaZo.Shared.Api.General;

namespace SytaZo.Shared.Api.Activity;

/// <summary>
/// Every parameter must be passed in order except IsActive, which defaults to false when left out.
/// </summary>
public record ActivityPost
	(string Name,
	string Description,
	MultipleChoiceIdentifierSlim Type,
	int? GroupId,
	int? EventId,
	DateTime? StartDate,
	DateTime? EndDate,
	DateTime? PublicFrom,
	DateTime? PublicTo,
	DateTime? RegistrationStart,
	DateTime? RegistrationEnd,
	DateTime? LastPayDate,
	int? MaxParticipants,
	bool? AllowStandby,
	int? AddressId,
	int? ParentActivityId,
	int? DocumentId,
	bool IsActive = false);
