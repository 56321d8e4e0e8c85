/*
 * Carries one event's fields as an immutable positional record, plus two settable translated-text
 * properties that are filled in after the record is constructed.
 */
using System;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Event;

/// <summary>
/// The two translation ids carry JsonIgnore on their generated properties, so System.Text.Json
/// leaves them out of serialized output and does not read them back.
/// </summary>
public record EventDto(int EventId, 
    int GroupId, int TypeId, int? AddressId, string Name, [property: JsonIgnore] int? DescriptionTranslationId, 
    [property: JsonIgnore] int? RegistrationTermsTranslationId, int? ParticipantMax, bool? IsActive,
    Guid? GroupGuid, DateTime? StartDate,
    DateTime? EndDate, DateTime? RegistrationStartDate, DateTime? RegistrationEndDate, 
    DateTime? LastPayDate, DateTime? PublicFromDate, DateTime? PublicToDate)
{
    public string? TranslatedDescription { get; set; }
    public string? TranslatedRegistrationTerms { get; set; }
}
