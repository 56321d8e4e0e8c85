/*
 * Immutable postal address; IsPrimary marks a main address, though nothing here limits how many
 * are marked.
 */
namespace SytaZo.Shared.Api.Mandate
{
    public record Address(string Address1, string Address2, string CoAddres, string Zip, string City, string Country, bool IsPrimary);
}
