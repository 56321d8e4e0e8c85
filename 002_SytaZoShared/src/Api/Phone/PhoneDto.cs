/*
 * Immutable phone data: number, insert and optional update times, recording user.
 */
namespace SytaZo.Shared.Api.Phone
{
    public record PhoneDto(int Id, string Number, DateTime InsertDate, DateTime? UpdateDate, int RecordUserId);
}
