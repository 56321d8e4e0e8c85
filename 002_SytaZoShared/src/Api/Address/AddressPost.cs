namespace SytaZo.Shared.Api.Address;

/// <summary>
/// Used to create new addresses.
/// </summary>
public record AddressPost(
    string Address2,
    string City,
    string PostalCode,
    string CountryCode,
    string? Name = null,
    string? CoAddress = null,
    string? Address3 = null,
    string? Description = null,
    decimal? Longitude = null,
    decimal? Latitude = null);
