/*
 * Immutable person with an optional Id; record equality compares the email, phone and address
 * sequences by reference.
 */
using System.Collections.Generic;

namespace SytaZo.Shared.Api.Mandate
{
    public record Contact(int? Id, string Firstname, string Lastname, string IdentityNumber, IEnumerable<Email> Emails, IEnumerable<Phone> Phones, IEnumerable<Address> Addresses);
}
