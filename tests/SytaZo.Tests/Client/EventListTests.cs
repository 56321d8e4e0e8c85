using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SytaZo.Client.Pages.Event;

namespace SytaZo.Tests.Client;

/// <summary>
/// The event list /backend/event: the grid of events with their groups and counts, the name filter and the copy dialog.
/// </summary>
public class EventListTests : ServerContext
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    private IRenderedComponent<Bunit.Rendering.ContainerFragment> _providers = null!;

    private async Task<IRenderedComponent<EventList>> ListAsync()
    {
        _providers = RenderMudProviders();
        await SignInAsync();
        var list = Render<EventList>();
        list.WaitForAssertion(() => Assert.Equal(8, Rows(list).Count), TimeSpan.FromSeconds(5));
        return list;
    }

    private static List<string[]> Rows(IRenderedComponent<EventList> list) =>
        list.FindAll("tbody tr.mud-table-row").Select(r => r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray()).ToList();

    [Fact]
    public async Task Rows_ShowGroup_ParentGroup_AndRoleCounts()
    {
        var list = await ListAsync();

        var first = Rows(list)[0];
        Assert.Equal(["Sommarläger 2026", "Stockholm"], first[..2]);
        Assert.Equal(["2026-02-15", "2026-07-10", "10", "2", "2"], first[3..8]);
        Assert.Equal("/backend/event/1", list.Find("tbody a").GetAttribute("href"));
    }

    [Fact]
    public async Task NameFilter_ReloadsWithTheMatchingEvents()
    {
        var list = await ListAsync();

        list.Find("input[placeholder='Sök...']").Change("Sommar");

        list.WaitForAssertion(() => Assert.Equal(["Sommarläger 2026", "Sommarläger 2027"], Rows(list).Select(r => r[0])));
    }

    [Fact]
    public async Task CopyDialog_CopiesTheEventOnTheServer_AndOpensTheCopy()
    {
        var list = await ListAsync();
        var providers = _providers;

        list.FindAll("button[aria-label='Kopiera']")[0].Click();
        providers.WaitForAssertion(() => Assert.Equal("Sommarläger 2026-kopia", providers.Find(".mud-dialog input").GetAttribute("value")));
        providers.WaitForElement(".mud-dialog .mud-input-control.mud-select").Click();
        providers.WaitForElement(".mud-popover-open .mud-list-item");
        providers.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Contains("Göteborg")).Click();
        var picker = providers.FindComponent<MudDatePicker>();
        await picker.InvokeAsync(() => picker.Instance.GoToDate(new DateTime(2030, 7, 1), true));
        providers.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("Kopiera")).Click();

        list.WaitForAssertion(() => Assert.Equal("http://localhost/backend/event/9", Navigation.Uri));
        var copy = Data.D.Events.Single(e => e.Id == 9);
        Assert.Equal("Sommarläger 2026-kopia", copy.Name);
        Assert.Equal(3, Data.D.Groups.Single(g => g.Id == copy.GroupId).ParentId);
    }
}
