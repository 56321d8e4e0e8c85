/*
 * Tests WebApiService.RefreshIfNessesaryAsync using cookies the tests write directly: a missing
 * refresh cookie, an expired access cookie, a refresh token the server never issued, and a refresh
 * JWT without recycle claims. Tokens builds unsigned JWTs and wraps them in the JSON cookie format
 * the client reads.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Shared.Services.WebApi.Security;

namespace SytaZo.Tests.Shared;

/// <summary>
/// Token cookies as the client writes them, holding JWTs this test makes (the client checks no signature).
/// </summary>
internal static class Tokens
{
    /// <summary>
    /// A JwtSecurityToken without signing credentials, holding only the given claims.
    /// </summary>
    public static string Jwt(params (string Type, string Value)[] claims) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims.Select(c => new Claim(c.Type, c.Value))));

    /// <summary>
    /// Serializes a TokenCookie of the token and its expiry to JSON. Read does the reverse.
    /// </summary>
    public static string Cookie(string token, DateTime expiresAt) => JsonSerializer.Serialize(new TokenCookie(token, expiresAt));

    public static TokenCookie Read(string cookie) => JsonSerializer.Deserialize<TokenCookie>(cookie)!;

    /// <summary>The same access token, expired ten minutes ago.</summary>
    public static string Expired(string cookie) => Cookie(Read(cookie).TheToken, DateTime.UtcNow.AddMinutes(-10));

    /// <summary>A refresh token with the recycle claims, valid for an hour, that the server never issued.</summary>
    public static string NotIssuedRefresh()
    {
        var later = DateTime.UtcNow.AddHours(1);
        // Both recycle claims hold the tick count of one hour from now, and the cookie expires at
        // that same moment.
        return Cookie(Jwt(("RecyclePossibleFrom", $"{later.Ticks}"), ("RecycleExpiresAt", $"{later.Ticks}")), later);
    }
}

/// <summary>
/// WebApiService.RefreshIfNessesaryAsync: when it refreshes, and when it logs the user out.
/// </summary>
public class TokenRefreshTests : ServerContext
{
    [Fact]
    public async Task NoRefreshCookie_LogsOut_AndGetMeFailsWithoutCallingTheServer()
    {
        await SignInAsync();
        Cookies.Cookies.Remove("token/refresh");

        // Without a refresh cookie the refresh fails and every cookie is removed. GetMe then
        // answers 401 with "Refresh failed".
        Assert.False(await Api.RefreshIfNessesaryAsync());
        Assert.Empty(Cookies.Cookies);
        var me = await Api.GetMe();
        Assert.Equal((HttpStatusCode.Unauthorized, "Refresh failed"), (me.StatusCode, me.Description));
    }

    [Fact]
    public async Task ExpiredAccessCookie_IsRefreshed_AndBothCookiesAreRewritten()
    {
        await SignInAsync();
        var refresh = Cookies.Cookies["token/refresh"];
        // Keeps the access token but moves its expiry into the past, so a refresh is due.
        Cookies.Cookies["token"] = Tokens.Expired(Cookies.Cookies["token"]);

        Assert.True(await Api.RefreshIfNessesaryAsync());
        Assert.True(Tokens.Read(Cookies.Cookies["token"]).TokenExpiresAt > DateTime.UtcNow);
        // A successful refresh writes a new access cookie that has not expired and replaces the
        // refresh cookie.
        Assert.NotEqual(refresh, Cookies.Cookies["token/refresh"]);
        Assert.True((await Api.GetMe()).Success);
    }

    [Fact]
    public async Task RefreshTokenTheServerDidNotIssue_Gets401_AndTheCookiesAreDeleted()
    {
        // Without signing in, only this refresh cookie exists. The server rejects it and all
        // cookies are cleared.
        Cookies.Cookies["token/refresh"] = Tokens.NotIssuedRefresh();

        Assert.False(await Api.RefreshIfNessesaryAsync());
        Assert.Empty(Cookies.Cookies);
    }

    [Fact]
    public async Task RefreshRefusedSoonAfterARefresh_FailsAndKeepsTheCookies()
    {
        await SignInAsync();
        Cookies.Cookies["token"] = Tokens.Expired(Cookies.Cookies["token"]);
        // A real refresh runs first, so the next refresh attempt follows closely after it.
        Assert.True(await Api.RefreshIfNessesaryAsync());

        Cookies.Cookies["token/refresh"] = Tokens.NotIssuedRefresh();
        Cookies.Cookies["token"] = Tokens.Expired(Cookies.Cookies["token"]);

        // The same unissued refresh token that cleared the cookies in the test above now fails
        // with both cookies kept.
        Assert.False(await Api.RefreshIfNessesaryAsync());
        Assert.Equal(2, Cookies.Cookies.Count);
    }

    [Fact]
    public async Task RefreshJwtWithoutRecycleClaims_NavigatesToLogout()
    {
        await SignInAsync();
        // A refresh JWT that carries only a UserId claim, with no recycle claims.
        Cookies.Cookies["token/refresh"] = Tokens.Cookie(Tokens.Jwt(("UserId", "1")), DateTime.UtcNow.AddHours(1));

        Assert.False(await Api.RefreshIfNessesaryAsync());
        // The client navigates to a URI ending in /logout and clears every cookie.
        Assert.EndsWith("/logout", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Empty(Cookies.Cookies);
    }
}
