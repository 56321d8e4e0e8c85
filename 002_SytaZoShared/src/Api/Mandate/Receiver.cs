/*
 * Record holding a receiver's customer number, account number and account type as strings.
 */
namespace SytaZo.Shared.Api.Mandate;
public record Receiver(string CustomerNumber, string AccountNumber, string AccountType);
