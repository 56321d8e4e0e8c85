/*
 * Wraps a memory cache local to this service instance and, after every set or remove, awaits the
 * optional CacheUpdated subscriber with the key and the value.
 */
using Microsoft.Extensions.Caching.Memory;

namespace SytaZo.Shared.Services.GeneralServices;

public record CachedObject(string CacheIdentifier, object Item);

public class TinyCacheService
{
    private readonly IMemoryCache _memoryCache = new MemoryCache(new MemoryCacheOptions()
    {
        ExpirationScanFrequency = TimeSpan.FromMinutes(60)
    });
    public Func<CachedObject, Task>? CacheUpdated;

    public async Task CacheAsync<T>(string name, T value, TimeSpan? expiresIn = null)
    {
        // Entries expire five minutes after being set unless a duration is given.
        expiresIn ??= TimeSpan.FromMinutes(5);
        _memoryCache.Set(name, value, expiresIn.Value);
        if (CacheUpdated != null)
            await CacheUpdated(new CachedObject(name, value!));
    }

    public async Task RemoveAsync(string name)
    {
        _memoryCache.Remove(name);
        if (CacheUpdated != null)
            await CacheUpdated(new CachedObject(name, null!));
    }

}
