/*
 * Exercises the client's shared plumbing without a server: a BunitContext plus a RecordingHandler
 * that returns canned responses and records each request's URL, method and body. The tests cover
 * how results are read from success, failure, empty and unreadable bodies, how paging follows
 * nextPage, how list queries are written, and what a PATCH body contains. AddClientServices must
 * register the handler before WebApi() resolves the client.
 */
using System.Net;
using System.Text.Json;
using Bunit;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

/// <summary>
/// The rules every endpoint rests on: reading responses, paging, building queries and patch bodies.
/// </summary>
public class ApiRulesTests : BunitContext
{
    /// <summary>
    /// A single group as the server returns it, used both alone and inside a page envelope.
    /// </summary>
    private const string GroupJson = """{"id":7,"guid":"5f0c4a4e-1111-2222-3333-444455556666","typeId":3,"typeIdentifier":"event","name":"Sommarläger","path":"/Läger/Sommarläger","permaLink":"sommarlager"}""";

    /// <summary>
    /// Builds a paged envelope that holds GroupJson as its single result; nextPage is a quoted
    /// string or JSON null, e.g. Page(0, null) gives "nextPage":null.
    /// </summary>
    private static string Page(int page, string? nextPage) =>
        $$"""{"page":{{page}},"pageSize":1,"totalCount":3,"totalPages":3,"nextPage":{{(nextPage == null ? "null" : $"\"{nextPage}\"")}},"results":[{{GroupJson}}]}""";

    [Fact]
    public async Task ResultHandler_ReadsItem_FailureBody_AndEmptyBody()
    {
        // Each GetGroupAsync takes the next response from the queue, so the four calls below must
        // stay in this order.
        var answers = new Queue<HttpResponseMessage>([
            RecordingHandler.Json(GroupJson),
            RecordingHandler.Json("nameNotUniqueAmongSiblings", HttpStatusCode.BadRequest),
            new HttpResponseMessage(HttpStatusCode.NoContent),
            RecordingHandler.Json("<html>Underhåll</html>")]);
        this.AddClientServices(new RecordingHandler(_ => answers.Dequeue()));
        var groups = this.WebApi().Group;

        var ok = await groups.GetGroupAsync(7);
        Assert.True(ok.Success);
        Assert.Equal("Sommarläger", ok.Item!.Name);

        var failed = await groups.GetGroupAsync(7);
        Assert.False(failed.Success);
        Assert.Equal(HttpStatusCode.BadRequest, failed.StatusCode);
        // On an error status the body text becomes the Description and the Item stays null.
        Assert.Equal("nameNotUniqueAmongSiblings", failed.Description);
        Assert.Null(failed.Item);

        var empty = await groups.GetGroupAsync(7);
        // A 204 with no body is a success with a null Item.
        Assert.True(empty.Success);
        Assert.Null(empty.Item);

        var unreadable = await groups.GetGroupAsync(7);
        Assert.False(unreadable.Success);
        Assert.Null(unreadable.Item);
    }

    [Fact]
    public async Task Paging_FollowsNextPageVerbatim_AndStopsAtTheFirstFailedPage()
    {
        // The first request carries page=0 and later ones carry the cursor from nextPage; anything
        // else gets a 500.
        var handler = new RecordingHandler(request => request.RequestUri!.Query switch
        {
            var q when q.Contains("page=0") => RecordingHandler.Json(Page(0, "api/v1/group?cursor=b")),
            var q when q.Contains("cursor=b") => RecordingHandler.Json(Page(1, "api/v1/group?cursor=c")),
            _ => RecordingHandler.Json("boom", HttpStatusCode.InternalServerError)
        });
        this.AddClientServices(handler);

        var results = new List<bool>();
        await foreach (var result in this.WebApi().Group.ListGroupsAsync(pageSize: 1))
            results.Add(result.Success);

        // The third page fails, and enumeration yields that failure and then stops.
        Assert.Equal([true, true, false], results);
        // Skip(1) drops the first request; the following URLs are the nextPage values used as
        // given, with only the leading slash of the path added.
        Assert.Equal(["/api/v1/group?cursor=b", "/api/v1/group?cursor=c"], handler.Requests.Skip(1).Select(r => r.Url));
        // Asking for page 2 matches neither route, so the handler answers 500 and GetPageAsync
        // reports it.
        Assert.Equal(HttpStatusCode.InternalServerError, (await this.WebApi().Group.ListGroupsAsync(page: 2, pageSize: 1).GetPageAsync()).StatusCode);
    }

    [Fact]
    public async Task Paging_StopsWhenNextPageIsNull_AndGetPageAsyncReadsTheFirstPage()
    {
        var handler = new RecordingHandler(_ => RecordingHandler.Json(Page(0, null)));
        this.AddClientServices(handler);

        var count = 0;
        await foreach (var _ in this.WebApi().Group.ListGroupsAsync())
            count++;

        // A null nextPage ends enumeration after the first page.
        Assert.Equal(1, count);
        // CountAsync returns the envelope's totalCount, which is 3 here, not the number of
        // results.
        Assert.Equal(3, await this.WebApi().Group.CountAsync());
        // The count request asks for page 0 with pageSize 0.
        Assert.EndsWith("&page=0&pageSize=0", handler.Requests.Last().Url);
    }

    [Fact]
    public async Task Query_JoinsListsWithCommas_SkipsNulls_AndSendsBooleansAlways()
    {
        var handler = new RecordingHandler(_ => RecordingHandler.Json(Page(0, null)));
        this.AddClientServices(handler);

        await foreach (var _ in this.WebApi().Group.ListGroupsAsync(groupIds: [1, 2, 3], name: "Läger")) { }

        // Ids are joined with commas, the name is percent-encoded UTF-8 (ä becomes %C3%A4), every
        // ordering flag is sent as True or False, and pageSize defaults to 100.
        Assert.Equal("/api/v1/group?ids=1,2,3&name=L%C3%A4ger&orderByType=False&orderByName=True&orderByPath=False&orderById=False&orderByDescending=False&page=0&pageSize=100",
            handler.Requests.Single().Url);
        await foreach (var _ in this.WebApi().Group.ListGroupsAsync(groupIds: [])) { }
        // An empty list still sends ids, with no value after it.
        Assert.StartsWith("/api/v1/group?ids=&orderByType=False", handler.Requests.Last().Url);
    }

    [Fact]
    public async Task PatchBody_HoldsTheRequiredIdAndOnlyTheSetProperties()
    {
        var handler = new RecordingHandler(_ => RecordingHandler.Json("""{"id":5}"""));
        this.AddClientServices(handler);

        // MaxParticipants is set explicitly to null, which counts as set.
        var result = await this.WebApi().Event.UpdateEventAsync(new EventPatch(5) { Name = "Höstläger", MaxParticipants = null });

        Assert.True(result.Success);
        var body = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(handler.Requests.Single().Body!)!;
        // The body holds exactly the required EventId and the two set properties in this order,
        // and the one set to null is present as JSON null.
        Assert.Equal(["EventId", "name", "maxparticipants"], body.Keys);
        Assert.Equal("Höstläger", body["name"].GetString());
        Assert.Equal(JsonValueKind.Null, body["maxparticipants"].ValueKind);
        Assert.Equal(HttpMethod.Patch, handler.Requests.Single().Method);
    }
}
