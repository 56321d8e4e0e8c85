/*
 * Tests the setup DNS check, the system log and the contact log against the server context. The
 * log entries are read back from the context's Data store.
 */
using Bonigi.Common;
using SytaZo.Shared.Api.Logs;
using SytaZo.Shared.Api.SystemLog;

namespace SytaZo.Tests.Shared;

/// <summary>
/// The DNS check of the setup, the system log and the log.
/// </summary>
public class SystemTests : ServerContext
{
    [Fact]
    public async Task DnsCheck_ComparesTheNeededRecordsWithTheZone_AndGivesAnEmptyListOnError()
    {
        await SignInAsync();

        // Each host is reported as Ok or Missing against the zone. The last expected record lies
        // outside the domain that was passed in.
        var records = (await Api.Setup.DNSCheckRecords("hjalpforeningen.example", "insamling", "minasidor")).Item!;

        Assert.Equal(["_sytazo.hjalpforeningen.example Ok", "insamling.hjalpforeningen.example Ok", "minasidor.hjalpforeningen.example Missing",
            "hjalpforeningen.brivedor.com Ok"], records.Select(r => $"{r.Host} {r.Status}"));
        var failed = await Api.Setup.DNSCheckRecords(null!, "insamling");
        // A null domain gives Success false with an empty, non-null list.
        Assert.Equal((false, 0), (failed.Success, failed.Item!.Count));
    }

    [Fact]
    public async Task SystemLog_AnswersWithTheEntrysGuid()
    {
        await SignInAsync();

        var result = await Api.SystemLog.AddSyslogAsync("Tidszonen kunde inte läsas", new InvalidOperationException("fel"), SyslogLevel.Critical, "/backend/event/1");

        // The returned Guid is the key of the stored entry in Data.SystemLog.
        var entry = Assert.IsType<SystemLogPostBody>(Data.SystemLog[result.Item!.Value]);
        // Only the exception's message is stored as Exception, and Application is a fixed name
        // sent by the client.
        Assert.Equal(("fel", "/backend/event/1", "BriveDor V2 - Client"), (entry.Exception, entry.Page, entry.Application));
    }

    [Fact]
    public async Task Log_IsAdded_AndItsNumberReturned()
    {
        await SignInAsync();

        var result = await Api.Log.AddAsync(new LogPost(4, 5, "Samtal med vårdnadshavare", "Om allergier"));

        // The new log's number comes back as text, 1 for the first log.
        Assert.Equal("1", result.Item!.Value);
        // The post is stored unchanged; record equality compares every field.
        Assert.Equal(new LogPost(4, 5, "Samtal med vårdnadshavare", "Om allergier"), Data.Logs.Single().Log);
    }

    [Fact]
    public async Task LogArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal("ContactId cannot be < 1", (await Api.Log.AddAsync(new LogPost(0, null, "", ""))).Description);
        // The contact id is checked first. A zero group id then fails on its own message.
        Assert.Equal("Groupid cannot be < 1", (await Api.Log.AddAsync(new LogPost(4, 0, "", ""))).Description);
    }
}
