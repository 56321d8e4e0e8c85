/*
 * Record that pairs a token string with a flag saying whether it is valid.
 */
namespace SytaZo.Shared.Api.TokenGenerator;

public record TokenValidationResult(string Token, bool IsValid);
