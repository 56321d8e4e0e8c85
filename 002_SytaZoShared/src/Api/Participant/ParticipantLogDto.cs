/*
 * Participant log entry as returned, with a required timestamp and translated text.
 */
namespace SytaZo.Shared.Api.Participant;

public record ParticipantLogDto(
    int Id,
    int TypeId,
    DateTime TimeStamp,
    string TypeIdentifier,
    string TranslatedText,
    bool IsSetByUser);
