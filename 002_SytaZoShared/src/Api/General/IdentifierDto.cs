/*
 * Pairs a string identifier with an optional resource URL, compared by value as a record.
 */
namespace SytaZo.Shared.Api.General;

public record IdentifierDto(string Identifier, Uri? ResourceUrl);
