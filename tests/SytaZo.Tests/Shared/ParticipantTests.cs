/*
 * Tests the participant API: filtering an event's participants, adding a participant log and
 * reading it back, stopping a paged stream when cancelled, and the argument messages for log
 * posts.
 */
using System.Net;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.Participant;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class ParticipantTests : ServerContext
{
    /// <summary>
    /// Builds a choice that is identified only by its id; every other member is left null.
    /// </summary>
    private static MultipleChoiceIdentifier<object> ById(int id) => new(id, null, null, null, null!);

    [Fact]
    public async Task ForEvent_FiltersByRoleTypeAndConfirmation_OrderedByFirstName()
    {
        await SignInAsync();

        // Filters to role type 10 and unconfirmed participants, sorted by first name.
        var page = await Api.Participant.GetParticipantsForEventAsync(1, roleTypeId: 10, isConfirmed: false).GetPageAsync();

        Assert.Equal([("Ida", "Deltagare"), ("Olivia", "Deltagare")], page.Items.Select(p => (p.FirstName, p.RoleName)));
        // TotalCount is the total for the event (14), not the size of the requested page.
        Assert.Equal(14, (await Api.Participant.GetParticipantsForEventAsync(1, pageSize: 1).GetPageAsync()).TotalCount);
    }

    [Fact]
    public async Task AddedLog_IsListedForTheContactAndRole()
    {
        await SignInAsync();

        // Adds a log for contact 4 with role 1 and group 5. The type is given by its identifier,
        // not by id.
        var added = await Api.Participant.AddLogAsync(new ParticipantLogAddPost(4, new(1, null, null), ById(1), ById(5),
            new(null, "log_cancelled", null, null, null!), new DateTime(2026, 7, 11, 9, 0, 0, DateTimeKind.Utc), null, true));

        var logs = (await Api.Participant.GetParticipantLogsAsync(4, 1, null).GetPageAsync()).Items;
        // The returned Value is the new log's id as text, and the new log comes last of the
        // contact's four logs for role 1.
        Assert.Equal((int.Parse(added.Item!.Value), "log_cancelled", "Avanmäld"), (logs[^1].Id, logs[^1].TypeIdentifier, logs[^1].TranslatedText));
        Assert.Equal(4, logs.Count);
    }

    [Fact]
    public async Task ForActivity_StopsPagingWhenCancelled()
    {
        await SignInAsync();
        using var cancel = new CancellationTokenSource();

        var pages = 0;
        // The token is cancelled after the first page. Enumeration then ends without another page
        // and without an exception escaping the loop.
        await foreach (var page in Api.Participant.GetParticipantsForActivityAsync(1, pageSize: 2).WithCancellation(cancel.Token))
        {
            pages++;
            cancel.Cancel();
        }

        Assert.Equal(1, pages);
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Participant.GetParticipantsForEventAsync(0).FirstAsync()).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Participant.GetParticipantLogsAsync(null, null, null).FirstAsync()).StatusCode);
        // With every field empty, the ContactId check fails first.
        var log = await Api.Participant.AddLogAsync(new ParticipantLogAddPost(0, null!, null!, null!, null!, null, null, false));
        Assert.Equal("ContactId cannot be < 1", log.Description);
        // The fourth argument is the group. A null group, with no id and no TranslatedName, is
        // refused before the type is checked.
        var withoutGroup = await Api.Participant.AddLogAsync(new ParticipantLogAddPost(4, null!, ById(1), null!, ById(1), null, null, false));
        Assert.Equal("Group must be supplied with either 'id' or 'TranslatedName'", withoutGroup.Description);
        // Once a group is given by name, the null fifth argument (the type) fails with its own
        // message.
        var withoutType = await Api.Participant.AddLogAsync(new ParticipantLogAddPost(4, null!, ById(1), new(5, null, "Sommarläger 2026", null, null!), null!, null, null, false));
        Assert.Equal("Type must be supplied with either 'id' or 'Identifier'", withoutType.Description);
    }
}
