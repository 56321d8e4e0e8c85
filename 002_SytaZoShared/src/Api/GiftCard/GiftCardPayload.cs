/*
 * Immutable records for gift card data: a webhook payload with delivery bodies, an order template
 * with its product lines, a predefined order carrying a template id with receivers, and a template
 * order result.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record WebhookPayload(
    string WebhookId,
    DateTime TimeStamp,
    List<GiftCardDeliveryWebhookBody> Content,
    string Message
);

public record GiftCardOrderTemplate(
    string TemplateId,
    string ConfigId,
    GoGiftDeliveryMethod DelivieryMethod,
    GoBuyer Buyer,
    IList<GiftCardProductTemplate> Products,
    string PaymentCurrency,
    string Reference
);

public record GiftCardPredifinedOrder(
    string TemplateId,
    IList<GoTemplateReceiver> Receivers
);

/// <summary>
/// GiftCardValue is an int, so values carry no fractional part.
/// </summary>
public record GiftCardProductTemplate(
    string ProductId,
    string ProductReference,
    string StockKeepingUnit,
    string Currency,
    int GiftCardValue
);

public record GiftCardTemplateOrderResult(
    string TemplateId,
    string ConfigId,
    Gobasket Basket,
    GoBasketFinalizeResult BasketFinilizeResult
);
