/*
 * Immutable API record for one generic field: its collection, the group, role and type ids it is
 * linked to, its translated texts and its display settings.
 */
namespace SytaZo.Shared.Api.GenericField;

public record GenericFieldDto(
    int Id,
    int GenericCollectionId, 
    IEnumerable<int> GroupIds,
    IEnumerable<int> RoleIds,
    IEnumerable<int> TypeIds,
    string Identifier, 
    string TranslatedName,
    string TranslatedDescription,
    bool IsRequired,
    int TemplateLevel,
    string GuiType,
    string TypeIdentifier,
    string DataIdentifier,
    DateTime CreatedDate,
    DateTime? UpdateDate,
    int Sort);
