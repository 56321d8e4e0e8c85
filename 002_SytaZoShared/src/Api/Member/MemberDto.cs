/*
 * Immutable record that carries one member's contact, group, period and membership details, along
 * with the membership's dates, cost and status flags.
 */
using SytaZo.Shared.Api.General;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace SytaZo.Shared.Api.Member;

/// <summary>
/// Each nullable member can be null when no value is given.
/// </summary>
public record MemberDto(
   int ContactId,
   int Groupid,
   string GroupName,
   int MemberId,
   string MemberNumber,
   string FirstName,
   string Lastname,
   SlimType ContactType,
   SlimType MemberType,
   int PeriodId,
   string PeriodName,
   int MemberShipId,
   string MembershipName,
   DateTime? StartDate,
   DateTime? EndDate,
   DateTime? ActivationDate,
   decimal? MembershipCost,
   bool? IsGrace,
   bool? IsActive,
   bool? IsFamilyMembership,
   int? PrimaryContactId);
