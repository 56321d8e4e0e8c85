/*
 * Immutable positional record describing one delivery: its date, method, recipient contact
 * channels, and the product lines and fees it carries.
 */
using System;
using System.Collections.Generic;

namespace SytaZo.Shared.Api.GiftCard
{
    /// <summary>
    /// Record equality compares the two lists by reference, not by their contents.
    /// </summary>
    public record GoDelivery(
        string Id,
        DateTime DeliveryDate,
        string DeliveryMethod,
        string RecipientName,
        GoAddress? RecipientAddress,
        string RecipientEmail,
        string RecipientPhone,
        string RecipientWebhookUrl,
        List<GoProductLine> ProductLines,
        List<GoFee> Fees,
        string? DeliveryReference
        );
}
