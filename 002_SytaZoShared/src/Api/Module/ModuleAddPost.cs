/*
 * Immutable input for adding a module, in which only Description may be null.
 */
namespace SytaZo.Shared.Api.Module;

public record ModuleAddPost(
    string Name, 
    string? Description,
    string Identifier,
    bool IsActive);
