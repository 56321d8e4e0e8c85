/*
 * Positional record of contact, group and role ids, nesting GroupDto and RoleDto through using
 * aliases.
 */
namespace SytaZo.Shared.Api.Contact;

using Role = SytaZo.Shared.Api.Role.RoleDto;
using Group = SytaZo.Shared.Api.Group.GroupDto;

public record class ContactInGroup2RoleDto(
	int ContactInGroup2RoleId,
	int Group2RoleId,
	int GroupId,
	int RoleId,
	int ContactId,
	int RecordStatus,
	Group Group,
	Role Role);
