/*
 * Describes a basket as an immutable record of totals, deliveries, payments, buyer, channel,
 * timestamps and phase.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.GiftCard
{
    /// <summary>
    /// With System.Text.Json, JSON properties that match no parameter go into ExtensionData when
    /// reading, and are written back out when serializing.
    /// </summary>
    public record Gobasket(
      string Id,
      decimal TotalTaxAmount,
      decimal TotalPaymentAmountWithDiscountNoTax,
      decimal TotalPurchaseAmountWithTax,
      decimal TotalPaymentAmountWithTax,
      IList<GoDelivery> Deliveries,
      IList<GoPayment> Payments,
      string PaymentCurrency,
      GoBuyer Buyer,
      string UserIdMakingTheBasket,
      string SalesChannelId,
      DateTime? LastUpdatedAt,
      DateTime? CreatedAt,
      string PublicOrderId,
      string PurchasePhase,
      string Reference
  )
    { [JsonExtensionData] public IDictionary<string, object> ExtensionData { get; set; } = null!; };
}
