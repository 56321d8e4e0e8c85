/*
 * Exchanges a stored refresh token for a new access and refresh token pair and persists them.
 * RefreshAsync clears the shared client's bearer header, posts the refresh token as JSON, and on
 * success sets the new access token as the bearer header and stores both tokens as serialized
 * TokenCookie values in the "token" and "token/refresh" cookies, each with its own expiry.
 * _lastRefresh limits when an Unauthorized answer deletes those cookies.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Security;

namespace SytaZo.Shared.Services.WebApi.Security;

public class RefreshEndpoint
{
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly WebApiService _webApiService;
    private readonly ICookieService _cookieService;
    private readonly JsonSerializerOptions _serializerOptions;
    /// <summary>
    /// Holds the time of the last successful refresh. It starts at DateTime's default, so the first
    /// Unauthorized answer always passes the ten-second check below.
    /// </summary>
    private DateTime _lastRefresh;

    public RefreshEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
    {
        _webApiService = webApiService;
        _httpClient = httpClient;
        _navigationmanager = navigationmanager;
        _cookieService = cookieService;
        _serializerOptions = serializerOptions;
    }

    public async Task<Result<Jwt>> RefreshAsync(TokenCookie refreshToken)
    {
        _httpClient.DefaultRequestHeaders.Authorization = null; // remove access token from request header without triggering a change of the authentication state

        StringContent refreshContent = new StringContent(JsonSerializer.Serialize(new RefreshCredentials(refreshToken.TheToken), _serializerOptions), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync("api/v1/security/Refresh", refreshContent);

        var result = await ResultHandler.HandleResultAsync<Jwt>(response);

        // Both cookies are dropped only if the last success was over ten seconds ago; for example,
        // an Unauthorized answer five seconds after a success keeps the cookies and falls through
        // to the plain failure return.
        if (result.Success == false && result.StatusCode == HttpStatusCode.Unauthorized && _lastRefresh.AddSeconds(10) < DateTime.UtcNow)
        {
            await _cookieService.DeleteCookieAsync("token");
            await _cookieService.DeleteCookieAsync("token/refresh");
            return result;
        }
        if (result.Success == false)
            return result;
        // Updated only on success, which is what the ten-second check measures against.
        _lastRefresh = DateTime.UtcNow;

        TokenCookie accessCookie = new TokenCookie(result.Item.AccessToken, result.Item.AccessTokenExpiresOnUtc);
        TokenCookie refreshCookie = new TokenCookie(result.Item.RefreshToken, result.Item.RefreshTokenExpiresOnUtc);

        // The new token goes on the shared client's default headers, so later requests made
        // through that client carry it.
        _httpClient.DefaultRequestHeaders.Authorization = new("Bearer", result.Item.AccessToken);

        var accessJsonCookie = JsonSerializer.Serialize(accessCookie, _serializerOptions);
        var refreshJson = JsonSerializer.Serialize(refreshCookie, _serializerOptions);

        await _cookieService.SetCookieAsync("token", accessJsonCookie, result.Item.AccessTokenExpiresOnUtc);
        await _cookieService.SetCookieAsync("token/refresh", refreshJson, result.Item.RefreshTokenExpiresOnUtc);

        return result!;
    }
}
/// <summary>
/// Token string plus its expiry, serialized as JSON into a cookie and read back as the input to
/// RefreshAsync.
/// </summary>
public record TokenCookie(string TheToken, DateTime TokenExpiresAt);
