/*
 * Immutable gift card settings: config id, sales channel, redeemable country, delivery method,
 * sandbox flag.
 */
using System.Net.Http.Json;

namespace SytaZo.Shared.Api.GiftCard;
public record GiftCardConfig(string ConfigId, string SalesChannel, string RedeemableInCountry, GoGiftDeliveryMethod WithDeliveryMethod, bool Sandbox);
