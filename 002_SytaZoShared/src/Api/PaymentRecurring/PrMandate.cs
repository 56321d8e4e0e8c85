/*
 * Pairs a string Id with a mandate post body carried as NewMandate.
 */
using SytaZo.Shared.Api.Mandate;

namespace SytaZo.Shared.Api.PaymentRecurring;
public record PrMandate(string Id, MandatePostBody NewMandate);
