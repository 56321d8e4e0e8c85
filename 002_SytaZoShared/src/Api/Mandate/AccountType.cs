/*
 * Immutable account type pairing an optional numeric id with a text identifier.
 */
namespace SytaZo.Shared.Api.Mandate;

public record AccountType(int? TypeId, string Identifier);
