/*
 * Checks the start flow: / and /ngoprov2 both redirect to /nav carrying the older start page in
 * the _u query. A second test renders MainLayout with Nav as its body and fires the iframe's
 * onload to show that the loading overlay is removed only after the frame reports it has loaded.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Client.Layout;
using SytaZo.Client.Pages;

namespace SytaZo.Tests.Client;

/// <summary>
/// The start: / and /ngoprov2 open the older start page inside /nav, whose iframe shows it while the overlay covers the loading.
/// </summary>
public class StartTests : ServerContext
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    [Fact]
    public void HomeAndNgoProV2_NavigateToTheStartPageInNav()
    {
        Render<Home>();
        // The target page is passed unencoded in the _u query parameter.
        Assert.Equal("http://localhost/nav?_u=/default.aspx", Navigation.Uri);

        Navigation.NavigateTo("/ngoprov2");
        Render<BriveDorV2Root>();
        Assert.Equal("http://localhost/nav?_u=/default.aspx", Navigation.Uri);
    }

    [Fact]
    public async Task Nav_ShowsThePageInTheIframe_AndTheOverlayUntilItHasLoaded()
    {
        await SignInAsync();
        Navigation.NavigateTo("/nav?_u=/default.aspx");
        // Nav is rendered as MainLayout's Body so the layout's overlay sits in the same render
        // tree the test inspects.
        var layout = Render<MainLayout>(p => p.Add(x => x.Body, b => { b.OpenComponent<Nav>(0); b.CloseComponent(); }));

        var frame = layout.WaitForElement("iframe#frame");
        Assert.Equal("/default.aspx", frame.GetAttribute("src"));
        layout.WaitForAssertion(() => Assert.NotEmpty(layout.FindAll(".mud-overlay")));

        // A blank ProgressEventArgs stands in for the browser's load event; the overlay has to
        // disappear only after this.
        await frame.TriggerEventAsync("onload", new ProgressEventArgs());
        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll(".mud-overlay")));
    }
}
