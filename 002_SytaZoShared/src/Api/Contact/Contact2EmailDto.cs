/*
 * Immutable record linking one contact to one email, holding both ids, two flags and the email
 * itself.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using SytaZo.Shared.Api.Email;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Role;

namespace SytaZo.Shared.Api.Contact;

public record Contact2EmailDto(
    int Id,
    int EmailId,
    int ContactId,
    bool IsPrimary,
    bool IsContactAllowed,
    EmailDto Email);
