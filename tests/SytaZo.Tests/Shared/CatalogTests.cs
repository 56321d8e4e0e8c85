/*
 * Reads price ranges, roles, types and setting rows through Api after SignInAsync and compares
 * them with the seeded data; the last test does not sign in, because its checks fail before a
 * request is made. List results are compared in order, so the tests also fix the server's
 * ordering.
 */
using System.Net;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

/// <summary>
/// Price ranges, roles, types and setting rows.
/// </summary>
public class CatalogTests : ServerContext
{
    [Fact]
    public async Task PriceRanges_FilterByGroupAndMinimumAmount_AndCount()
    {
        await SignInAsync();

        // The 0.01 minimum drops the cheaper ranges: group 5 has five ranges, and three remain.
        var page = await Api.PriceRange.ListPriceRangesAsync(groupIds: [5], minAmount: 0.01m).GetPageAsync();

        Assert.Equal([("Ordinarie", "Deltagare"), ("Tidig anmälan", "Deltagare"), ("Tillval: T-shirt", "Deltagare")],
            page.Items.Select(p => (p.TranslatedName, p.Role.TranslatedName!)));
        // The count ignores the minimum amount, so all five ranges in group 5 are counted.
        Assert.Equal(5, await Api.PriceRange.CountAsync(groupIds: [5]));
    }

    [Fact]
    public async Task Roles_OfAGroup()
    {
        await SignInAsync();

        var page = await Api.Role.ListRolesInGroupsAsync([7]).GetPageAsync();

        // The roles of group 7 are compared by identifier, in the order returned.
        Assert.Equal(["utstallare", "volontar", "reserv"], page.Items.Select(r => r.Identifier));
    }

    [Fact]
    public async Task Types_ListByIdentifiers_AndGetByIdOrIdentifier()
    {
        await SignInAsync();

        var page = await Api.Type.ListTypesAsync(identifiers: ["role_event_participant", "role_event_leader"]).GetPageAsync();

        // The two identifiers resolve to ids 10 and 11 in the order they are listed.
        Assert.Equal([10, 11], page.Items.Select(t => t.Id));
        Assert.Equal("activity_meeting", (await Api.Type.GetByIdAsync(21)).Item!.Identifier);
        Assert.Equal(33, (await Api.Type.GetByIdentifierAsync("log_cancelled")).Item!.Id);
        // An unknown identifier gives NotFound, not BadRequest.
        Assert.Equal(HttpStatusCode.NotFound, (await Api.Type.GetByIdentifierAsync("okand")).StatusCode);
    }

    [Fact]
    public async Task SettingRows_ReadWithTheUserToken_AndListedBySetting()
    {
        await SignInAsync();

        // The setting row is looked up by its setting and its own identifier together.
        Assert.Equal("insamling", (await Api.SettingRow.GetByIdentifierAsync("fundraise_settings", "subdomain")).Item!.Setting);
        var page = await Api.SettingRow.ListSettingRowsAsync(["mypages"]).GetPageAsync();
        Assert.Equal(["mypages_subdomain", "mypages_default_path"], page.Items.Select(r => r.Identifier));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Type.GetByIdAsync(0)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Type.GetByIdentifierAsync(" ")).StatusCode);
        // An empty first argument is rejected with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.SettingRow.GetByIdentifierAsync("", "subdomain")).StatusCode);
    }
}
