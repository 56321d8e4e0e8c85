/*
 * Carries an API key's identity, ownership, usage counters and permission names as a mutable
 * class. Its constructor fills each of the thirteen properties from its matching argument.
 */
using System.Collections.Generic;

namespace SytaZo.Shared.Api.ApiKey;

public class ApiKeyDto
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string? Alias { get; set; }
    public string? Description { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime? LastHitAt { get; set; }
    public int? DeactivateAfterInactiveDays { get; set; }
    public int OwnerUserId { get; set; }
    public int HitCount { get; set; }
    public int TypeId { get; set; }
    public bool DeleteIfOwnerGoesByeBye { get; set; }
    public IList<string> Permissions { get; set; }

    /// <summary>
    /// Arguments are copied into the properties one to one; only the permissions argument gets a
    /// substitute value.
    /// </summary>
    public ApiKeyDto(int id,
        string key,
        string? alias,
        string? description,
        DateTime createdAt,
        DateTime? updatedAt,
        DateTime? lastHitAt,
        int? deactivateAfterInactiveDays,
        int ownerUserId,
        int hitCount,
        int typeId,
        bool deleteIfOwnerGoesByeBye,
        IList<string>? permissions)
    {
        Key = key;
        Alias = alias;
        Description = description;
        CreatedAt = createdAt;
        UpdatedAt = updatedAt;
        LastHitAt = lastHitAt;
        DeactivateAfterInactiveDays = deactivateAfterInactiveDays;
        OwnerUserId = ownerUserId;
        HitCount = hitCount;
        TypeId = typeId;
        DeleteIfOwnerGoesByeBye = deleteIfOwnerGoesByeBye;
        Id = id;
        // A null permissions argument becomes a new empty list, so code reading Permissions right
        // after construction can enumerate it or add to it without a null check.
        Permissions = permissions ?? new List<string>();
    }
}
