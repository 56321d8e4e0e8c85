/*
 * Pairs a delivery method value with an inventory record as one immutable unit.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record GoDeliveryMethod(
    GoGiftDeliveryMethod DeliveryMethod,
    GoInventory Inventory
);
