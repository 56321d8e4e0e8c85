/*
 * Holds a count with optional group, role and type identifiers.
 */
namespace SytaZo.Shared.Services.WebApi.GenericField;

public record GenericFieldListCount(int? GroupId, int? RoleId, int? TypeId, int Count);
