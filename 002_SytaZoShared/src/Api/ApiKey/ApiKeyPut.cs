namespace SytaZo.Shared.Api.ApiKey;

/// <summary>
/// Represents the data sent to the API to update an API key.
/// </summary>
/// <param name="Id">The API key's ID.</param>
/// <param name="Alias">An alias for the key.</param>
/// <param name="Description">A description for the key.</param>
/// <param name="PermissionsToAdd">The permissions to add.</param>
/// <param name="PermissionsToRemove">The permissions to remove.</param>
/// <param name="DeactivateAfterInactiveDays">Sets the number of days after which 
/// the key should be deactivated if it's not used. Sets to null if you don't
/// want any automatic deactivation.</param>
/// <param name="DeactivateIfOwnerDeactivates">Indicates whether this API key 
/// should be deactivated if its owner is deactivated.</param>
/// <remarks>Instantiates an <see cref="ApiKeyPut"/> object.</remarks>
public record ApiKeyPut(int? Id,
    string? Alias,
    string? Description,
    IEnumerable<string> PermissionsToAdd,
    IEnumerable<string> PermissionsToRemove,
    int? DeactivateAfterInactiveDays = 30,
    bool DeactivateIfOwnerDeactivates = true);
