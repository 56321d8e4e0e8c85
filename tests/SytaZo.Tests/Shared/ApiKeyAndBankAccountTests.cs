/*
 * Tests API keys and bank accounts through Api after SignInAsync, plus argument checks made
 * without a request. The key test runs through a full cycle in order: create, change, list, delete
 * and delete again, so each step depends on the one before it.
 */
using System.Net;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class ApiKeyAndBankAccountTests : ServerContext
{
    [Fact]
    public async Task ApiKeys_ArePutListedByAliasAndDeleted()
    {
        await SignInAsync();

        // A null id creates a key; the last two lists are the permissions to add and to remove.
        var key = (await Api.ApiKey.PutApiKeyAsync(new(null, "app nyckel", "Mobilappen", ["event_read"], []))).Item!;
        // Passing the key's id updates it. The null alias and description keep their values,
        // participant_write is added and event_read is removed, so only participant_write remains.
        var changed = (await Api.ApiKey.PutApiKeyAsync(new(key.Id, null, null, ["participant_write"], ["event_read"]))).Item!;

        Assert.Equal((1, "Mobilappen"), (key.OwnerUserId, changed.Description));
        Assert.Equal(["participant_write"], changed.Permissions);
        // Filtering by the alias text "app " matches only the new key.
        Assert.Equal(key.Id, (await Api.ApiKey.ListApiKeys("app ").GetPageAsync()).Items.Single().Id);
        Assert.True((await Api.ApiKey.DeleteApiKeyAsync(key.Id)).Item);
        // Two keys remain after the delete.
        Assert.Equal(2, (await Api.ApiKey.ListApiKeys().GetPageAsync()).TotalCount);
        // Deleting a key that is already gone gives NotFound rather than success.
        Assert.Equal(HttpStatusCode.NotFound, (await Api.ApiKey.DeleteApiKeyAsync(key.Id)).StatusCode);
    }

    [Fact]
    public async Task BankAccounts_OfAGroupByIdOrGuid_IncludeThoseAboveIt()
    {
        await SignInAsync();

        // Group 3's list also holds the accounts of the groups above it, so three accounts come
        // back.
        var gothenburg = await Api.BankAccount.ListBankAccountsAsync(3, null).GetPageAsync();

        Assert.Equal(["Huvudkonto", "Insamlingskonto", "Göteborgsavdelningen"], gothenburg.Items.Select(a => a.Name));
        var stockholm = (await Api.Group.GetGroupAsync(2)).Item!.Guid;
        Assert.Equal(2, (await Api.BankAccount.ListBankAccountsAsync(null, stockholm).GetPageAsync()).TotalCount);
        // When an id is given, an empty Guid is ignored, so group 3 still gives three accounts.
        Assert.Equal(3, (await Api.BankAccount.ListBankAccountsAsync(3, Guid.Empty).GetPageAsync()).TotalCount);
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.ApiKey.DeleteApiKeyAsync(0)).StatusCode);
        // FirstAsync reads the first result of the paged stream. With neither an id nor a Guid, or
        // with only an empty Guid, that result is BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.BankAccount.ListBankAccountsAsync(null, null).FirstAsync()).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.BankAccount.ListBankAccountsAsync(null, Guid.Empty).FirstAsync()).StatusCode);
    }
}
