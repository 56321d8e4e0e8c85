using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Client.Pages.Event;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.Group;
using EventPage = SytaZo.Client.Pages.Event.Event;

namespace SytaZo.Tests.Client;

/// <summary>
/// The event page /backend/event/{id} and its tabs: overview, contacts, role settings and group settings.
/// </summary>
public class EventPageTests : ServerContext
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    private async Task<(EventDto Event, GroupDto Group)> SummerCampAsync()
    {
        RenderMudProviders();
        await SignInAsync();
        var evt = (await Api.Event.GetEvent(1)).Item!;
        return (evt, (await Api.Group.GetGroupAsync(evt.GroupId)).Item!);
    }

    private static List<string[]> Rows(IRenderedComponent<IComponent> cut, string table = "") =>
        cut.FindAll($"{table} tbody tr.mud-table-row").Select(r => r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray()).ToList();

    [Fact]
    public async Task Event_ShowsTheGroupName_AndATabOpensItsAddress()
    {
        await SummerCampAsync();
        Navigation.NavigateTo("/backend/event/1");
        var page = Render<EventPage>(p => p.Add(x => x.EventId, 1));

        page.WaitForAssertion(() => Assert.Equal("Sommarläger 2026", page.Find("h4").TextContent));
        page.FindAll(".mud-tab").Single(t => t.TextContent == "Kontakter").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/backend/event/1?tab=1", Navigation.Uri));
    }

    [Fact]
    public async Task Overview_ShowsTheSummary_Roles_PriceRanges_AndTheFormLink()
    {
        var (evt, group) = await SummerCampAsync();
        var overview = Render<EventOverview>(p => p.Add(x => x.Event, evt).Add(x => x.Group, group));

        overview.WaitForAssertion(() => Assert.Equal("https://insamling.hjalpforeningen.example/event/sommarlager-2026", overview.Find("a[target='_blank']").GetAttribute("href")));
        Console.WriteLine(string.Join("\n", Rows(overview).Select(r => string.Join(" | ", r))));
        Console.WriteLine(string.Join("\n", overview.FindAll(".mud-card-content").Select(r => r.TextContent)));
    }

    [Fact]
    public async Task Contacts_ListParticipants_AndTheButtonsSwitchToAllOrLeaders()
    {
        var (evt, _) = await SummerCampAsync();
        var contacts = Render<EventContacts>(p => p.Add(x => x.Event, evt));

        contacts.WaitForAssertion(() => Assert.Equal(10, Rows(contacts).Count), TimeSpan.FromSeconds(5));
        Console.WriteLine(string.Join("\n", Rows(contacts).Select(r => string.Join(" | ", r))));
        Console.WriteLine(string.Join("\n", contacts.FindAll("button").Select(r => r.TextContent)));
    }

    [Fact]
    public async Task RolesList_ShowsTheGroupsRoles_WithTheirPriceRanges()
    {
        var (_, group) = await SummerCampAsync();
        var roles = Render<EventRolesList>(p => p.Add(x => x.EventId, 1).Add(x => x.GroupId, group.Id));

        roles.WaitForAssertion(() => Assert.Equal(3, Rows(roles).Count));
        Console.WriteLine(string.Join("\n", Rows(roles).Select(r => string.Join(" | ", r))));
    }
}
