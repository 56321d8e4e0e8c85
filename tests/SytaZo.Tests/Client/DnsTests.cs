using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Client.Pages.Systems;

namespace SytaZo.Tests.Client;

/// <summary>
/// The DNS status page /systems/dns: each record SytaZo needs for the client's domains, marked as set or missing.
/// </summary>
public class DnsTests : ServerContext
{
    /// <summary>
    /// Both addresses must give the same four cards, so the result does not depend on whether the
    /// query names the domain.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("?domain=hjalpforeningen.example")] // no subdomain given: the stored settings fill it in
    public async Task Dns_MarksEachRecordOkOrMissing(string query)
    {
        await SignInAsync();
        Services.GetRequiredService<NavigationManager>().NavigateTo("/systems/dns" + query);
        var page = Render<Dns>();

        // The records load after the first render. Waiting for all four cards first matters
        // because Card uses Single, which throws when a host is on no card or on several.
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".mud-card").Count));
        string Card(string host) => page.FindAll(".mud-card").Single(c => c.TextContent.Contains(host)).TextContent;
        Assert.Contains("DNS-posten saknas!", Card("minasidor.hjalpforeningen.example"));
        Assert.Contains("Posten är rätt inställd!", Card("_sytazo.hjalpforeningen.example"));
        Assert.Contains("Posten är rätt inställd!", Card("insamling.hjalpforeningen.example"));
        Assert.Contains("(hanteras av Renbevex)", Card("hjalpforeningen.brivedor.com"));
    }
}
