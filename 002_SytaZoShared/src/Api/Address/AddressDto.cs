namespace SytaZo.Shared.Api.Address;

/// <summary>
/// Represents address information, including details for addresses retrieved from Postnord.
/// </summary>
/// <param name="Id">The unique identifier of the address.</param>
/// <param name="Name">The name associated with the address, typically a person or organization.</param>
/// <param name="Address1">The first line of the address, such as the street number and name.</param>
/// <param name="Address2">The second line of the address, possibly including detailed buildingnames.</param>
/// <param name="Address3">The third line of the address, usually supplementary detailslike "CO" or additional building name for PostNord addresses.</param>
/// <param name="CountryId">The identifier for the country where the address is located.</param>
/// <param name="PostalCode">The postal code of the address.</param>
/// <param name="City">The city of the address.</param>
/// <param name="Description">A description or note about the address, possibly including additional delivery instructions.</param>
/// <param name="IsUpdateAllowed">Indicates whether updates to the address are allowed.</param>
/// <param name="InsertDate">The date and time when the address was first inserted into the system.</param>
/// <param name="UpdateDate">The date and time when the address was last updated.</param>
/// <param name="Longitude">The longitude coordinate of the address.</param>
/// <param name="Latitude">The latitude coordinate of the address.</param>
/// <param name="RecordUserId">The user ID of the person recording or modifying the address.</param>
public record AddressDto(
    int Id,
    string Name,
    string Address1,
    string Address2,
    string? Address3,
    int CountryId,
    string PostalCode,
    string City,
    string? Description,
    bool IsUpdateAllowed,
    DateTime InsertDate,
    DateTime? UpdateDate,
    decimal? Longitude,
    decimal? Latitude,
    int RecordUserId);
