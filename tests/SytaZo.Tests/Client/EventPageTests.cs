using AngleSharp.Dom;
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

    /// <summary>Signs in and fetches the summer camp (event 1, group 5) as the event page does.</summary>
    private async Task<(EventDto Event, GroupDto Group)> SummerCampAsync()
    {
        RenderMudProviders();
        await SignInAsync();
        var evt = (await Api.Event.GetEvent(1)).Item!;
        return (evt, (await Api.Group.GetGroupAsync(evt.GroupId)).Item!);
    }

    private static IElement Field(IRenderedComponent<IComponent> cut, string label) =>
        cut.Find("#" + cut.FindAll("label").Single(l => l.TextContent.Trim() == label).GetAttribute("for"));

    private static List<string[]> Rows(IRenderedComponent<IComponent> cut) =>
        cut.FindAll("tbody tr.mud-table-row").Select(r => r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray()).ToList();

    [Fact]
    public async Task Event_ShowsTheGroupName_AndATabOpensItsAddress()
    {
        RenderMudProviders();
        await SignInAsync();
        Navigation.NavigateTo("/backend/event/1");
        var page = Render<EventPage>(p => p.Add(x => x.EventId, 1));

        page.WaitForAssertion(() => Assert.Equal("Sommarläger 2026", page.Find("h4").TextContent));
        page.WaitForElement("a[target='_blank']");
        await page.InvokeAsync(() => page.FindAll(".mud-tab").Single(t => t.TextContent == "Kontakter").Click());
        page.WaitForAssertion(() => Assert.Equal("http://localhost/backend/event/1?tab=1", Navigation.Uri));
    }

    [Fact]
    public async Task Overview_ShowsTheSummary_Roles_PriceRanges_AndTheFormLink()
    {
        var (evt, group) = await SummerCampAsync();
        var overview = Render<EventOverview>(p => p.Add(x => x.Event, evt).Add(x => x.Group, group));

        overview.WaitForAssertion(() => Assert.Equal("https://insamling.hjalpforeningen.example/event/sommarlager-2026",
            overview.Find("a[target='_blank']").GetAttribute("href")));
        var summary = overview.FindAll(".mud-card").Single(c => c.TextContent.Contains("Summering")).QuerySelectorAll("p.mud-typography-body1");
        Assert.Equal(["Maxantal (totalt)", "50", "Bekräftade", "10", "Obekräftade", "2", "Antal anmälningar (totalt)", "12", "Platser kvar (totalt)", "38", "Reserver", "2"],
            summary.Select(p => p.TextContent.Trim()));
        var rows = Rows(overview);
        Assert.Equal(["Deltagare", "40", "8", "2", "10", "30"], rows[0]);
        Assert.Equal(["Reserv", "10", "0", "2", "2", "8"], rows[2]);
        Assert.Equal(["Tidig anmälan (Deltagare)", "TIDIG26", "10", "5", "5"], rows[6].Where((_, i) => i is 0 or 2 or 4 or 5 or 6));
    }

    [Fact]
    public async Task Contacts_ListParticipants_AndTheButtonsSwitchToAllOrLeaders()
    {
        var (evt, _) = await SummerCampAsync();
        var contacts = Render<EventContacts>(p => p.Add(x => x.Event, evt));

        contacts.WaitForAssertion(() => Assert.Equal(10, Rows(contacts).Count));
        Assert.Equal(["David", "Dahl", "20120312-4471", "familjen.dahl@post.example", "070-111 22 04", "Deltagare"], Rows(contacts)[0][..6]);
        Assert.Equal("Tidig anmälan", Rows(contacts)[0][7]);
        Assert.Equal(["M", "Ja"], Rows(contacts)[0][^2..]);
        Assert.Equal("nav?_u=Member/Contact/4", contacts.Find("tbody a").GetAttribute("href"));
        Assert.Equal(["Alla (14)", "Deltagare (10)", "Funktionärer (2)"], contacts.FindAll(".mud-toolbar button").Take(3).Select(b => b.TextContent));

        await contacts.InvokeAsync(() => contacts.FindAll(".mud-toolbar button")[2].Click());
        contacts.WaitForAssertion(() => Assert.Equal(["Bertil Berg", "Rut Rask"], Rows(contacts).Select(r => $"{r[0]} {r[1]}")));
        await contacts.InvokeAsync(() => contacts.FindAll(".mud-toolbar button")[0].Click());
        contacts.WaitForAssertion(() => Assert.Equal(14, Rows(contacts).Count));

        var column = contacts.FindAll("thead th").ToList().FindIndex(th => th.TextContent.Trim().StartsWith("T-shirtstorlek"));
        await contacts.InvokeAsync(() => contacts.FindAll("thead th")[column].QuerySelector(".sortable-column-header")!.Click());
        contacts.WaitForAssertion(() => Assert.Equal(["", "", "", "", "", "", "", "", "", "", "L", "M", "S", "S"], Rows(contacts).Select(r => r[column])));
    }

    [Fact]
    public async Task RolesList_ShowsTheGroupsRoles_WithTheirPriceRanges()
    {
        var (_, group) = await SummerCampAsync();
        var roles = Render<EventRolesList>(p => p.Add(x => x.EventId, 1).Add(x => x.GroupId, group.Id));

        roles.WaitForAssertion(() => Assert.Equal(["Deltagare", "Ledare", "Reserv"], Rows(roles).Select(r => r[0])));
        Assert.Equal(["Ordinarie", "Tidig anmälan", "Tillval: T-shirt"],
            roles.FindAll("tbody tr.mud-table-row")[0].QuerySelectorAll("td div").Select(d => d.TextContent[..d.TextContent.IndexOf(" (")]));
    }

    [Fact]
    public async Task Settings_SaveTheNamesAndTheMaximum_OnTheServer_WithoutMovingTheDates()
    {
        var (evt, group) = await SummerCampAsync();
        var updated = 0;
        var settings = Render<EventSettings>(p => p.Add(x => x.Event, evt).Add(x => x.Group, group).Add(x => x.OnUpdate, _ => updated++));

        settings.WaitForAssertion(() => Assert.Contains("sommarlager-2026", settings.Markup));
        await settings.InvokeAsync(() => settings.FindAll("button.mud-icon-button")[1].Click());
        Field(settings, "Namn").Change("Sommarläger på ön");
        Field(settings, "Publikt namn").Change("Sommarläger på Björkön");
        settings.FindAll("button").Single(b => b.TextContent == "Spara").Click();

        settings.WaitForAssertion(() => Assert.DoesNotContain(settings.FindAll("button"), b => b.TextContent == "Spara"));
        Assert.Equal(1, updated);
        Assert.Equal("Sommarläger på ön", Data.Group(5)!.Name);
        // The stand-in stores a patched event as a new row, so it is looked up after each save.
        SytaZo.Server.EventRow Stored() => Data.D.Events.Single(e => e.Id == 1);
        Assert.Equal("Sommarläger på Björkön", Stored().Name);

        var (start, end) = (Stored().Start, Stored().End);
        await settings.InvokeAsync(() => settings.FindAll("button.mud-icon-button")[2].Click());
        Field(settings, "Totalt maxantal").Input("75");
        settings.FindAll("button").Single(b => b.TextContent == "Spara").Click();

        settings.WaitForAssertion(() => Assert.Equal(75, Stored().Max));
        Assert.Equal((start, end), (Stored().Start, Stored().End));
    }

    [Theory]
    [InlineData("Sommarläger 2027", "sommarlager-2026", "Namnet är inte unikt. Namnet används redan av en syskongrupp.")]
    [InlineData("Sommarläger 2026", "hostloppet-2026", "Permalänkar behöver vara unika. Permalänken används redan av en annan grupp.")]
    [InlineData("Sommarläger 2026", "ab", "Permalänk behöver innehålla minst tre tecken")]
    [InlineData("Sommarläger 2026", "sommarlager-2026-pa-bjorkudden-med-bad-paddling-lagereld-och-mycket-mer-for-barn-mellan-nio-och-fjorton", "Permalänk kan inte innehålla mer än 100 tecken")]
    [InlineData("Sommarläger 2026", "sommarläger", "Permalänk får bara innehålla tecken avsedda för webbsidor: a-z, 0-9 och '-'")]
    public async Task Settings_MapTheServersRefusalToItsMessage_AndKeepTheForm(string name, string permaLink, string message)
    {
        var (evt, group) = await SummerCampAsync();
        var settings = Render<EventSettings>(p => p.Add(x => x.Event, evt).Add(x => x.Group, group));

        settings.WaitForAssertion(() => Assert.Contains("sommarlager-2026", settings.Markup));
        await settings.InvokeAsync(() => settings.FindAll("button.mud-icon-button")[1].Click());
        Field(settings, "Namn").Change(name);
        Field(settings, "Permalänk").Change(permaLink);
        settings.FindAll("button").Single(b => b.TextContent == "Spara").Click();

        settings.WaitForAssertion(() => Assert.Equal(message, settings.Find(".mud-alert").TextContent.Trim()));
        Assert.Contains(settings.FindAll("button"), b => b.TextContent == "Spara");
        Assert.Equal(("Sommarläger 2026", "sommarlager-2026"), (Data.Group(5)!.Name, Data.Group(5)!.PermaLink));
    }
}
