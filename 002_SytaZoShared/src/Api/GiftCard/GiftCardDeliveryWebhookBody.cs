/*
 * Carries a delivered gift card's identifiers, amount, currency, timestamps, and an optional URI
 * and PIN.
 */
using System;

namespace SytaZo.Shared.Api.GiftCard;

public record GiftCardDeliveryWebhookBody(string ProductId, string OrderId, string DeliveryId, decimal AmountInDecimal, string CurrencyCode, DateTime CreatedAt, DateTime ExpiresAt, string? GiftcardUri, string? Pin)
{
}
