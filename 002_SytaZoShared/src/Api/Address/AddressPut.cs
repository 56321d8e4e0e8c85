/*
 * Sends one address update keyed by AddressId; every other field defaults to null when a caller
 * leaves it out.
 */
namespace SytaZo.Shared.Api.Address;

public record AddressPut(
    int AddressId,
    string? Name = null,
    string? CoAddress = null,
    string? Address2 = null,
    string? Address3 = null,
    string? PostalCode = null,
    string? City = null,
    string? Description = null,
    bool? IsUpdateAllowed = null,
    decimal? Longitude = null,
    decimal? Latitude = null
);
