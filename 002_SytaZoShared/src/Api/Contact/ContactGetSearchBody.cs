/*
 * Positional record of contact search criteria with every parameter optional; lists and strings
 * default to null via null-forgiving operator, nullable filters to null, and only OrderByFirstName
 * defaults true.
 */
namespace SytaZo.Shared.Api.Contact;

public record class ContactGetSearchBody(
	IEnumerable<int> ContactIds = null!,
	IEnumerable<int> IgnoreContactIds = null!,
	int? GroupId = null,
	string IdentityNumber = null!,
	string Name = null!,
	string FirstName = null!,
	string LastName = null!,
	string EmailAddress = null!,
	string PhoneNumber = null!,
	bool? IsSmsContactAllowed = null,
	bool? IsPhoneContactAllowed = null,
	bool? IsEmailContactAllowed = null,
	bool OrderByContactId = false,
	bool OrderByFirstName = true,
	bool OrderByLastName = false,
	bool OrderByIdentityNumber = false,
	bool OrderByDescending = false);
