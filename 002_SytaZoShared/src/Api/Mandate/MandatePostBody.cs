/*
 * Immutable request body that carries one contact and one bank account.
 */
namespace SytaZo.Shared.Api.Mandate;

public record MandatePostBody(Contact Contact, BankAccount BankAccount);
