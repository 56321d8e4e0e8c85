/*
 * Holds, as an immutable positional record, the data for adding one gift card product: delivery,
 * recipient contact, identifiers, quantity and value.
 */
using System;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.GiftCard
{
    public record GoAddProduct(
      DateTime? DeliveryDate,
      GoGiftDeliveryMethod DeliveryMethod,
      string ProductReference,
      string RecipientName,
      GoAddress RecipientAddres,
      string RecipientEmail,
      string RecipientPhone,
      string StockKeepingUnit,
      string ProductId,
      int Quantity,
      string ValueCurrency,
      int GiftCardValue,
      string Reference
  );
}
