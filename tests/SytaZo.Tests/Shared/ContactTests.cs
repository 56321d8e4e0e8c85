/*
 * Reads contacts and members through Api and checks names, groups, field values, search paging and
 * counts against the seeded data. One test signs in as another user to show that MeAsync follows
 * whoever is signed in. The last test does not sign in, because invalid ids fail before a request
 * is made.
 */
using System.Net;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

/// <summary>
/// Contacts and members.
/// </summary>
public class ContactTests : ServerContext
{
    [Fact]
    public async Task Me_IsTheSignedInUsersContact()
    {
        // Signing in with other credentials changes which contact MeAsync returns.
        await SignInAsync("cecilia", "Cecilia123!");

        var me = (await Api.Contact.MeAsync()).Item!;

        Assert.Equal(("Cecilia", "Göteborg"), (me.FirstName, me.Addresses.Single().Address.City));
    }

    [Fact]
    public async Task ById_ReadsTheContact_OrWithAGroupItsFieldValues()
    {
        await SignInAsync();

        // Contact 2 is read with its group roles, and the groups are compared in the order
        // returned.
        var bertil = (await Api.Contact.GetByIdAsync(2)).Item!;

        Assert.Equal(["Sommarläger 2026", "Kurs i första hjälpen"], bertil.Groups2Roles.Select(r => r.Group.Name));
        // With a group given as the second argument, contact 4's field values in group 5 come back
        // as fields 1 to 3.
        var values = await Api.Contact.ListContactGenericFieldsAsync(4, 5).GetPageAsync();
        Assert.Equal([1, 2, 3], values.Items.Select(v => v.Value.GenericFieldId));
    }

    [Fact]
    public async Task Search_FiltersByGroupAndIgnoredContacts_OrderedByFirstName_AndCounts()
    {
        await SignInAsync();

        // Twelve contacts match in total; pageSize 5 returns the first five by first name.
        var page = await Api.Contact.ListContactsAsync(null!, [2, 17], 5, null!, null!, pageSize: 5).GetPageAsync();

        Assert.Equal(12, page.TotalCount);
        Assert.Equal(["David", "Filip", "Greta", "Hassan", "Ida"], page.Items.Select(c => c.FirstName));
        // Searching by one full name matches exactly one contact.
        Assert.Equal(1, await Api.Contact.CountAsync(null!, null!, null, null!, "Maria Rask", null!, null!, null!, null!));
    }

    [Fact]
    public async Task Members_AreListedByGroupAndForAContact()
    {
        await SignInAsync();

        // Asks for group 3's members with paid members included; one member number comes back.
        var paid = await Api.Member.ListMembersAsync(null, null, null, 3, includePaid: true).GetPageAsync();

        Assert.Equal(["2002"], paid.Items.Select(m => m.MemberNumber));
        // Contact 1 has a single membership, which is then checked for its number, group and
        // member type.
        var mine = (await Api.Member.MyMembersAsync(1).GetPageAsync()).Items.Single();
        Assert.Equal(("1001", "Stockholm", "member_ordinary"), (mine.MemberNumber, mine.GroupName, mine.MemberType.Identifier));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Contact.GetByIdAsync(0)).StatusCode);
        // Id 0 makes the first result of the stream BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Contact.ListContactGenericFieldsAsync(0).FirstAsync()).StatusCode);
    }
}
