/*
 * Tests the group API: a paged list of groups that allow a given child type, reading a group's
 * path, type and form link, patching the name and permalink, and the error texts for invalid patch
 * fields. Patched values are checked by reading the group again.
 */
using System.Net;
using SytaZo.Shared.Api.Group;

namespace SytaZo.Tests.Shared;

public class GroupTests : ServerContext
{
    [Fact]
    public async Task ListThatAllowChildType_FollowsEveryPage_OrderedByName()
    {
        await SignInAsync();
        var names = new List<string>();

        // With pageSize 2 the three matching groups arrive on two pages, numbered from 0. Names
        // are sorted across pages, so the third name lands on page 1.
        await foreach (var page in Api.Group.ListGroupsThatAllowsChildOfTypeAsync("group_event", pageSize: 2))
            names.AddRange(page.Item!.Results.Select(g => $"{page.Item.Page}:{g.Name}"));

        Assert.Equal(["0:Evenemang", "0:Göteborg", "1:Stockholm"], names);
    }

    [Fact]
    public async Task Get_ReadsPathTypeAndFormLink()
    {
        await SignInAsync();

        var group = (await Api.Group.GetGroupAsync(5)).Item!;

        Assert.Equal(("/Hjälpföreningen/Stockholm/Sommarläger 2026", "group_event"), (group.Path, group.TypeIdentifier));
        Assert.Equal("https://insamling.hjalpforeningen.example/event/sommarlager-2026", group.FormLinks!.Single().Url.AbsoluteUri);
    }

    [Fact]
    public async Task Patch_ChangesNameAndPermalink_AndAnswersWithTheErrorText()
    {
        await SignInAsync();

        var patched = await Api.Group.PartialUpdateGroupAsync(new GroupPatch(5) { Name = "Läger Björkudden", Permalink = "bjorkudden-2026" });

        // The patch answer carries only the group id; the new name and permalink are checked by
        // reading the group again.
        Assert.Equal(5, patched.Item!.Id);
        var group = (await Api.Group.GetGroupAsync(5)).Item!;
        Assert.Equal(("Läger Björkudden", "bjorkudden-2026"), (group.Name, group.PermaLink));
        // This permalink already belongs to another group, so the patch fails with BadRequest and
        // the key permalinkNotUnique.
        var taken = await Api.Group.PartialUpdateGroupAsync(new GroupPatch(5) { Permalink = "hostloppet-2026" });
        Assert.Equal((HttpStatusCode.BadRequest, "permalinkNotUnique"), (taken.StatusCode, taken.Description));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal("id cannot be <= 0", (await Api.Group.GetGroupAsync(0)).Description);
        // A patch checks only the properties that are set. A zero GroupId, or a TypeId or
        // ObjectExtensionId explicitly set to 0, each fail with their own message.
        Assert.Equal("GroupId cannot be < 1", (await Api.Group.PartialUpdateGroupAsync(new GroupPatch(0) { Name = "X" })).Description);
        Assert.Equal("TypeId cannot be < 1", (await Api.Group.PartialUpdateGroupAsync(new GroupPatch(5) { TypeId = 0 })).Description);
        Assert.Equal("ObjectExtensionId cannot be < 1", (await Api.Group.PartialUpdateGroupAsync(new GroupPatch(5) { ObjectExtensionId = 0 })).Description);
    }
}
