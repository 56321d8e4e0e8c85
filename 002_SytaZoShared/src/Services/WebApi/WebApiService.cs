/*
 * Gives the app one entry point to its web API. The constructor makes two named HttpClients based
 * at the app's own URI. It hands the limited client to LimitedToken, Limited and Password, and the
 * main client to every other endpoint, along with navigation, cookie access and the shared JSON
 * options. RefreshIfNessesaryAsync guards authenticated calls, as GetMe shows. It reads the access
 * and refresh tokens from the "token" and "token/refresh" cookies through
 * CheckIfRecyclePossibleAsync, which may already refresh based on claims in the refresh JWT. It
 * then either sets the bearer header, refreshes, or clears the cookies. The two recycle callbacks
 * let callers react to the recycle window during that check.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Services.WebApi.Activity;
using SytaZo.Shared.Services.WebApi.Address;
using SytaZo.Shared.Services.WebApi.ApiKey;
using SytaZo.Shared.Services.WebApi.BankAccount;
using SytaZo.Shared.Services.WebApi.Contact;
using SytaZo.Shared.Services.WebApi.GenericField;
using SytaZo.Shared.Services.WebApi.Logging;
using SytaZo.Shared.Services.WebApi.Member;
using SytaZo.Shared.Services.WebApi.Participant;
using SytaZo.Shared.Services.WebApi.Reports;
using SytaZo.Shared.Services.WebApi.Role;
using SytaZo.Shared.Services.WebApi.Setup;
using SytaZo.Shared.Services.WebApi.Types;
using SytaZo.Shared.Services.WebApi.Logs;
using SytaZo.Shared.Services.WebApi._Limited;
using SytaZo.Shared.Services.WebApi.Security;
using SytaZo.Shared.Api.Security;
using SytaZo.Shared.Api.User;
using System.IdentityModel.Tokens.Jwt;
using System.Text.RegularExpressions;

namespace SytaZo.Shared.Services.WebApi;

public class WebApiService
{
    /// <summary>
    /// Rekjørt når refreshDoesExpire er overskredet
    /// </summary>
    public Func<DateTime, Task>? RecycleExpired;
    /// <summary>
    /// Rekjørt når refreshDoesExpire er overskredet i 15 min
    /// </summary>
    public Func<DateTime, Task>? RecycleAboutToExpire;
    
    /// <summary>
    /// Only this client gets a bearer header in this class, and because every endpoint built on it
    /// shares the instance, a header set here applies to all their requests; the limited client's
    /// headers are never touched here.
    /// </summary>
    readonly HttpClient _httpClient;
    readonly HttpClient _limitedHttpClient;
    readonly NavigationManager _navigationmanager;
    readonly ICookieService _cookieService;
    
    public LimitedTokenEndpoint LimitedToken { get; init; }
    public AuthBasic AuthBasic { get; init; }
    public AuthBankid AuthBankId { get; init; }
    public RefreshEndpoint Refresh { get; init; }
    public SystemLogEndpoint SystemLog { get; init; }
    public LogEndpoint Log { get; init; }
    public LimitedEndpoint Limited { get; init; }
    public PasswordEndpoint Password { get; init; }
    public ApiKeyEndpoint ApiKey { get; init; }
    public BankAccountEndpoint BankAccount { get; init; }
    public GroupEndpoint Group { get; init; }
    public ActivityEndpoint Activity { get; init; }
    public EventEndpoint Event { get; init; }
    public ContactEndpoint Contact { get; init; }
    public TypeEndpoint Type { get; init; }
    public MemberEndpoint Member { get; init; }
    public GenericFieldEndpoint GenericField { get; init; }
    public GenericCollectionEndpoint GenericCollection { get; init; }
    public ParticipantEndpoint Participant { get; init; }
    public PriceRangeEndpoint PriceRange { get; init; }
    public AddressEndpoint Address { get; init; }
    public RoleEndpoint Role { get; init; }
    public ReportEndpoint Reports { get; init; }
    public SettingRowEndpoint SettingRow { get; init; }
    public TokenGeneratorEndpoint TokenGenerator { get; init; }
    public ShortUrlEndpoint ShortUrl { get; init; }
    public SetupEndpoint Setup { get; init; }
    public GiftCardEndpoint GiftCard { get; init; }

    public WebApiService(IHttpClientFactory httpClientFactory, NavigationManager navigationmanager, ICookieService cookieService)
    {
        // The names pick the client configurations registered with the factory.
        _httpClient = httpClientFactory.CreateClient("WebAPI");
        _limitedHttpClient = httpClientFactory.CreateClient("LimitedWebAPI");
        _navigationmanager = navigationmanager;
        // Basing both clients on NavigationManager.BaseUri makes relative paths such as
        // "api/v1/ping" resolve against the app's own origin.
        _httpClient.BaseAddress = new Uri(_navigationmanager.BaseUri);
        _limitedHttpClient.BaseAddress = new Uri(_navigationmanager.BaseUri);
        _cookieService = cookieService;

        // The static _serializerOptions is initialised before any instance constructor runs, so
        // every endpoint gets the same non-null options object.
        LimitedToken = new(this, _limitedHttpClient, _navigationmanager, _cookieService, _serializerOptions);
        AuthBasic = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        AuthBankId = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Refresh = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Limited = new(this, _limitedHttpClient, _navigationmanager, _cookieService, _serializerOptions);
        Password = new(this, _limitedHttpClient, _navigationmanager, _cookieService, _serializerOptions);
        ApiKey = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        BankAccount = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Group = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Event = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Activity = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Contact = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        SystemLog = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Log = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Type = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Member = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        GenericField = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        GenericCollection = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Participant = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        PriceRange = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Address = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Role = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Reports = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        SettingRow = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        TokenGenerator = new(this, _httpClient, _navigationmanager, _cookieService,  _serializerOptions);
        ShortUrl = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        Setup = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
        GiftCard = new(this, _httpClient, _navigationmanager, _cookieService, _serializerOptions);
    }

    /// <summary>
    /// Returns true when a usable access token exists or a refresh succeeds, and false when the
    /// user should count as logged out. The 5-minute margin lets an access token pass until 5
    /// minutes after its stated expiry; e.g. with expiry 10:00 and now 10:04, 10:05 &gt; 10:04
    /// gives true.
    /// </summary>
    public async Task<bool> RefreshIfNessesaryAsync(CancellationToken cancellationToken = default)
    {
        // The returned pair may already be freshly refreshed tokens, not the cookie values.
        var (accessToken, refreshToken) = await CheckIfRecyclePossibleAsync(cancellationToken);

        // Hvis ingen av tokensene finnes så er det på tide å logge ut
        if (accessToken == null && refreshToken == null)
        {
            // Clearing the header and both cookies stops later requests from carrying a dead
            // token.
            _httpClient.DefaultRequestHeaders.Authorization = null;
            await _cookieService.DeleteCookieAsync("token");
            await _cookieService.DeleteCookieAsync("token/refresh");
            return false;
        }
        
        // Sjekker if yet to expire
        if (accessToken != null && accessToken.TokenExpiresAt.AddMinutes(5) > DateTime.UtcNow)
        {
            // The header is set only when none is present; an existing header is left as it is.
            _httpClient.DefaultRequestHeaders.Authorization ??=
                new AuthenticationHeaderValue("Bearer", accessToken.TheToken);
            return true;
        }
        
        // logg ut om refreshToken er utløpt
        if (refreshToken != null && refreshToken.TokenExpiresAt.AddMinutes(5) < DateTime.UtcNow)
            return false;
        
        // Er allerede utløpt token, så refresh era access tokenene.
        var refresh = await Refresh.RefreshAsync(refreshToken);
        
        return refresh.Success;
    }

    /// <summary>
    /// Deserialises both cookies, then reads the recycle window from the refresh JWT's claims. It
    /// fires the status callbacks and refreshes once the window is open. On any path where
    /// refreshing is not possible or fails, it returns the cookie tokens unchanged.
    /// </summary>
    private async Task<(TokenCookie? accessToken, TokenCookie? refreshToken)> CheckIfRecyclePossibleAsync(CancellationToken cancellationToken = default)
    {
        // A missing cookie comes back as "", which the checks below turn into a null token.
        var accessTokenJson = await _cookieService.GetCookieAsync("token", "");
        var refreshTokenJson = await _cookieService.GetCookieAsync("token/refresh", "");

        var accessToken = 
            string.IsNullOrWhiteSpace(accessTokenJson) ? null : 
                JsonSerializer.Deserialize<TokenCookie>(accessTokenJson, _serializerOptions);
        var refreshToken = string.IsNullOrWhiteSpace(refreshTokenJson) ? null :
            JsonSerializer.Deserialize<TokenCookie>(refreshTokenJson, _serializerOptions);
       
        // Logg ut om refresh ikke finnes
        if (refreshToken == null)
            return (null, null);

        // Hent ut claims fra refreshToken
        var handler = new JwtSecurityTokenHandler();
        // ReadJwtToken only decodes the token to read its claims and does no validation; a
        // malformed token makes it throw.
        var token = handler.ReadJwtToken(refreshToken?.TheToken);

        var recyclePossibleFromClaim = token.Claims.FirstOrDefault(c => c.Type == "RecyclePossibleFrom")?.Value;
        var recycleExpiresAtClaim = token.Claims.FirstOrDefault(c => c.Type == "RecycleExpiresAt")?.Value;

        
        // Om claims ikke finnes, der da logget ut
        if(recyclePossibleFromClaim == null || recycleExpiresAtClaim == null)
        {
            // Navigating to /logout without a forced reload, then returning both as null, makes
            // RefreshIfNessesaryAsync clear the cookies and return false.
            _navigationmanager.NavigateTo("/logout", forceLoad: false);
            return (null, null);
        }

        // The claim values are parsed as tick counts, and long.Parse throws on non-numeric text.
        // The resulting DateTime has an unspecified kind and is compared directly with UtcNow, so
        // the ticks are effectively read as UTC.
        var recycleFrom = new DateTime(long.Parse(recyclePossibleFromClaim));
        var recycleExpiresAt = new DateTime(long.Parse(recycleExpiresAtClaim));

        // Update status
        if (RecycleExpired != null && DateTime.UtcNow >= recycleExpiresAt)
        {
            await RecycleExpired(recycleFrom);
            return (accessToken, refreshToken);
        }
        
        // Update status
        if (RecycleAboutToExpire != null && recycleExpiresAt.AddMinutes(-15) < DateTime.UtcNow)
        {
            await RecycleAboutToExpire(recycleExpiresAt);
        }
        
        
        // Sjekk om refresh er tillatt
        if (DateTime.UtcNow < recycleFrom)
            return (accessToken, refreshToken);

        
        // On failure the old pair is returned, and the caller then judges it by its expiry times.
        var refresh = await Refresh.RefreshAsync(refreshToken);
        if (!refresh.Success)
        {
            return (accessToken, refreshToken);
        }
        
        // The new tokens are only returned here; this method does not write them back to the
        // cookies.
        var newAccess = new TokenCookie(refresh.Item.AccessToken, refresh.Item.AccessTokenExpiresOnUtc);
        var newRefresh = new TokenCookie(refresh.Item.RefreshToken, refresh.Item.RefreshTokenExpiresOnUtc);
        
        return (newAccess, newRefresh);
    }


    // Endpoints
    public async Task<Result<User>> GetMe()
    {
        // The refresh gate runs first, so an unauthenticated state fails fast with 401 instead of
        // sending the request.
        var refresh = await RefreshIfNessesaryAsync();
        if(refresh == false) return new (false, null, "Refresh failed", HttpStatusCode.Unauthorized);
        
        return await (await _httpClient.GetAsync("api/v1/user/me")).HandleResultAsync<User>();
    }
    
    /// <summary>
    /// Sends no token check of its own. The body is read before the status check so the server's
    /// text becomes the error message on failure, and both the value and the message on success.
    /// </summary>
    public async Task<Result<string>> Ping()
    {
        var response = await _httpClient.GetAsync("api/v1/ping");
        var txt = await response.Content.ReadAsStringAsync();
        
        if (!response.IsSuccessStatusCode)
        {
            return new(false, null, txt, response.StatusCode);
        }
        else
        {
            return new(true, txt, txt, response.StatusCode);
        }
    }

    
    
    /// <summary>
    /// Case-insensitive matching lets the cookie JSON and API responses map onto properties
    /// regardless of name casing. The one static instance is shared by this class and every
    /// endpoint.
    /// </summary>
    private static JsonSerializerOptions _serializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
}
