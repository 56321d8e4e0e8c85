/*
 * Pairs a recurring payment's id, group and contact with a mandate post response.
 */
using SytaZo.Shared.Api.Mandate;

namespace SytaZo.Shared.Api.PaymentRecurring;
public record PaymentRecurringPostResponse(int PaymentRecurringId, int GroupId, int ContactId, MandatePostResponse Mandate);
