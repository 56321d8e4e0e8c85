using System;

namespace SytaZo.Shared.Api.SettingRow
{
    /// <summary>Represents a setting row.</summary>
    public record SettingRowDto(
        int Id,
        int SettingId,
        string Identifier,
        string Setting,
        DateTime? CreatedDate,
        DateTime? UpdateDate,
        int RecordUserId);
}
