/*
 * Ties a contact to an address, with the link's type, flags and the nested address data.
 */
using SytaZo.Shared.Api.Address;

namespace SytaZo.Shared.Api.Contact;

public record Contact2AddressDto(
    int Id,
    int AddressId,
    int ContactId,
    int TypeId,
    bool IsPrimary,
    bool IsContactAllowed,
    AddressDto Address);
