/*
 * Gift receiver record linking a contact and product order to a delivery method, an optional
 * delivery date and contact details.
 */
namespace SytaZo.Shared.Api.GiftCard
{
    public record GoTemplateReceiver(
            int ContactId,
            string ProductOrderId,
            GoGiftDeliveryMethod DeliveryMethod,
            System.DateTime? DeliveryDate,
            string Name,
            string EmailAddress,
            string PhoneNumber
        );
}
