/*
 * Tests the event API against a signed-in server context: a filtered and ordered list, reading one
 * event, payment claims per contact, copying under a new parent group, patching, and argument
 * checks. Expected values are the data this context serves; event 1 belongs to group 5.
 */
using System.Net;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class EventTests : ServerContext
{
    [Fact]
    public async Task List_FiltersByGroupName_AndOrdersByStartDate()
    {
        await SignInAsync();

        // With orderByDescending false the list runs by ascending start date, so the
        // earlier-starting event comes first. Both names contain the filter text.
        var page = await Api.Event.ListEventsAsync(groupNameContains: "Sommarläger", orderByDescending: false).GetPageAsync();

        Assert.Equal(["Sommarläger på Björkudden", "Sommarläger 2027"], page.Items.Select(e => e.Name));
    }

    [Fact]
    public async Task GetEvent_ReadsTheEvent_OrNotFound()
    {
        await SignInAsync();

        var summer = (await Api.Event.GetEvent(1)).Item!;

        Assert.Equal((5, 50, new DateTime(2026, 7, 6, 8, 0, 0)), (summer.GroupId, summer.ParticipantMax, summer.StartDate));
        Assert.Equal(HttpStatusCode.NotFound, (await Api.Event.GetEvent(99)).StatusCode);
    }

    [Fact]
    public async Task Claims_OfTheContactsAsked_SumTheirPayments()
    {
        await SignInAsync();

        var claims = (await Api.Event.EventClaimGetForContactsAsync(1, [7, 15]).GetPageAsync()).Items;

        // Contact 7 has paid in full (1200 paid, 0 remaining). Contact 15 has paid nothing (0
        // paid, 1500 remaining), and its payment type is null.
        Assert.Equal([(7, true, 1200m, 0m, "Swish"), (15, false, 0m, 1500m, null)],
            claims.Select(c => (c.ContactId, c.IsPaid, c.Paid, c.Remaining, c.PaymentType)));
    }

    [Fact]
    public async Task Copy_CreatesTheEventUnderTheNewParent_AndRefusesASiblingsName()
    {
        await SignInAsync();

        // Copies event 1 into a new group under parent 3, with a new name and start. The copy
        // starts out inactive, as asserted below.
        var copy = await Api.Event.CopyEventAsync(new(1, 3, "Sommarläger Göteborg", new DateTime(2027, 7, 5, 8, 0, 0, DateTimeKind.Utc)));

        var copied = (await Api.Event.GetEvent(copy.Item!.Id)).Item!;
        Assert.Equal(("Sommarläger Göteborg", false, new DateTime(2027, 7, 9, 14, 0, 0)), (copied.Name, copied.IsActive, copied.EndDate));
        Assert.Equal("/Hjälpföreningen/Göteborg/Sommarläger Göteborg", (await Api.Group.GetGroupAsync(copied.GroupId)).Item!.Path);
        // Parent 2 already has a child with this name, so the copy is refused and the error key
        // comes back in Description.
        Assert.Equal("nameNotUniqueAmongSiblings", (await Api.Event.CopyEventAsync(new(1, 2, "Sommarläger 2027", DateTime.UtcNow))).Description);
    }

    [Fact]
    public async Task Update_ChangesTheSetProperties_AndAnswersWithTheErrorText()
    {
        await SignInAsync();

        // Only Name and MaxParticipants are set on the patch; IsActive is not set and is still
        // true afterwards.
        Assert.True((await Api.Event.UpdateEventAsync(new EventPatch(1) { Name = "Läger 2026", MaxParticipants = 60 })).Success);

        var changed = (await Api.Event.GetEvent(1)).Item!;
        Assert.Equal(("Läger 2026", 60, true), (changed.Name, changed.ParticipantMax, changed.IsActive));
        // An end date earlier than the event's start fails: Success is false and Description holds
        // the error key.
        var failed = await Api.Event.UpdateEventAsync(new EventPatch(1) { EndDate = new DateTime(2026, 7, 1) });
        Assert.Equal((false, "invalidEndDate"), (failed.Success, failed.Description));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        // This test never calls SignInAsync. A zero event id, a zero event id with contacts, and
        // an empty contact list each give BadRequest. For the paged call, the status is read from
        // the first page.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Event.GetEvent(0)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Event.EventClaimGetForContactsAsync(0, [4]).FirstAsync()).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Event.EventClaimGetForContactsAsync(1, []).FirstAsync()).StatusCode);
    }
}
