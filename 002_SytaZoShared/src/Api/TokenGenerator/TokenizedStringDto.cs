/*
 * Record that holds an identifier and a value, plus an error flag with detail text.
 */
namespace SytaZo.Shared.Api.TokenGenerator;

public record TokenizedStringDto(string Identifier, string Value, bool HasError, string ErrorDetails);
