/*
 * Only Id is required; every other module field here is nullable.
 */
namespace SytaZo.Shared.Api.Module;

public record ModulePatch(
    string Id,
    string? Name,
    string? Description,
    string? Identifier,
    bool? IsActive);
