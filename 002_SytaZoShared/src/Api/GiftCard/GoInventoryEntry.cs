/*
 * Immutable per-SKU pricing: a currency plus read-only maps of nullable prices (fixed, minimum,
 * maximum and step), all without tax.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record GoInventoryEntry(
    string Sku,
    string PriceCurrency,
    IReadOnlyDictionary<string, decimal?> SalesPriceNoTax,
    IReadOnlyDictionary<string, decimal?> SalesPriceMinNoTax,
    IReadOnlyDictionary<string, decimal?> SalesPriceMaxNoTax,
    IReadOnlyDictionary<string, decimal?> SalesPriceStepNoTax
);
