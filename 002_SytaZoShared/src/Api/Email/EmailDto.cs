/*
 * Holds one email address with its status, bounce flag and insert time; the update time may be
 * null.
 */
namespace SytaZo.Shared.Api.Email;

public record EmailDto(
    int Id,
    int StatusId,
    bool IsBouncing,
    string Address,
    DateTime AddressInsertDate,
    DateTime? AddressUpdateDate,
    int RecordUserId);
