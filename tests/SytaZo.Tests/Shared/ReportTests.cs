/*
 * Tests event reports: the participant summary for event 1, broken down by role type, role and
 * price range, and daily registration counts for one role. The last test checks the answers to
 * invalid arguments.
 */
using System.Net;

namespace SytaZo.Tests.Shared;

public class ReportTests : ServerContext
{
    [Fact]
    public async Task Summary_CountsTheParticipantsByRoleTypeRoleAndPriceRange()
    {
        await SignInAsync();

        var summary = Assert.Single((await Api.Reports.GetEventSummaryAsync([1])).Item!);

        // The total of 14 is 10 confirmed plus 4 not confirmed.
        Assert.Equal((14, 10, 4), (summary.Count, summary.ConfirmedCount, summary.NonConfirmedCount));
        Assert.Equal(38, summary.SpotsLeft);
        var participants = summary.RoleTypes.Single(t => t.TypeIdentifier == "role_event_participant").Role.Single();
        // Price ranges with no participants are still listed, with a count of 0, as range 5 shows.
        Assert.Equal([(1, 5), (2, 5), (5, 0)], participants.PriceRange.Select(p => (p.PriceRangeId, p.Count)));
    }

    [Fact]
    public async Task Statistics_CountDailyRegistrationsPerRole()
    {
        await SignInAsync();

        // roleIds [2] limits the statistics to a single role, the leaders.
        var leaders = Assert.Single((await Api.Reports.GetEventDailyStatisticsAsync(1, roleIds: [2])).Item!.Statistics);

        Assert.Equal("Ledare", leaders.Name);
        // There is one entry per day, 11 in all, and only 2 registrations are spread over them.
        Assert.Equal(11, leaders.DailyStatistics.Count());
        Assert.Equal(2, leaders.DailyStatistics.Sum(d => d.RegistrationCount));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        var summary = await Api.Reports.GetEventSummaryAsync([]);
        // An empty event list gives BadRequest but still carries an empty, non-null list as Item.
        Assert.Equal((HttpStatusCode.BadRequest, 0), (summary.StatusCode, summary.Item!.Count));
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Reports.GetEventDailyStatisticsAsync(0)).StatusCode);
    }
}
