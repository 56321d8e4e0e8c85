/*
 * Immutable buyer record combining account details, name, a nested address, email and phone.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record GoBuyer(string AccountId, string AccountType, string Name, GoAddress Address, string Email, string Phone);
