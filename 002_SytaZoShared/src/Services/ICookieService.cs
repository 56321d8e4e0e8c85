/*
 * Async cookie operations by key: set, with optional expiry and HttpOnly flag; get, with
 * defaultValue empty unless given; delete.
 */
using System;
using System.Threading.Tasks;

namespace SytaZo.Shared.Services
{
    public interface ICookieService
    {
        Task SetCookieAsync(string key, string value, DateTime? expiresAt = null, bool httpOnly = false);
        Task<string> GetCookieAsync(string key, string defaultValue = "");
        Task DeleteCookieAsync(string key);
    }
}
