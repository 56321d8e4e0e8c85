/*
 * Immutable product: an id, delivery methods, redeemable countries, and keyed title and short
 * description maps.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record GoProduct(
    string Id,
    IReadOnlyList<GoDeliveryMethod> DeliveryMethods,
    IReadOnlyList<string> RedeemableInCountries,
    IReadOnlyDictionary<string, string> Title,
    IReadOnlyDictionary<string, string> ShortDescription
);
