/*
 * Tests generic fields: listing a group's fields in sort order, counting fields, reading contacts'
 * field values as text, and loading a generic collection with its fields. The last test checks how
 * invalid arguments are reported.
 */
using System.Net;
using SytaZo.Shared.Api._DtoExtensions;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.WebApi.GenericField;

namespace SytaZo.Tests.Shared;

/// <summary>
/// Generic fields, their values on contacts (read as the grid shows them) and generic collections.
/// </summary>
public class GenericFieldTests : ServerContext
{
    [Fact]
    public async Task Fields_OfAGroupInSortOrder_AndTheirCount()
    {
        await SignInAsync();

        var page = await Api.GenericField.ListGenericFieldsAsync(groupId: 5, roleId: null).GetPageAsync();

        Assert.Equal(["allergier", "tshirt_storlek", "kop_tshirt", "ledarutbildning"], page.Items.Select(f => f.Identifier));
        // The count call takes a role id of 6 and returns one GenericFieldListCount per id asked
        // for.
        Assert.Equal([new GenericFieldListCount(6, 0, 10, 2)], await Api.GenericField.ListGenericFieldsCountAsync(null, 6));
    }

    [Fact]
    public async Task ContactValues_InAGroup_ReadAsText()
    {
        await SignInAsync();

        var page = await Api.GenericField.GetContactsGenericFieldsInGroupAsync([4, 7], 5).GetPageAsync();

        // GetFirstNonNullValue turns each stored value into text. The results come field by field
        // in sort order, and a contact with no value for a field is left out.
        Assert.Equal([(4, "Nötter"), (4, "M"), (7, "S"), (4, "Ja"), (7, "Nej")], page.Items.Select(v => (v.ContactId, v.Value.GetFirstNonNullValue())));
        // The single-contact overload for contact 7 counts two values, the same two that contact 7
        // has in the page above.
        Assert.Equal(2, (await Api.GenericField.GetContactsGenericFieldsInGroupAsync(7, 5).GetPageAsync()).TotalCount);
    }

    [Fact]
    public async Task Collection_HoldsItsFields()
    {
        await SignInAsync();

        var collection = (await Api.GenericCollection.GetByIdAsync(1)).Item!;

        Assert.Equal(("evenemang_fragor", 6), (collection.Identifier, collection.GenericFields.Count()));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        // The paged list reports the bad role id as BadRequest on its first page. The count call
        // throws HttpRequestException instead, so callers have to catch it.
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GenericField.ListGenericFieldsAsync(null, 0, null).FirstAsync()).StatusCode);
        await Assert.ThrowsAsync<HttpRequestException>(() => Api.GenericField.ListGenericFieldsCountAsync(null, 0));
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.GenericCollection.GetByIdAsync(0)).StatusCode);
    }
}
