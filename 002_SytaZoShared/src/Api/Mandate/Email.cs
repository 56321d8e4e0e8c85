/*
 * Immutable email address, with IsPrimary marking the contact's main one.
 */
namespace SytaZo.Shared.Api.Mandate
{
    public record Email(string Address, bool IsPrimary);
}
