/*
 * Declares PaymentInterval as an enum with no named members.
 */
namespace SytaZo.Shared.Api.PaymentRecurring;

public enum PaymentInterval;
