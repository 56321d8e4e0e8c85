/*
 * Drives the empty-layout pieces through bUnit on top of ServerContext: the 404 page, the whole
 * App at an unknown address, AuthorizedView, and the public-domain redirect in StaticValues.
 * Results are read from rendered markup, from the NavigationManager's Uri and from the shared
 * Cookies store. Only the EmptyLayout test starts a real Kestrel host, and it swaps in
 * OriginNavigationManager so the page's own origin answers HTTP. The other tests use the context's
 * own NavigationManager. Each test signs in, where it needs to, before it renders or navigates.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Client;
using SytaZo.Client.Components.Security;
using SytaZo.Client.CS;
using SytaZo.Client.Layout;
using SytaZo.Client.Pages.ErrorPages;
using SytaZo.Shared.Services.UserSv;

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
        // Find throws when nothing matches a[href='/'], so this fails if the link points anywhere
        // other than the root.
        Assert.Equal("Till startsidan", page.Find("a[href='/']").TextContent.Trim());
    }

    [Fact]
    public async Task EmptyLayout_ChecksTheServers_ThenShowsThe404PageOfAnUnknownAddress_AndLogoutSignsOut()
    {
        // CheckIfBriveDorRunning pings the page's own origin with a plain HttpClient, so the stand-in also listens there.
        await using var origin = new WebApplicationFactory<SytaZo.Server.Store>();
        // Port 0 lets the OS pick a free port; the chosen port is read back two lines below.
        origin.UseKestrel(0);
        // The server must be started before its addresses are read, because
        // IServerAddressesFeature only lists bound addresses after start.
        origin.StartServer();
        var navigation = new OriginNavigationManager(
            $"http://localhost:{new Uri(origin.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First()).Port}/");
        // Registered before Render, so the App resolves this manager instead of the default one.
        Services.AddSingleton<NavigationManager>(navigation);
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        await SignInAsync();
        // Navigating before the first render makes the router start on a route that does not
        // exist, which is what brings up the 404 content.
        navigation.NavigateTo("/no-such-page");

        var app = Render<App>();

        app.WaitForAssertion(() => Assert.Contains("Sidan saknas", app.Markup));
        // These flags are static, so once the start-up checks set them they stay set for any later
        // test in the same process.
        app.WaitForAssertion(() => Assert.True(StaticValues.OnlyTrueIfBackendIsResponding && StaticValues.IsBriveDorFullyRunning));
        // Runs on the renderer's dispatcher, so the LocationChanged handlers that react to /logout
        // run where the App expects them to.
        await app.InvokeAsync(() => navigation.NavigateTo("/logout"));
        // Logging out lands on loginnew under the Kestrel base, and both token cookies must be
        // gone afterwards.
        app.WaitForAssertion(() => Assert.Equal(navigation.BaseUri + "loginnew", navigation.Uri));
        Assert.DoesNotContain("token", Cookies.Cookies.Keys);
        Assert.DoesNotContain("token/refresh", Cookies.Cookies.Keys);

        // Nothing answers there: the checks say so rather than throw.
        using var down = new HttpClient { BaseAddress = new Uri("http://localhost:1/") };
        // Nothing is expected to answer on localhost port 1, so both checks must return false;
        // comparing one tuple checks both results at once.
        Assert.Equal((false, false), (await StaticValues.CheckIfBackendIsRunning(down), await StaticValues.CheckIfBriveDorFullyRunning(down)));
    }

    [Theory]
    [InlineData(true, "Inloggad")]
    [InlineData(false, "Ej inloggad")]
    public async Task AuthorizedView_ShowsTheTemplateForTheSignInState(bool signedIn, string shown)
    {
        // The signed-out case skips SignInAsync, so the view must pick the unauthorized template.
        if (signedIn)
            await SignInAsync();
        var view = Render<AuthorizedView>(p => p
            .Add(x => x.IsAuthorizedTemplate, (RenderFragment)(b => b.AddMarkupContent(0, "<p>Inloggad</p>")))
            .Add(x => x.IsUnAuthorizedTemplate, (RenderFragment)(b => b.AddMarkupContent(0, "<p>Ej inloggad</p>"))));

        // WaitForAssertion retries until it passes or times out, which gives a sign-in state that
        // resolves asynchronously time to settle.
        view.WaitForAssertion(() => Assert.Equal(shown, view.Find("p").TextContent));
    }

    /// <summary>
    /// Each row gives the address, the sign-in state, a setting row to delete (or null) and the
    /// expected path; a null path means no redirect happens.
    /// </summary>
    [Theory]
    [InlineData("http://localhost/backend/event", false, null, null)]
    [InlineData("https://kund.mainsite.example/", false, null, null)]
    [InlineData("https://www.hjalpforeningen.example/", true, null, null)]
    [InlineData("https://insamling.hjalpforeningen.example/", false, null, "/cause")]
    [InlineData("https://minasidor.hjalpforeningen.example/", false, null, "/pfms/mypages/mypageslogin")]
    [InlineData("https://www.hjalpforeningen.example/", false, null, "/cause")]
    [InlineData("https://www.hjalpforeningen.example/", false, "mypages_subdomain", "/pfms/mypages/mypageslogin")]
    public async Task PublicDomain_SendsVisitorsToItsPublicPage(string address, bool signedIn, string? missingSetting, string? target)
    {
        var navigation = Services.GetRequiredService<NavigationManager>();
        if (signedIn)
            await SignInAsync();
        // With null the predicate only matches rows whose Identifier is null. A named identifier
        // removes that row, e.g. dropping mypages_subdomain sends the main domain to the mypages
        // login page instead of /cause.
        Data.D.SettingRows.RemoveAll(r => r.Identifier == missingSetting);
        navigation.NavigateTo(address);

        var redirected = await StaticValues.RedirectToPublicBaseIfNotBriveDorDomain(navigation, Services.GetRequiredService<UserService>(), Api);

        // The method's boolean must be true exactly when a target path is expected.
        Assert.Equal(target != null, redirected);
        Assert.Equal(target == null ? address : new Uri(new Uri(address), target).AbsoluteUri, navigation.Uri);
    }
}

/// <summary>
/// A NavigationManager whose base is the address the stand-in server listens on.
/// </summary>
file sealed class OriginNavigationManager : NavigationManager
{
    /// <summary>
    /// The same string serves as both base and start URI, so the manager starts at its base
    /// address.
    /// </summary>
    public OriginNavigationManager(string baseUri) => Initialize(baseUri, baseUri);

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        // ToAbsoluteUri resolves relative paths against the base, e.g. "/logout" becomes the base
        // followed by logout.
        Uri = ToAbsoluteUri(uri).AbsoluteUri;
        // Raises LocationChanged with isInterceptedLink false, so the router and layout react as
        // they would to code-driven navigation.
        NotifyLocationChanged(false);
    }
}
