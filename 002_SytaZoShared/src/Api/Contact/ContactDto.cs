/*
 * Immutable record of a contact's name, identity and location fields, plus its group roles,
 * addresses, emails and phones.
 */
using SytaZo.Shared.Api.Group;

namespace SytaZo.Shared.Api.Contact;

/// <summary>
/// Record equality compares list or array collections by reference.
/// </summary>
public record ContactDto(
    int Id,
    Guid Guid,
    string FirstName,
    string MiddleName,
    string LastName,
    string Municipality,
    string IdentityNumber,
    string County,
    DateTime? BirthDate,
    IEnumerable<ContactInGroup2RoleDto> Groups2Roles,
    IEnumerable<Contact2AddressDto> Addresses,
    IEnumerable<Contact2EmailDto> Emails,
    IEnumerable<Contact2PhoneDto> Phones);
