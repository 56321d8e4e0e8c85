/*
 * Wraps one value of type T in a record; for reference types that value may be null.
 */
namespace SytaZo.Shared.Api.General;

public record GenericSingleResponse<T>(T? Value);
