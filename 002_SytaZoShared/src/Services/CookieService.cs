/*
 * Reads, writes and expires browser cookies for a Blazor app by having IJSRuntime evaluate
 * JavaScript against document.cookie. Writes build a full cookie string and pass it to the private
 * SetCookie helper. Reads fetch the whole cookie string and pick one entry by name.
 */
using System;
using System.Text.Json;
using System.Web;
using Microsoft.JSInterop;
using System.Linq;
using System.Threading.Tasks;

namespace SytaZo.Shared.Services
{
    public class CookieService : ICookieService
    {
        private readonly IJSRuntime _jsRuntime;

        public CookieService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task SetCookieAsync(string key, string value, DateTime? expiresAt = null, bool httpOnly = false)
        {
            // Key and value are escaped for a JavaScript string literal because they end up inside
            // the double-quoted string that SetCookie evaluates.
            key = HttpUtility.JavaScriptStringEncode(key);
            value = HttpUtility.JavaScriptStringEncode(value);
            // The "R" format gives an RFC 1123 date ending in GMT; with no expiry the attribute is
            // written with an empty value.
            var expires = expiresAt?.ToUniversalTime().ToString("R") ?? "";
            var cookieString = $"{key}={value}; expires={expires}; path=/; Secure";

            if (httpOnly)
            {
                cookieString += "; HttpOnly";
            }

            await SetCookie(cookieString);
        }

        public async Task<string> GetCookieAsync(string key, string defaultValue = "")
        {
            var cookies = await GetCookie();
            if (string.IsNullOrEmpty(cookies))
                return defaultValue;

            // Entries are split on ';' and each name is trimmed and compared ignoring case, so "
            // Token=x" matches the key "token". Entries with no '=' or with '=' as the first
            // character are skipped.
            var targetCookie = cookies.Split(';')
                                      .FirstOrDefault(c => !string.IsNullOrEmpty(c) && c.IndexOf('=') > 0 &&
                                                      c.Substring(0, c.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase));

            // Everything after the first '=' is returned as is, so "a=b=c" for key "a" gives
            // "b=c".
            return targetCookie is not null ? targetCookie.Substring(targetCookie.IndexOf('=') + 1) : defaultValue;
        }

        public async Task DeleteCookieAsync(string key)
        {
            // Deletes by rewriting the cookie with max-age=0 on path "/", the same path
            // SetCookieAsync uses.
            await _jsRuntime.InvokeVoidAsync("eval", $"document.cookie = \"{HttpUtility.JavaScriptStringEncode(key)}=Doe; max-age=0; path=/\"");
        }

        private async Task SetCookie(string value)
        {
            await _jsRuntime.InvokeVoidAsync("eval", $"document.cookie = \"{value}\"");
        }

        private async Task<string> GetCookie()
        {
            try
            {
                // Any interop failure becomes an empty string, which GetCookieAsync treats as no
                // cookies and answers with the default value.
                return await _jsRuntime.InvokeAsync<string>("eval", $"document.cookie");
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
