/*
 * Tests the event page and each of its tab components against the test server's data, as a
 * signed-in user. SummerCampAsync fetches event 1 and its group through the same API client the
 * page uses, so a tab component can be rendered on its own with the DTOs it would get from the
 * page. Field locates an input through its label's for attribute, and Rows turns table rows into
 * trimmed cell texts. Data seeded in Data before rendering is what the server returns, and saves
 * are verified by reading Data afterwards.
 */
using System.Net;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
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
        // The providers are rendered even though the result is discarded, so MudBlazor components
        // that depend on them can render.
        RenderMudProviders();
        await SignInAsync();
        // Item! assumes both calls succeed and return an item.
        var evt = (await Api.Event.GetEvent(1)).Item!;
        return (evt, (await Api.Group.GetGroupAsync(evt.GroupId)).Item!);
    }

    /// <summary>
    /// Exactly one label must have the given trimmed text, and its for attribute is used as the id
    /// of the input.
    /// </summary>
    private static IElement Field(IRenderedComponent<IComponent> cut, string label) =>
        cut.Find("#" + cut.FindAll("label").Single(l => l.TextContent.Trim() == label).GetAttribute("for"));

    private static List<string[]> Rows(IRenderedComponent<IComponent> cut) =>
        cut.FindAll("tbody tr.mud-table-row").Select(r => r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray()).ToList();

    [Fact]
    public async Task Event_ShowsTheGroupName_AndATabOpensItsAddress()
    {
        RenderMudProviders();
        await SignInAsync();
        // Navigating first gives the tab switch an address whose query string it can update.
        Navigation.NavigateTo("/backend/event/1");
        var page = Render<EventPage>(p => p.Add(x => x.EventId, 1));

        page.WaitForAssertion(() => Assert.Equal("Sommarläger 2026", page.Find("h4").TextContent));
        // The form link appears once the group has loaded, so waiting for it means the tabs are
        // ready before one is clicked.
        page.WaitForElement("a[target='_blank']");
        await page.InvokeAsync(() => page.FindAll(".mud-tab").Single(t => t.TextContent == "Kontakter").Click());
        // Kontakter is the second tab and yields tab=1, so tab numbers start at zero.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/backend/event/1?tab=1", Navigation.Uri));
    }

    /// <summary>Answers the summer camp's group with a server error and hands every other request on to the server.</summary>
    private sealed class GroupFails(HttpMessageHandler server) : DelegatingHandler(server)
    {
        /// <summary>
        /// Requests whose path ends in /group/5 get a 500 response; every other request is passed
        /// to the inner handler unchanged.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.RequestUri!.AbsolutePath.EndsWith("/group/5") ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError)) : base.SendAsync(request, cancellationToken);
    }

    [Fact]
    public async Task Event_WhoseGroupCannotBeRead_SaysItWasNotFound()
    {
        // The named "WebAPI" client is reconfigured before anything renders, wrapping the test
        // server's handler so that only the group read fails.
        Services.AddHttpClient("WebAPI").ConfigurePrimaryHttpMessageHandler(() => new GroupFails(Server.Server.CreateHandler()));
        RenderMudProviders();
        await SignInAsync();
        var page = Render<EventPage>(p => p.Add(x => x.EventId, 1));

        // The not-found heading appears even though the event itself was read successfully.
        page.WaitForAssertion(() => Assert.Equal("Eventet kunde inte hittas", page.Find("h1").TextContent));
    }

    [Fact]
    public async Task Overview_ShowsTheSummary_Roles_PriceRanges_AndTheFormLink()
    {
        var (evt, group) = await SummerCampAsync();
        var overview = Render<EventOverview>(p => p.Add(x => x.Event, evt).Add(x => x.Group, group));

        // The form link is built from the collection subdomain of the client's domain, followed by
        // /event/ and the group's permalink.
        overview.WaitForAssertion(() => Assert.Equal("https://insamling.hjalpforeningen.example/event/sommarlager-2026",
            overview.Find("a[target='_blank']").GetAttribute("href")));
        var summary = overview.FindAll(".mud-card").Single(c => c.TextContent.Contains("Summering")).QuerySelectorAll("p.mud-typography-body1");
        // The summary figures are consistent with each other: 10 confirmed plus 2 unconfirmed
        // gives 12 registrations, and a maximum of 50 minus 12 leaves 38 places.
        Assert.Equal(["Maxantal (totalt)", "50", "Bekräftade", "10", "Obekräftade", "2", "Antal anmälningar (totalt)", "12", "Platser kvar (totalt)", "38", "Reserver", "2"],
            summary.Select(p => p.TextContent.Trim()));
        var rows = Rows(overview);
        // The role rows keep the same arithmetic: for Deltagare 8 + 2 = 10 and 40 − 10 = 30; for
        // Reserv 0 + 2 = 2 and 10 − 2 = 8.
        Assert.Equal(["Deltagare", "40", "8", "2", "10", "30"], rows[0]);
        Assert.Equal(["Reserv", "10", "0", "2", "2", "8"], rows[2]);
        // Only columns 0, 2, 4, 5 and 6 of the seventh row are compared, which covers the price
        // range's name, code and three counts.
        Assert.Equal(["Tidig anmälan (Deltagare)", "TIDIG26", "10", "5", "5"], rows[6].Where((_, i) => i is 0 or 2 or 4 or 5 or 6));
        var chart = overview.FindComponent<MudChart>().Instance;
        Assert.Equal(3, chart.ChartSeries.Count);
        // Every series is expected to have one value per x-axis label, so the lengths of the first
        // series' data and of the labels must match.
        Assert.Equal(chart.ChartSeries[0].Data.Length, chart.XAxisLabels.Length);
    }

    [Fact]
    public async Task Contacts_ListParticipants_AndTheButtonsSwitchToAllOrLeaders()
    {
        var (evt, _) = await SummerCampAsync();
        var contacts = Render<EventContacts>(p => p.Add(x => x.Event, evt));

        // Before any button is pressed, 10 rows are shown, matching the Deltagare count on the
        // second button.
        contacts.WaitForAssertion(() => Assert.Equal(10, Rows(contacts).Count));
        Assert.Equal(["David", "Dahl", "20120312-4471", "familjen.dahl@post.example", "070-111 22 04", "Deltagare"], Rows(contacts)[0][..6]);
        Assert.Equal("Tidig anmälan", Rows(contacts)[0][7]);
        Assert.Equal(["M", "Ja"], Rows(contacts)[0][^2..]);
        // The contact link carries contact id 4 in its _u query value.
        Assert.Equal("nav?_u=Member/Contact/4", contacts.Find("tbody a").GetAttribute("href"));
        Assert.Equal(["Alla (14)", "Deltagare (10)", "Funktionärer (2)"], contacts.FindAll(".mud-toolbar button").Take(3).Select(b => b.TextContent));

        // The third button, Funktionärer, narrows the rows to the two leaders.
        await contacts.InvokeAsync(() => contacts.FindAll(".mud-toolbar button")[2].Click());
        contacts.WaitForAssertion(() => Assert.Equal(["Bertil Berg", "Rut Rask"], Rows(contacts).Select(r => $"{r[0]} {r[1]}")));
        await contacts.InvokeAsync(() => contacts.FindAll(".mud-toolbar button")[0].Click());
        contacts.WaitForAssertion(() => Assert.Equal(14, Rows(contacts).Count));

        var column = contacts.FindAll("thead th").ToList().FindIndex(th => th.TextContent.Trim().StartsWith("T-shirtstorlek"));
        await contacts.InvokeAsync(() => contacts.FindAll("thead th")[column].QuerySelector(".sortable-column-header")!.Click());
        // Sorting ascending puts the 10 contacts without a size first, followed by L, M, S and S
        // in text order.
        contacts.WaitForAssertion(() => Assert.Equal(["", "", "", "", "", "", "", "", "", "", "L", "M", "S", "S"], Rows(contacts).Select(r => r[column])));
    }

    [Fact]
    public async Task Contacts_ReachEveryParticipant_WithTheChosenPageSize_AGenericSortOrFilter_AndManyFieldValues()
    {
        var (evt, _) = await SummerCampAsync();
        // The 110 added participants have role 3 and no T-shirt value, so with Alla the total
        // becomes 14 + 110 = 124 rows.
        for (var i = 0; i < 110; i++)
        {
            Data.D.Contacts.Add(new() { Id = 1000 + i, FirstName = $"Alva {i:000}", LastName = "Ek" });
            Data.D.Participants.Add(new() { ContactId = 1000 + i, RoleId = 3, Registered = new DateTime(2026, 5, 1) });
        }
        // More values than one page of the field search holds, ahead of the T-shirt sizes.
        Data.D.GenericValues.InsertRange(0, Enumerable.Range(0, 1000).Select(i => new SytaZo.Server.ValueRow { Id = 1000 + i, FieldId = 1, ContactId = 4, Value = "Nötter" }));
        var providers = RenderMudProviders();
        var contacts = Render<EventContacts>(p => p.Add(x => x.Event, evt));
        // The index is looked up on every call, so it follows the header as it is rendered at that
        // moment.
        int Column() => contacts.FindAll("thead th").ToList().FindIndex(th => th.TextContent.Trim().StartsWith("T-shirtstorlek"));

        contacts.WaitForAssertion(() => Assert.Equal("M", Rows(contacts)[0][Column()]));
        await contacts.InvokeAsync(() => contacts.FindAll(".mud-toolbar button")[0].Click());
        // With 124 rows, the first page shows only 100 until a larger page size is chosen.
        contacts.WaitForAssertion(() => Assert.Equal(100, Rows(contacts).Count));
        contacts.Find(".mud-table-pagination-select").Click();
        providers.WaitForElement(".mud-popover-open .mud-list-item");
        providers.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Trim() == "250").Click();
        // A page size of 250 holds all 124 rows at once.
        contacts.WaitForAssertion(() => Assert.Equal(124, Rows(contacts).Count));

        await contacts.InvokeAsync(() => contacts.FindAll("thead th")[Column()].QuerySelector(".sortable-column-header")!.Click());
        // The four sizes still sort to the end behind the 120 empty values, even with the extra
        // field values placed ahead of them.
        contacts.WaitForAssertion(() => Assert.Equal(["L", "M", "S", "S"], Rows(contacts).Select(r => r[Column()]).TakeLast(4)));
        Assert.Equal(124, Rows(contacts).Count);

        // The column filters sit in the second header row; entering "S" leaves the two contacts
        // sized S.
        contacts.FindAll("thead tr")[1].Children[Column()].QuerySelector("input")!.Change("S");
        contacts.WaitForAssertion(() => Assert.Equal(2, Rows(contacts).Count));
        // The pager caption counts the filtered total, so it reads 2 and not 124.
        Assert.EndsWith("1-2 of 2", contacts.Find(".mud-table-pagination-caption:last-of-type").TextContent.Trim());
    }

    [Fact]
    public async Task RolesList_ShowsTheGroupsRoles_WithTheirPriceRanges()
    {
        var (_, group) = await SummerCampAsync();
        var roles = Render<EventRolesList>(p => p.Add(x => x.EventId, 1).Add(x => x.GroupId, group.Id));

        roles.WaitForAssertion(() => Assert.Equal(["Deltagare", "Ledare", "Reserv"], Rows(roles).Select(r => r[0])));
        // Each price-range entry is followed by " (" and further details, which are cut off so
        // only the names are compared.
        Assert.Equal(["Ordinarie", "Tidig anmälan", "Tillval: T-shirt"],
            roles.FindAll("tbody tr.mud-table-row")[0].QuerySelectorAll("td div").Select(d => d.TextContent[..d.TextContent.IndexOf(" (")]));
    }

    [Fact]
    public async Task Settings_SaveTheNamesAndTheMaximum_OnTheServer_WithoutMovingTheDates()
    {
        var (evt, group) = await SummerCampAsync();
        var updated = 0;
        // The callback increments updated, so the count shows how many saves reported back to the
        // page.
        var settings = Render<EventSettings>(p => p.Add(x => x.Event, evt).Add(x => x.Group, group).Add(x => x.OnUpdate, _ => updated++));

        settings.WaitForAssertion(() => Assert.Contains("sommarlager-2026", settings.Markup));
        // The second icon button opens editing for the form holding Namn and Publikt namn.
        await settings.InvokeAsync(() => settings.FindAll("button.mud-icon-button")[1].Click());
        Field(settings, "Namn").Change("Sommarläger på ön");
        Field(settings, "Publikt namn").Change("Sommarläger på Björkön");
        settings.FindAll("button").Single(b => b.TextContent == "Spara").Click();

        // Spara disappearing means the form has left edit mode after a successful save.
        settings.WaitForAssertion(() => Assert.DoesNotContain(settings.FindAll("button"), b => b.TextContent == "Spara"));
        Assert.Equal(1, updated);
        // Namn is saved as the group's name and Publikt namn as the event's name.
        Assert.Equal("Sommarläger på ön", Data.Group(5)!.Name);
        // The stand-in stores a patched event as a new row, so it is looked up after each save.
        SytaZo.Server.EventRow Stored() => Data.D.Events.Single(e => e.Id == 1);
        Assert.Equal("Sommarläger på Björkön", Stored().Name);

        // The dates are captured before the second save so the test can show that changing the
        // maximum leaves them unchanged.
        var (start, end) = (Stored().Start, Stored().End);
        await settings.InvokeAsync(() => settings.FindAll("button.mud-icon-button")[2].Click());
        Field(settings, "Totalt maxantal").Input("75");
        settings.FindAll("button").Single(b => b.TextContent == "Spara").Click();

        settings.WaitForAssertion(() => Assert.DoesNotContain(settings.FindAll("button"), b => b.TextContent == "Spara"));
        Assert.Equal(75, Stored().Max);
        Assert.Equal((start, end), (Stored().Start, Stored().End));
        // The first address keeps its description and latitude through both saves.
        Assert.Equal(("Parkering vid grinden.", 59.7581m), (Data.D.Addresses[0].Description, Data.D.Addresses[0].Latitude));
    }

    /// <summary>
    /// The cases cover a name already used by a sibling group, a permalink used by another group, a
    /// permalink of two characters, one over 100 characters, and one containing a non-ASCII letter.
    /// </summary>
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

        // The server's refusal is shown as the exact text of the alert.
        settings.WaitForAssertion(() => Assert.Equal(message, settings.Find(".mud-alert").TextContent.Trim()));
        // Spara is still present, so the form stays in edit mode with the user's input.
        Assert.Contains(settings.FindAll("button"), b => b.TextContent == "Spara");
        // The group keeps its stored name and permalink after each refused save.
        Assert.Equal(("Sommarläger 2026", "sommarlager-2026"), (Data.Group(5)!.Name, Data.Group(5)!.PermaLink));
    }
}
