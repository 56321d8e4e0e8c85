/*
 * Immutable record for one fee line, holding discount, tax and amount figures plus string-keyed
 * title and label maps.
 */
using System.Collections.Generic;

namespace SytaZo.Shared.Api.GiftCard
{
    /// <summary>
    /// The record performs no arithmetic, so consistency between the multiplier, tax and amount
    /// fields rests on whoever constructs it.
    /// </summary>
    public record GoFee(
        decimal DiscountPercentage,
        IReadOnlyDictionary<string, string> DiscountTitles, 

        decimal TotalPaymentDiscountAmount,
        decimal TotalPaymentTaxAmount,
        decimal TotalPaymentAmountWithDiscountNoTax,


        decimal PaymentDiscountAmount,
        string TaxType, 
        decimal PaymentTaxAmount,
        decimal Quantity,
        IReadOnlyDictionary<string, string> Labels,
        string RelatedToProductLine,
        string? TargetId,
        string? TargetType,
        string LineId,
        decimal PaymentAmountWithDiscountNoTax,
        decimal TaxRateMultiplier
        );
}
