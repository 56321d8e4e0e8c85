/*
 * Renders the remaining client pages and components in bUnit over ServerContext and checks what
 * they produce: page titles through a HeadOutlet, redirects away from the dev pages, MudBlazor
 * dialogs, and a component built from JSON. Dialog tests first render the Mud providers, because
 * dialogs appear inside that provider tree and not inside the page that opens them. Navigation is
 * resolved from the context's services on each access.
 */
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SytaZo.Client.Components.Dialogs;
using SytaZo.Client.Components.Dynamic;
using SytaZo.Client.CS;
using SytaZo.Client.Pages;
using SytaZo.Client.Pages._0_DEV_TEST.InternalTraining;
using SytaZo.Client.Pages._0_DEV_TEST.TestSidor;

namespace SytaZo.Tests.Client;

/// <summary>
/// The rest of the client: /weather, /FileExports, the dev pages, the dialogs and DynamicRenbevexComponent.
/// </summary>
public class OtherPagesTests : ServerContext
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    [Fact]
    public void WeatherAndFileExports_SetTheirTitles()
    {
        // The HeadOutlet is rendered first so the titles set by later pages have somewhere to go;
        // the title assertions read its markup, not the pages'.
        var head = Render<HeadOutlet>();

        Render<Weather>();
        head.WaitForAssertion(() => Assert.Contains("<title>Weather</title>", head.Markup));
        Render<FileExports>();
        head.WaitForAssertion(() => Assert.Contains("<title>Exporterade filer</title>", head.Markup));
    }

    [Fact]
    public void DevPages_SendTheUserHome()
    {
        // The dev pages use MudBlazor, which needs its providers in the render tree.
        RenderMudProviders();

        // Navigating to the page's own route first means the root Uri seen after Render can only
        // come from the page redirecting.
        Navigation.NavigateTo("/DEVTEST/InternalTraining");
        Render<Components>();
        Assert.Equal("http://localhost/", Navigation.Uri);

        Navigation.NavigateTo("/TEST/DEV/ObvenorTest");
        Render<ObvenorTest>();
        Assert.Equal("http://localhost/", Navigation.Uri);
    }

    [Theory]
    [InlineData("Ok", "True")]
    [InlineData("Cancel", "False")]
    public void ExampleDialog_OpenedFromTheTestPage_ReportsTheChoice(string button, string value)
    {
        // Dialog markup appears under the providers, so dialog elements are searched there while
        // the result is read from the page.
        var providers = RenderMudProviders();
        var page = Render<ObvenorTest>();

        page.Find("button").Click();
        // The dialog's input must show the parameter value the test page passes in when it opens
        // the dialog.
        providers.WaitForAssertion(() => Assert.Equal("Ett värde i parameter 1", providers.Find(".mud-dialog input").GetAttribute("value")));
        // Single throws unless exactly one dialog button has this exact text.
        providers.FindAll(".mud-dialog button").Single(b => b.TextContent == button).Click();

        // The page writes the dialog's boolean into its input, so Ok shows "True" and Cancel shows
        // "False".
        page.WaitForAssertion(() => Assert.Equal(value, page.Find("input").GetAttribute("value")));
        providers.WaitForAssertion(() => Assert.Empty(providers.FindAll(".mud-dialog")));
        // This task completes when a component throws an unhandled exception, so it must still be
        // pending after the dialog closes.
        Assert.False(Renderer.UnhandledException.IsCompleted);
    }

    [Fact]
    public async Task SimpleDialog_ShowsItsTexts_AndCancels()
    {
        var providers = RenderMudProviders();
        var dialogs = Services.GetRequiredService<IDialogService>();

        // ShowAsync runs on the renderer's dispatcher; the dialog's own title comes from the Title
        // parameter, not from the empty first argument.
        var dialog = await providers.InvokeAsync(() => dialogs.ShowAsync<SimpleDialog>("", new DialogParameters<SimpleDialog>
        {
            { x => x.Title, "Ta bort?" }, { x => x.Content, "Eventet tas bort." }, { x => x.OkText, "Ja" }, { x => x.CancelText, "Nej" }
        }));
        Assert.Contains("Eventet tas bort.", providers.Find(".mud-dialog").TextContent);
        providers.FindAll(".mud-dialog button").Single(b => b.TextContent == "Nej").Click();

        // Clicking the cancel text must complete the dialog's Result with Canceled set.
        Assert.True((await dialog.Result)!.Canceled);
    }

    [Fact]
    public void DynamicRenbevexComponent_RendersTheNamedComponentWithItsJsonParameters()
    {
        // Each model names a component by its "type" identifier and passes the "parameters" object
        // to it as component parameters.
        var models = JsonSerializer.Deserialize<List<DynamicComponentModel>>("""[{"order":1,"type":"scannableqrcode","parameters":{"QrCodeText":"https://hjalpforeningen.example"}}]""")!;

        var cut = Render<DynamicRenbevexComponent>(p => p.Add(x => x.DynamicComponents, models));

        // The QR code text must come out as a PNG data URI on an img element.
        cut.WaitForAssertion(() => Assert.StartsWith("data:image/png;base64,", cut.Find("img").GetAttribute("src")));
    }
}
