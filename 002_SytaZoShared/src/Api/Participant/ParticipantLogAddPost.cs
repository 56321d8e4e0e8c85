/*
 * Participant log entry to add for a contact; Activity uses the slim identifier type, while
 * TimeStamp and QrCodeData may be null.
 */
using SytaZo.Shared.Api.General;

namespace SytaZo.Shared.Api.Participant;

public record ParticipantLogAddPost(
    int ContactId,
    MultipleChoiceIdentifierSlim Activity,
    MultipleChoiceIdentifier<object> Role,
    MultipleChoiceIdentifier<object> Group,
    MultipleChoiceIdentifier<object> Type,
    DateTime? TimeStamp,
    string? QrCodeData,
    bool IsSetByUser);
