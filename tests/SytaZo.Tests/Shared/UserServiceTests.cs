/*
 * Drives the client's UserService and PublicUserService against the in-process server from
 * ServerContext, signing in through the real login API and reading the emulated cookie jar. Each
 * test orders sign-in, cookie changes and logout, then checks the resulting user, permissions,
 * navigation and cookies.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Shared.Services;
using SytaZo.Shared.Services.UserSv;

namespace SytaZo.Tests.Shared;

public class UserServiceTests : ServerContext
{
    private UserService Users => Services.GetRequiredService<UserService>();

    [Fact]
    public async Task User_IsReadFromTheTokenClaims_AfterARefreshWhenOnlyTheRefreshCookieIsLeft()
    {
        Assert.False((await Users.User())!.IsAuthenticated);
        await SignInAsync("bertil", "Bertil123!");
        Cookies.Cookies.Remove("token");

        var user = (await Users.User())!;

        // UserId, ContactId and AdminLevel are the server's stored values for bertil, carried in
        // the refreshed token's claims.
        Assert.Equal(("bertil", 2, 2, "BASIC", 1), (user.UserName, user.UserId, user.ContactId, user.AuthenticationMethod, user.AdminLevel));
        Assert.Contains("token", Cookies.Cookies.Keys);
        Assert.True(await Users.HasPermission("EVENT_ADMIN"));
        Assert.False(await Users.HasPermission("system_admin"));
        Assert.True(await Users.HasAdminLevel(1));
        Assert.False(await Users.HasAdminLevel(2));
    }

    [Fact]
    public async Task MeAndPermissions_AreCachedUntilLogout()
    {
        await SignInAsync("bertil", "Bertil123!");
        Assert.Equal("bertil", (await Users.GetMeAsync())!.Username);
        Assert.False(await Users.HasPermission("system_admin"));

        // Signing in as admin without logging out leaves the cached profile and permissions as
        // bertil's; only LogoutAsync clears them.
        await SignInAsync();
        Assert.Equal("bertil", (await Users.GetMeAsync())!.Username);
        Assert.False(await Users.HasPermission("system_admin"));

        await Users.LogoutAsync(true);
        Assert.Equal("admin", (await Users.GetMeAsync())!.Username);
        Assert.True(await Users.HasPermission("system_admin"));
    }

    [Fact]
    public async Task Logout_GoesThroughBriveDorWhenItRuns_OtherwiseDeletesTheCookies()
    {
        await SignInAsync();
        var navigation = Services.GetRequiredService<NavigationManager>();

        // With true the logout navigates to the nav redirect and keeps the cookies. With false it
        // deletes every cookie and sends the browser to /loginnew, so GetMeAsync then returns
        // null.
        await Users.LogoutAsync(true);
        Assert.EndsWith("/nav?_u=/Account/LogOut", navigation.Uri);
        Assert.Contains("token", Cookies.Cookies.Keys);

        await Users.LogoutAsync(false);
        Assert.EndsWith("/loginnew", navigation.Uri);
        Assert.Empty(Cookies.Cookies);
        Assert.Null(await Users.GetMeAsync());
    }

    [Fact]
    public async Task PublicUser_IsReadFromThePublicCookie_OnlyWhenNotSignedIn()
    {
        var publicUsers = Services.GetRequiredService<PublicUserService>();
        Assert.Equal(HttpStatusCode.NotFound, (await publicUsers.GetPublicUserAsync()).StatusCode);

        Cookies.Cookies["token/public"] = Tokens.Cookie(Tokens.Jwt(("UserId", "7"), ("Level", "1"), ("AccessLevel", "mypages")), DateTime.UtcNow.AddHours(1));
        var user = (await publicUsers.GetPublicUserAsync()).Item!;
        Assert.Equal((7, "mypages", "PUBLIC"), (user.UserId, user.UserName, user.AuthenticationMethod));

        // Once a user is signed in, the still-valid public cookie is answered with Conflict.
        await SignInAsync();
        Assert.Equal(HttpStatusCode.Conflict, (await publicUsers.GetPublicUserAsync()).StatusCode);
    }
}
