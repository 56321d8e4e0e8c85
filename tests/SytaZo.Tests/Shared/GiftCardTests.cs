/*
 * Tests the gift card API: listing and reading products for a config key, creating a basket,
 * pricing an order built from a template, and reading a delivery webhook payload. Products belong
 * to one config key, so a lookup under a different key gives NotFound.
 */
using System.Net;
using System.Text.Json;
using SytaZo.Shared.Api.GiftCard;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class GiftCardTests : ServerContext
{
    [Fact]
    public async Task Products_AreListedForTheConfig_AndReadById()
    {
        await SignInAsync();

        // The products come back in the order the service returns them, not sorted by id.
        var products = await Api.GiftCard.ListProductsAsync("gogift-se").GetPageAsync();

        Assert.Equal(["p-bio", "p-mat", "p-bok"], products.Items.Select(p => p.Id));
        // Title is keyed by language code; the Swedish title is read here.
        Assert.Equal("Biopresentkort", (await Api.GiftCard.GetProductAsync("p-bio", "gogift-se")).Item!.Title["sv"]);
        Assert.Equal(HttpStatusCode.NotFound, (await Api.GiftCard.GetProductAsync("p-bio", "gogift-no")).StatusCode);
    }

    [Fact]
    public async Task Basket_IsCreated_AndATemplateOrderPricesItsReceivers()
    {
        await SignInAsync();

        Assert.Equal("SEK", (await Api.GiftCard.CreateBasketAsync("gogift-se")).Item!.PaymentCurrency);
        // One receiver of the "mat-300" template prices the basket at 300 with tax, and the
        // finalize step names Payment as the next step.
        var order = (await Api.GiftCard.MakeOrderFromTemplateAsync(new("tack-volontar",
            [new GoTemplateReceiver(2, "mat-300", default, null, "Bertil Berg", "bertil.berg@hjalpforeningen.example", "070-111 22 02")]))).Item!;

        Assert.Equal((300m, "Payment"), (order.Basket.TotalPaymentAmountWithTax, order.BasketFinilizeResult.NextStep));
    }

    [Fact]
    public void DeliveryWebhook_CarriesEachDelivery()
    {
        // Only deserializes JSON, so no sign-in or server call is needed. AmountInDecimal becomes
        // a decimal, and Content holds one entry per delivery.
        var payload = JsonSerializer.Deserialize<WebhookPayload>("""
            {"WebhookId":"wh-1","TimeStamp":"2026-12-01T10:00:00Z","Message":"delivered","Content":[{"ProductId":"p-bio","OrderId":"o-7","DeliveryId":"d-3",
            "AmountInDecimal":300,"CurrencyCode":"SEK","CreatedAt":"2026-12-01T09:59:00Z","ExpiresAt":"2027-12-01T00:00:00Z","GiftcardUri":"https://kort.example/d-3","Pin":"1234"}]}
            """)!;

        Assert.Equal(("o-7", 300m, "1234"), (payload.Content[0].OrderId, payload.Content[0].AmountInDecimal, payload.Content[0].Pin));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        // A whitespace config key, an empty config key, and a template with an empty identifier
        // and no receivers each give BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GiftCard.GetProductAsync("p-bio", " ")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GiftCard.CreateBasketAsync("")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GiftCard.MakeOrderFromTemplateAsync(new("", []))).StatusCode);
    }
}
