/*
 * Calls the activity endpoints through Api after SignInAsync and compares tuples of fields read
 * back from the seeded data. The final test does not sign in, because its failures come from
 * argument checks made before any request is sent.
 */
using System.Net;
using SytaZo.Shared.Api.Activity;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class ActivityTests : ServerContext
{
    /// <summary>
    /// Only the name and the type identifier vary; the times are a fixed UTC evening of 18:00 to
    /// 21:00, and 30 is the value later read back as ParticipantMax.
    /// </summary>
    private static ActivityPost Post(string name, string? typeIdentifier) =>
        new(name, "Grill vid sjön", new(null, typeIdentifier, null), null, 1, new DateTime(2026, 7, 8, 18, 0, 0, DateTimeKind.Utc),
            new DateTime(2026, 7, 8, 21, 0, 0, DateTimeKind.Utc), null, null, null, null, null, 30, null, null, null, null);

    [Fact]
    public async Task Create_ThenGetReturnsItInTheEventsGroup()
    {
        await SignInAsync();

        var created = await Api.Activity.CreateAsync(Post("Lägerbål", "activity_meeting"));

        var activity = (await Api.Activity.GetActivity(created.Item!.Id)).Item!;
        // The activity is placed in event 1 and group 5, the identifier activity_meeting resolves
        // to type 21, and the signed-in user's contact 1 becomes the author.
        Assert.Equal(("Lägerbål", 1, 5, 21, 30, 1), (activity.Name, activity.EventId, activity.GroupId, activity.TypeId, activity.ParticipantMax, activity.AuthorContactId));
    }

    [Fact]
    public async Task List_FiltersByEvent_LatestStartFirst()
    {
        await SignInAsync();

        var page = await Api.Activity.ListActivitiesAsync(eventId: 1).GetPageAsync();

        // Event 1 has two activities, and the one with the later start is listed first.
        Assert.Equal(["Kanotpaddling", "Ankomst och incheckning"], page.Items.Select(a => a.Name));
    }

    [Fact]
    public async Task Update_ChangesTheSetProperties()
    {
        await SignInAsync();

        // ActivityPatch sends only the properties that are set, so IsActive keeps its true value.
        Assert.True((await Api.Activity.UpdateActivityAsync(new ActivityPatch(2) { Name = "Kanot", MaxParticipants = 24 })).Success);

        var activity = (await Api.Activity.GetActivity(2)).Item!;
        Assert.Equal(("Kanot", 24, true), (activity.Name, activity.ParticipantMax, activity.IsActive));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        // A whitespace-only name and a null type identifier are both rejected with a Description
        // message.
        Assert.Equal("Name must have a value", (await Api.Activity.CreateAsync(Post(" ", "activity_meeting"))).Description);
        Assert.Equal("Type is invalid", (await Api.Activity.CreateAsync(Post("Lägerbål", null))).Description);
        // Id 0 gives BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Activity.GetActivity(0)).StatusCode);
    }
}
