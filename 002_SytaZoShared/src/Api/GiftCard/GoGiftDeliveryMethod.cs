/*
 * Declares GoGiftDeliveryMethod as an enum with no named members.
 */
namespace SytaZo.Shared.Api.GiftCard;

public enum GoGiftDeliveryMethod;
