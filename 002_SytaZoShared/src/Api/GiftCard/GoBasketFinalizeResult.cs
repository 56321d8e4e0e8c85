/*
 * Immutable record holding a next step, a payment window URL and two order identifiers.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record GoBasketFinalizeResult(string NextStep, string PaymentWindowUrl, string OrderId, string PublicOrderId);
