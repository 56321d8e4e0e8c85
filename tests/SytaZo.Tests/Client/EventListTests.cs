/*
 * Drives the rendered event list through bUnit as a signed-in user and checks both the markup and
 * the server data it changes. ListAsync renders the MudBlazor providers first and keeps them in
 * _providers, because popovers and dialogs appear there and not inside the list. Any test that
 * opens a dropdown or dialog therefore searches _providers. Rows turns each table row into trimmed
 * cell texts so assertions compare plain strings. CopyAsync expects a copy dialog to be open
 * already, either from a row's Kopiera button or shown directly through IDialogService.
 */
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SytaZo.Client.Pages.Event;
using SytaZo.Client.Pages.Event.Dialog;

namespace SytaZo.Tests.Client;

/// <summary>
/// The event list /backend/event: the grid of events with their groups and counts, the name filter and the copy dialog.
/// </summary>
public class EventListTests : ServerContext
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();
    /// <summary>
    /// Assigned by ListAsync or by the validation theory; CopyAsync reads it, so one of those must
    /// run first.
    /// </summary>
    private IRenderedComponent<ContainerFragment> _providers = null!;

    private async Task<IRenderedComponent<EventList>> ListAsync()
    {
        _providers = RenderMudProviders();
        await SignInAsync();
        var list = Render<EventList>();
        // Waiting for the first page keeps assertions from running before the data has loaded; the
        // page holds at most 25 rows, so 30 events wait for 25 rows and 10 events wait for 10.
        list.WaitForAssertion(() => Assert.Equal(Math.Min(25, Data.D.Events.Count), Rows(list).Count));
        return list;
    }

    /// <summary>
    /// Only rows with the mud-table-row class are kept, and each cell's text is trimmed before
    /// comparison.
    /// </summary>
    private static List<string[]> Rows(IRenderedComponent<EventList> list) =>
        list.FindAll("tbody tr.mud-table-row").Select(r => r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray()).ToList();

    /// <summary>Fills the open copy dialog as a user does and presses Kopiera.</summary>
    private async Task CopyAsync(string name, string? parent, DateTime startDate)
    {
        var dialog = _providers;
        // The name field is prefilled with a value ending in "-kopia"; waiting for it means the
        // typed name goes in after the dialog has set its default.
        dialog.WaitForAssertion(() => Assert.EndsWith("-kopia", dialog.Find(".mud-dialog input").GetAttribute("value")));
        dialog.Find(".mud-dialog input").Input(name);
        // A null parent leaves the select untouched, which the validation theory uses to get
        // "Tillhör saknas".
        if (parent != null)
        {
            dialog.Find(".mud-dialog .mud-input-control.mud-select").Click();
            dialog.WaitForElement(".mud-popover-open .mud-list-item");
            // Single throws if no list item, or more than one, contains the parent's text.
            dialog.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Contains(parent)).Click();
        }
        var picker = dialog.FindComponent<MudDatePicker>();
        // The date is set on the component instance inside InvokeAsync, because it changes
        // component state outside a DOM event.
        await picker.InvokeAsync(() => picker.Instance.GoToDate(startDate, true));
        dialog.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("Kopiera")).Click();
    }

    [Fact]
    public async Task Rows_ShowGroup_ParentGroup_AndRoleCounts()
    {
        // The group is renamed before rendering, so the row is found by its new name and shows
        // that the first column follows the group's current name.
        Data.Group(13)!.Name = "Stock";
        var list = await ListAsync();

        var camp = Rows(list).Single(r => r[0] == "Sommarläger 2026");
        Assert.Equal(["Sommarläger 2026", "Stockholm"], camp[..2]);
        // Column 2 is skipped; columns 3 to 7 hold two dates followed by three counts.
        Assert.Equal(["2026-02-15", "2026-07-10", "10", "2", "2"], camp[3..8]);
        Assert.Equal("/backend/event/1", list.FindAll("tbody a").Single(a => a.TextContent == "Sommarläger 2026").GetAttribute("href"));
        Assert.Equal(["Stock", "Stockholm"], Rows(list).Single(r => r[0] == "Stock")[..2]);
    }

    [Fact]
    public async Task Pager_ShowsTheChosenNumberOfEvents()
    {
        var list = await ListAsync();

        list.Find(".mud-table-pagination-select").Click();
        _providers.WaitForElement(".mud-popover-open .mud-list-item");
        _providers.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Trim() == "50").Click();

        // After choosing 50 per page, every event is expected on one page, so the data set must
        // hold no more than 50 events.
        list.WaitForAssertion(() => Assert.Equal(Data.D.Events.Count, Rows(list).Count));
    }

    [Fact]
    public async Task NameFilter_ReloadsWithTheMatchingEvents()
    {
        var list = await ListAsync();

        // Change raises the change event, and the list reloads with only the names containing
        // "Sommar".
        list.Find("input[placeholder='Sök...']").Change("Sommar");

        list.WaitForAssertion(() => Assert.Equal(["Sommarläger 2026", "Sommarläger 2027"], Rows(list).Select(r => r[0])));
    }

    [Fact]
    public async Task CopyDialog_CopiesTheEventOnTheServer_AndOpensTheCopy()
    {
        var list = await ListAsync();

        // The row index is reused as the button index, which relies on one Kopiera button per row
        // in row order.
        var camp = Rows(list).FindIndex(r => r[0] == "Sommarläger 2026");
        list.FindAll("button[aria-label='Kopiera']")[camp].Click();
        await CopyAsync("Sommarläger vid havet", "Göteborg", new DateTime(2030, 7, 1));

        // The copy is saved asynchronously, so the test waits for it to appear before Single reads
        // it.
        list.WaitForAssertion(() => Assert.Contains(Data.D.Events, e => e.Name == "Sommarläger vid havet"));
        var copy = Data.D.Events.Single(e => e.Name == "Sommarläger vid havet");
        // The expected address uses the id the server gave the new event, so it can only be built
        // after the copy exists.
        list.WaitForAssertion(() => Assert.Equal($"http://localhost/backend/event/{copy.Id}", Navigation.Uri));
        // The parent picked as Göteborg in the dialog is stored on the copy's new group as parent
        // id 3.
        Assert.Equal(3, Data.Group(copy.GroupId)!.ParentId);
    }

    [Fact]
    public async Task CopyDialog_Cancelled_LeavesTheList()
    {
        var list = await ListAsync();
        var events = Data.D.Events.Count;

        list.FindAll("button[aria-label='Kopiera']")[0].Click();
        _providers.WaitForElement(".mud-dialog");
        _providers.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("Avbryt")).Click();

        _providers.WaitForAssertion(() => Assert.Empty(_providers.FindAll(".mud-dialog")));
        // An uncompleted UnhandledException task means cancelling raised no error in the renderer.
        Assert.False(Renderer.UnhandledException.IsCompleted);
        // The list was rendered without navigating, so an address still at the root together with
        // an unchanged count shows that nothing was opened or created.
        Assert.Equal(("http://localhost/", events), (Navigation.Uri, Data.D.Events.Count));
    }

    [Theory]
    [InlineData("", "Göteborg", 30, "Eventnamn saknas")]
    [InlineData("ab", "Göteborg", 30, "Längden på namnet måste vara från 3 till 100 täcken långt")]
    [InlineData("Sommarläger vid havet", null, 30, "Tillhör saknas")]
    [InlineData("Sommarläger vid havet", "Göteborg", -1, "Startdatum måste vara ett framtida datum")]
    public async Task CopyDialog_RefusesInvalidInput_WithItsMessage(string name, string? parent, int daysFromToday, string message)
    {
        // The dialog is opened directly with event 1, without rendering the list, so each refusal
        // is checked in isolation.
        _providers = RenderMudProviders();
        await SignInAsync();
        var events = Data.D.Events.Count;
        var dialogs = Services.GetRequiredService<IDialogService>();
        await _providers.InvokeAsync(() => dialogs.ShowAsync<EventCopyDialog>("Kopiera", new DialogParameters<EventCopyDialog>
            { { x => x.EventId, 1 }, { x => x.EventName, "Sommarläger 2026" } }));

        // A day offset of -1 gives yesterday, the past-date case; 30 gives a valid future date.
        await CopyAsync(name, parent, DateTime.Today.AddDays(daysFromToday));

        _providers.WaitForAssertion(() => Assert.Contains(message, _providers.Find(".mud-dialog").TextContent));
        // An unchanged count shows that the refused copy saved nothing.
        Assert.Equal(events, Data.D.Events.Count);
    }
}
