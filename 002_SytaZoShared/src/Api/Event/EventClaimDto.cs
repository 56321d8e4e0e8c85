/*
 * Immutable record of one claim with its contact, role, confirmation, amounts due, paid and
 * remaining, and payment details.
 */
namespace SytaZo.Shared.Api.Event;

public record EventClaimDto(
    int ClaimId,
    int ContactId,
    bool IsConfirmed,
    bool IsPaid,
    string RoleName,
    int? PriceRangeId,
    decimal Total,
    decimal Paid,
    decimal Remaining,
    DateTime? PaymentDate,
    string? PaymentType,
    string? Ocr,
    string? BankAccount
);
