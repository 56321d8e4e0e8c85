/*
 * Defines an immutable record holding one activity's identifiers, name, description, participant
 * limit, active flag, group Guid and date bounds for the activity itself, registration, payment
 * and public visibility.
 */
namespace SytaZo.Shared.Api.Activity;

/// <summary>
/// As a positional record, equality compares every member's value; only Id and TypeId are
/// non-nullable, and all other members may be null.
/// </summary>
public record ActivityDto(
                          int Id,
                          int? EventId,
                          int? GroupId,
                          int TypeId,
                          int? AddressId,
                          int? AuthorContactId,
                          string? Name,
                          string? Description,
                          int? ParticipantMax,
                          bool? IsActive,
                          Guid? GroupGuid,
                          DateTime? StartDate,
                          DateTime? EndDate,
                          DateTime? RegistrationStartDate,
                          DateTime? RegistrationEndDate,
                          DateTime? LastPayDate,
                          DateTime? PublicFromDate,
                          DateTime? PublicToDate
                         );
