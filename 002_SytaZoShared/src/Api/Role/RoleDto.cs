/*
 * Describes a role; translation ids stay out of JSON, while the translated texts are settable
 * after construction.
 */
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Role;

public record RoleDto(
	int Id,
	int TypeId,
	int RecordUserId,
	string Identifier,
	DateTime InsertDate,
	DateTime? UpdateDate,
	[property: JsonIgnore] int NameTranslationId,
	[property: JsonIgnore] int DescriptionTranslationId)
{
	public string? TranslatedName { get; set; }
	public string? TranslatedDescription { get; set; }
}
