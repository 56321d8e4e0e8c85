/*
 * Holds a postal address as an immutable positional record.
 */
namespace SytaZo.Shared.Api.GiftCard;

/// <summary>
/// Two instances compare equal when all six strings match.
/// </summary>
public record GoAddress(
 string CountryCode,
 string City,
 string PostCode,
 string Line1,
 string Line2,
 string Attention);
