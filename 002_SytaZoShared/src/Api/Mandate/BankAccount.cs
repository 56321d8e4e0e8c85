/*
 * Immutable bank account joining numbers, a required sign date, an AccountType and a Receiver,
 * compared by value.
 */
using System;
using SytaZo.Shared.Api.Mandate;

namespace SytaZo.Shared.Api.Mandate;

public record BankAccount(string Description, string Bank, string ClearingNumber, string AccountNumber, string Payernumber, DateTime SignDate, AccountType Type, Receiver Receiver);
