/*
 * Carries one contact's place in a group (role, price range, confirmation and status) and whether
 * loading it failed, with error details.
 */
namespace SytaZo.Shared.Api.Participant;
public record ParticipantDto(int ContactId, int GroupId, int? RoleId, int? PriceRangeId, bool? IsConfirmed, bool? IsStatusSetByUser, Guid ContactGuid,
    string? RoleName, string? RoleTypeName, string? FirstName, string? MiddleName, string? LastName, string? IdentityNumber, DateTime? StatusTimeStamp,
    string? StatusIdentifier, string? StatusName, bool HasError, string? ErrorDetails);
