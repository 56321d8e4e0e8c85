using System.Net;
using SytaZo.Shared.Api.GiftCard;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class GiftCardTests : ServerContext
{
    [Fact]
    public async Task Products_AreListedForTheConfig_AndReadById()
    {
        await SignInAsync();

        var products = await Api.GiftCard.ListProductsAsync("gogift-se").GetPageAsync();

        Assert.Equal(["p-bio", "p-mat", "p-bok"], products.Items.Select(p => p.Id));
        Assert.Equal("Biopresentkort", (await Api.GiftCard.GetProductAsync("p-bio", "gogift-se")).Item!.Title["sv"]);
    }

    [Fact]
    public async Task Basket_IsCreated_AndATemplateOrderPricesItsReceivers()
    {
        await SignInAsync();

        Assert.Equal("SEK", (await Api.GiftCard.CreateBasketAsync("gogift-se")).Item!.PaymentCurrency);
        var order = (await Api.GiftCard.MakeOrderFromTemplateAsync(new("tack-volontar",
            [new GoTemplateReceiver(2, "mat-300", default, null, "Bertil Berg", "bertil.berg@hjalpforeningen.example", "070-111 22 02")]))).Item!;

        Assert.Equal((300m, "Payment"), (order.Basket.TotalPaymentAmountWithTax, order.BasketFinilizeResult.NextStep));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GiftCard.GetProductAsync("p-bio", " ")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GiftCard.CreateBasketAsync("")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GiftCard.MakeOrderFromTemplateAsync(new("", []))).StatusCode);
    }
}
