/*
 * Immutable record linking a contact to a phone, holding the ids, type, permission flags and the
 * phone itself.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using SytaZo.Shared.Api.Email;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Phone;
using SytaZo.Shared.Api.Role;

namespace SytaZo.Shared.Api.Contact;

/// <summary>
/// StatusId and StatusDate are nullable, so a link can exist without any status.
/// </summary>
public record Contact2PhoneDto(
    int Id,
    int PhoneId,
    int ContactId,
    int TypeId,
    int? StatusId,
    bool IsPrimary,
    bool IsContactAllowed,
    bool IsSmsAllowed,
    DateTime? StatusDate,
    PhoneDto Phone);
