/*
 * Positional record of one bank account; ControlTypeId and UpdateDate may be null.
 */
namespace SytaZo.Shared.Api.BankAccount;

public record class BankAccountDto(
	int Id,
	int TypeId,
	int? ControlTypeId,
	string Name,
	string Number,
	string AutogiroCustomerNumber,
	DateTime InsertDate,
	DateTime? UpdateDate);
