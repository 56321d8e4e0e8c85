/*
 * Builds the signed-in user from the JWT claims in the "token" cookie and serves per-user data
 * from a memory cache private to this service: permissions, admin level, active functions, the
 * user record and the contact record. RePopulateFromCookie builds the TokenUser that User(),
 * GetPermissionsAsync and HasAdminLevel read, while the other getters call the web API. Every
 * cached getter checks the cache, then takes its own one-slot semaphore and checks again, so
 * concurrent first calls fetch only once. LogoutAsync clears this cache before navigating away.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Caching.Memory;
using SytaZo.Shared.Api.Activity;
using SytaZo.Shared.Api.Function;
using SytaZo.Shared.Api.User;
using SytaZo.Shared.Api.Contact;
using SytaZo.Shared.Api;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.WebApi;
using SytaZo.Shared.Services.WebApi.Security;
using System.IdentityModel.Tokens.Jwt;
using System.Text.Json;
using System.Web;
using JsonSerializerOptions = System.Text.Json.JsonSerializerOptions;

namespace SytaZo.Shared.Services.UserSv
{
    public class UserService
    {
        private readonly ICookieService _cookieService;
        /// <summary>
        /// Static, so every new UserService overwrites it for all instances; it is read only when
        /// deserializing the token cookie.
        /// </summary>
        private static JsonSerializerOptions? _serializerOptions;
        private readonly WebApiService _webApiService;
        private TokenUser? _user;
        private readonly NavigationManager _navigationManager;
        /// <summary>
        /// LogoutAsync empties this cache, and each entry carries its own expiry of 10, 15 or 30
        /// minutes.
        /// </summary>
        private readonly IMemoryCache _memoryCache = new MemoryCache(new MemoryCacheOptions()
        {
            ExpirationScanFrequency = TimeSpan.FromMinutes(30)
        });
        private TokenCookie? _currentCookie;
        /// <summary>
        /// Each cached value has its own one-slot semaphore, so filling one cache key never waits
        /// on another.
        /// </summary>
        private readonly SemaphoreSlim _permissionsLock = new(1);
        private readonly SemaphoreSlim _functionsLock = new(1);
        private readonly SemaphoreSlim _userMeLock = new(1);
        private readonly SemaphoreSlim _contactMeLock = new(1);
        private readonly SemaphoreSlim _adminLevelLock = new(1);
        public UserService(ICookieService cookieService, WebApiService webApiService, NavigationManager navigationManager)
        {
            _cookieService = cookieService;
            _serializerOptions = JsonSerializerHelper.DefaultSerializerOptions;
            _webApiService = webApiService;
            _navigationManager = navigationManager;
        }

        /// <summary>
        /// Populates the user from the cookie
        /// </summary>
        /// <returns></returns>
        public async Task<UserService> RePopulateFromCookie()
        {
            if (_currentCookie is not null && _currentCookie.TokenExpiresAt > DateTime.UtcNow)
            {
                return this; // Cookie is still valid, no need to repopulate    
            }

            var cookieVal = await _cookieService.GetCookieAsync("token");
            var refreshCookie = await _cookieService.GetCookieAsync("token/refresh");
            // With neither the access cookie nor the refresh cookie there is nothing to refresh,
            // so an anonymous user is stored. It takes the same argument order as the populated
            // user below, with no roles, zero ids, empty strings and false where that one passes
            // true.
            if (string.IsNullOrWhiteSpace(cookieVal) && string.IsNullOrWhiteSpace(refreshCookie))
            {
                _user = new TokenUser([], 0, string.Empty, 0, false, 0, string.Empty);
                return this;
            }

            // Only the refresh cookie is present: a refresh is requested through the web API and
            // the access cookie is read again. If it is still empty, the anonymous user is stored.
            if (string.IsNullOrWhiteSpace(cookieVal))
            {
                await _webApiService.RefreshIfNessesaryAsync();
                cookieVal = await _cookieService.GetCookieAsync("token");
                if (string.IsNullOrWhiteSpace(cookieVal))
                {
                    _user = new TokenUser([], 0, string.Empty, 0, false, 0, string.Empty);
                    return this;
                }
            }

            // The cookie holds JSON whose TheToken property is the raw JWT, and ReadJwtToken
            // decodes its claims.
            var tokenCookie = JsonSerializer.Deserialize<TokenCookie>(cookieVal, options: _serializerOptions);
            var jwtHandler = new JwtSecurityTokenHandler();
            var jwt = jwtHandler.ReadJwtToken(tokenCookie!.TheToken);
            
            // First and Int32.Parse throw when UserName, AuthMethod, UserId, ContactId or ClientId
            // is missing or not numeric, so a malformed token fails this call instead of yielding
            // a partial user. ClientId is parsed but not passed to TokenUser.
            var userName = jwt.Claims.First(c => c.Type == "UserName").Value;
            var authMethod = jwt.Claims.First(c => c.Type == "AuthMethod").Value;
            var userId = Int32.Parse(jwt.Claims.First(c => c.Type == "UserId").Value);
            var contactId = Int32.Parse(jwt.Claims.First(c => c.Type == "ContactId").Value);
            var clientId = Int32.Parse(jwt.Claims.First(c => c.Type == "ClientId").Value);
            // Every "role" claim becomes a permission in lowercase, e.g. "Admin.Read" is stored as
            // "admin.read".
            IList<string> claimItems =
                jwt.Claims.Where(c => c.Type == "role").Select(c => c.Value.ToLower()).ToList();
            // AdminLevel is optional and defaults to 0 when the claim is absent; a claim that is
            // present but not numeric still throws.
            var adminLevel = int.Parse(jwt.Claims.FirstOrDefault(c => c.Type == "AdminLevel")?.Value ?? "0");
            _user = new TokenUser(claimItems.AsReadOnly(), adminLevel, authMethod, contactId, true, userId, userName);
            return this;
        }

        public async Task LogoutAsync(bool isBriveDorFullyRunning)
        {
            // The field is always created as a MemoryCache, so Clear drops every entry and the
            // getters fetch again on their next call.
            if (_memoryCache is MemoryCache memCache)
                memCache.Clear();

            
            // When the flag is true, this method deletes no cookies and only navigates to /nav
            // with /Account/LogOut as the _u query value. Otherwise it deletes both token cookies
            // itself and goes to /loginnew.
            if (isBriveDorFullyRunning) {
                _navigationManager.NavigateTo("/nav?_u=/Account/LogOut", replace: false);
            } else {
                await  _cookieService.DeleteCookieAsync("token");
                await _cookieService.DeleteCookieAsync("token/refresh");
                _navigationManager.NavigateTo("/loginnew", replace: false);
            }
        }
        
        /// <summary>
        /// Each call goes through RePopulateFromCookie, so the cookie check runs before the user is
        /// returned.
        /// </summary>
        public async Task<TokenUser?> User() => (await RePopulateFromCookie())._user;

        /// <summary>
        /// Matching ignores case, so "Admin.Read" matches the lowercased role "admin.read".
        /// </summary>
        public async Task<bool> HasPermission(string permission) => (await GetPermissionsAsync()).Any(p => p.Equals(permission, StringComparison.InvariantCultureIgnoreCase));
        
        public async Task<bool> HasAdminLevel(int adminLevel)
        {
            // Double-checked: the first lookup skips the lock on a hit, and the second, inside the
            // lock, keeps a waiter from reading the user again after another caller has already
            // cached the level.
            if (!_memoryCache.TryGetValue("_adminLevel_", out int? cachedAdminLevel))
            {
                await _adminLevelLock.WaitAsync();
                try
                {
                    if (!_memoryCache.TryGetValue("_adminLevel_", out cachedAdminLevel))
                    {
                        var user = await User();
                        // User() may return the anonymous user, whose level 0 is then cached for
                        // 15 minutes like any other.
                        cachedAdminLevel = user!.AdminLevel;
                        _memoryCache.Set("_adminLevel_", cachedAdminLevel,
                            TimeSpan.FromMinutes(15)); // Cache for 15 minutes
                    }
                }
                finally
                {
                    _adminLevelLock.Release();
                }
            }

            // A lifted comparison: e.g. a cached level 2 with adminLevel 3 gives false, and a null
            // level gives false for any argument.
            return cachedAdminLevel >= adminLevel;
        }

        /// <summary>
        /// Checks if the user has a specific function based on the function identifier.
        /// NOTE: This will only return true if this user has been set up as a function provider where the function is active!
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public async Task<bool> HasFunctionAsync(string identifier)
        {
            // Same double-checked pattern as HasAdminLevel, under the key "_functions_" with a
            // 30-minute expiry.
            if (!_memoryCache.TryGetValue("_functions_", out IList<FunctionDto>? functions))
            {
                await _functionsLock.WaitAsync();
                try
                {
                    if (!_memoryCache.TryGetValue("_functions_", out functions))
                    {
                        var function = await _webApiService.Limited.GetActiveFunctionsAsync().GetPageAsync();
                        // An empty result returns before anything is cached, so each later call
                        // repeats the API request; the finally block still releases the lock.
                        if (function.TotalCount == 0)
                            return false; // if no functions found, we assume user have no access.
                        functions = function.Items;
                        _memoryCache.Set("_functions_", function.Items,
                            TimeSpan.FromMinutes(30)); // Cache for 30 minutes
                    }
                }
                finally
                {
                    _functionsLock.Release();
                }
            }

            // A cached entry that is itself null becomes an empty list, which makes the check
            // false.
            functions ??= [];
            // Identifiers are compared ignoring case.
            return functions.Any(f => f.Identifier.Equals(identifier, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Gets the current user's information, caching it for future requests.
        /// </summary>
        /// <returns></returns>
        public async Task<User?> GetMeAsync()
        {
            // A failed or empty API result returns null without caching, so the next call tries
            // the API again. Only a user that was found is cached, for 15 minutes, and the early
            // returns still release the lock through finally.
            if (!_memoryCache.TryGetValue("_me_", out User? user))
            {
                await _userMeLock.WaitAsync();
                try
                {
                    if (_memoryCache.TryGetValue("_me_", out user))
                    {
                        return user; // Return cached user if available
                    }
                    var result = await _webApiService.GetMe();
                    if (!result.Success || result.Item is null)
                    {
                        return null; // Handle case where user is not found or an error occurs
                    }
                    user = result.Item;
                    _memoryCache.Set("_me_", user,
                        TimeSpan.FromMinutes(15)); // Cache for 15 minutes
                }
                finally
                {
                    _userMeLock.Release();
                }
            }
            return user;
        }

        /// <summary>
        /// Works like GetMeAsync for the contact record, with its own key and semaphore.
        /// </summary>
        public async Task<ContactDto?> GetMeContactAsync()
        {
            if (!_memoryCache.TryGetValue("_me_contact_", out ContactDto? contactDto))
            {
                await _contactMeLock.WaitAsync();
                try
                {
                    if (_memoryCache.TryGetValue("_me_contact_", out contactDto))
                    {
                        return contactDto; // Return cached user if available
                    }
                    var result = await _webApiService.Contact.MeAsync();
                    if (!result.Success || result.Item is null)
                    {
                        return null; // Handle case where user is not found or an error occurs
                    }
                    contactDto = result.Item;
                    _memoryCache.Set("_me_contact_", contactDto,
                        TimeSpan.FromMinutes(15)); // Cache for 15 minutes
                }
                finally
                {
                    _contactMeLock.Release();
                }
            }
            return contactDto;
        }
        
        /// <summary>
        /// Gets the permissions of the user from the cooki, caching it for future requests.
        /// </summary>
        /// <returns></returns>
        public async Task<IReadOnlyCollection<string>> GetPermissionsAsync()
        {
            // Permissions are cached for 10 minutes and the admin level for 15, so the two can
            // come from different TokenUser instances for up to five minutes.
            if (!_memoryCache.TryGetValue("_tokenPermissions_", out IReadOnlyCollection<string>? cachedPermissions))
            {
                await _permissionsLock.WaitAsync();
                try
                {
                    if (!_memoryCache.TryGetValue("_tokenPermissions_", out cachedPermissions))
                    {
                        var user = await User();
                        var permissions = user!.Permissions; 
                        cachedPermissions = permissions;
                        _memoryCache.Set("_tokenPermissions_", permissions,
                            TimeSpan.FromMinutes(10)); // Cache for 10 minutes
                    }
                }
                finally
                {
                    _permissionsLock.Release();
                }
            }
            // A null cached value becomes an empty collection, so HasPermission returns false
            // instead of throwing.
            return cachedPermissions ?? [];
        }
    }
}
