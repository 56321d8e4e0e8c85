using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Client.Components.Security;
using SytaZo.Client.CS;
using SytaZo.Client.Layout;
using SytaZo.Client.Pages.ErrorPages;

namespace SytaZo.Tests.Client;

/// <summary>
/// The empty-layout pages: /404, EmptyLayout with its start-up checks and loading page, and AuthorizedView.
/// </summary>
public class LayoutTests : ServerContext
{
    [Fact]
    public void NotFound_ShowsTheMessage_AndALinkHome()
    {
        var page = Render<_404>();

        Assert.Contains("Sidan saknas", page.Markup);
        Assert.Equal("Till startsidan", page.Find("a[href='/']").TextContent.Trim());
    }

    [Fact]
    public async Task EmptyLayout_ChecksTheServers_ThenShowsThePage()
    {
        // CheckIfBriveDorRunning pings the page's own origin with a plain HttpClient, so the stand-in also listens there.
        await using var origin = new WebApplicationFactory<SytaZo.Server.Store>();
        origin.UseKestrel(80);
        origin.StartServer();
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());

        var layout = Render<EmptyLayout>(p => p.Add(x => x.Body, b => b.AddMarkupContent(0, "<p id='body'>Innehåll</p>")));

        layout.WaitForElement("#body", TimeSpan.FromSeconds(5));
        Assert.True(StaticValues.OnlyTrueIfBackendIsResponding);
        Assert.True(StaticValues.IsBriveDorFullyRunning);
    }

    [Theory]
    [InlineData(true, "Inloggad")]
    [InlineData(false, "Ej inloggad")]
    public async Task AuthorizedView_ShowsTheTemplateForTheSignInState(bool signedIn, string shown)
    {
        if (signedIn)
            await SignInAsync();
        var view = Render<AuthorizedView>(p => p
            .Add(x => x.IsAuthorizedTemplate, (RenderFragment)(b => b.AddMarkupContent(0, "<p>Inloggad</p>")))
            .Add(x => x.IsUnAuthorizedTemplate, (RenderFragment)(b => b.AddMarkupContent(0, "<p>Ej inloggad</p>"))));

        view.WaitForAssertion(() => Assert.Equal(shown, view.Find("p").TextContent));
    }
}
