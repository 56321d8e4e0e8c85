/*
 * Gives a recurring payment's amount, currency, description, interval and payment day, with group
 * and role as string multiple-choice identifiers.
 */
using SytaZo.Shared.Api.General;

namespace SytaZo.Shared.Api.PaymentRecurring;
public record PrDetails(decimal Amount, string Description, PaymentInterval PaymentInterval, int PaymentDay, MultipleChoiceIdentifier<string> Group, MultipleChoiceIdentifier<string> Role, string Currency);
