/*
 * Immutable phone number with a free-text Type and a primary flag.
 */
namespace SytaZo.Shared.Api.Mandate
{
    public record Phone(string Number, string Type, bool IsPrimary);
}
