/*
 * Adds, updates and reads an address through Api, and checks that invalid arguments give
 * BadRequest. The update sends only a description and expects every other field to stay as it was
 * added.
 */
using System.Net;
using SytaZo.Shared.Api.Address;

namespace SytaZo.Tests.Shared;

public class AddressTests : ServerContext
{
    [Fact]
    public async Task Added_IsRead_AndUpdateChangesOnlyWhatIsGiven()
    {
        await SignInAsync();

        // Name is passed as an optional named argument; the first positional value is read back
        // later as Address2.
        var id = (await Api.Address.AddAddressAsync(new AddressPost("Sjövägen 3", "Vaxholm", "185 32", "SE", Name: "Båthuset"))).Item!.Id;
        // Only Description is given, so the name, street and city must keep the values that were
        // added.
        Assert.True((await Api.Address.UpdateAddressAsync(new AddressPut(id, Description: "Ingång från sjösidan"))).Success);

        var address = (await Api.Address.GetAddressAsync(id)).Item!;
        Assert.Equal(("Båthuset", "Sjövägen 3", "Vaxholm", "Ingång från sjösidan"), (address.Name, address.Address2, address.City, address.Description));
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        var zero = await Api.Address.GetAddressAsync(0);
        Assert.Equal((HttpStatusCode.BadRequest, "id cannot be <= 0"), (zero.StatusCode, zero.Description));
        // A whitespace-only city fails with BadRequest and an Item whose Id is -1, not a null
        // Item.
        var added = await Api.Address.AddAddressAsync(new AddressPost("Sjövägen 3", " ", "185 32", "SE"));
        Assert.Equal((HttpStatusCode.BadRequest, -1), (added.StatusCode, added.Item!.Id));
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Address.UpdateAddressAsync(new AddressPut(0, Description: "x"))).StatusCode);
    }
}
