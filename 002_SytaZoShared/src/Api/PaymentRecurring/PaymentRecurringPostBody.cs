/*
 * Immutable request body combining mandate, details, string tags and multiple-choice generic-field
 * identifiers.
 */
using SytaZo.Shared.Api.General;

namespace SytaZo.Shared.Api.PaymentRecurring
{
    public record PaymentRecurringPostBody(PrMandate Mandate, PrDetails Details, IList<string> Tags, IList<MultipleChoiceIdentifier<string>> GenericFields);
}
