/*
 * Slim gift product record holding its id, delivery methods, redeemable countries, and
 * string-keyed title and short description maps.
 */
using System.Collections.Generic;

namespace SytaZo.Shared.Api.GiftCard
{
    public record GoProductSlim(
    string Id,
  IReadOnlyList<GoGiftDeliveryMethod> DeliveryMethods,
  IReadOnlyList<string> RedeemableInCountries,
  IReadOnlyDictionary<string, string> Title,
  IReadOnlyDictionary<string, string> ShortDescription);
}
