/*
 * Immutable record naming a payment by id and method, with an optional voucher id.
 */
namespace SytaZo.Shared.Api.GiftCard
{
    public record GoPayment(
        string Id,
        string PaymentMethod,
        string? VoucherId
        );
}
