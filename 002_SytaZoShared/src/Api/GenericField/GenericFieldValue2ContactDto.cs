/*
 * Immutable record that links a contact to one generic field value and nests that value's full
 * data.
 */
namespace SytaZo.Shared.Api.GenericField;

public record GenericFieldValue2ContactDto(
    int ContactId,
    int GenericFieldValueId,
    int? TypeId, 
    DateTime CreatedDate,
    DateTime? UpdateDate,
    GenericFieldValueDto Value);
