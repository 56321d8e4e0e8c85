/*
 * Tests sign-in and the security endpoints through the client's cookie jar: basic login and the
 * token cookies it writes, BankId order polling and login, the limited token for settings and
 * active functions, password reset links, and ping. UserService reads the signed-in user from the
 * token claims, and GetMe must agree with it.
 */
using System.Net;
using SytaZo.Shared.Api.Security;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.UserSv;
using Microsoft.Extensions.DependencyInjection;

namespace SytaZo.Tests.Shared;

public class SecurityTests : ServerContext
{
    [Fact]
    public async Task BasicLogin_WritesTheTokenCookies_AndTheUserIsReadFromTheClaims()
    {
        await SignInAsync();

        // Signing in writes both the access cookie and the refresh cookie.
        Assert.Contains("token", Cookies.Cookies.Keys);
        Assert.Contains("token/refresh", Cookies.Cookies.Keys);
        var user = await Services.GetRequiredService<UserService>().User();
        Assert.Equal("admin", user!.UserName);
        var me = await Api.GetMe();
        Assert.True(me.Success);
        Assert.Equal(user.UserId, me.Item!.UserId);
    }

    [Fact]
    public async Task BankId_StatusIsPolledUntilItNamesTheUsers_ThenLoginSignsIn()
    {
        var bankId = Api.AuthBankId;
        // Starts a BankId order without signing in. The order's Reference then ties together the
        // QR data, the status polls and the login.
        var order = (await bankId.StartOrderAsync("19750515-6619")).Item!;
        Assert.Equal(120, (await bankId.GetQrCodeDatasAsync(order.Reference)).Item!.Count);

        IList<SlimUser>? users = null;
        // Status has no Item until it can name the users, so the loop polls at most 10 times and
        // stops at the first non-null list.
        for (var polls = 0; users == null && polls < 10; polls++)
            users = (await bankId.GetStatusAsync(order.Reference)).Item;
        var bertil = Assert.Single(users!);
        // Login needs the reference plus the chosen user and contact, since one identity can match
        // several users.
        Assert.True((await bankId.LoginAsync(order.Reference, bertil.UserId, bertil.ContactId)).Success);

        var user = await Services.GetRequiredService<UserService>().User();
        Assert.Equal(("bertil", "BANKID"), (user!.UserName, user.AuthenticationMethod));
    }

    [Fact]
    public async Task Limited_FetchesItsOwnToken_AndReadsSettingsAndActiveFunctions()
    {
        // Without signing in, the limited API gets its own token. That token is the only cookie
        // afterwards, as the next assert checks.
        var row = await Api.Limited.GetByIdentifierAsync("fundraise_settings", "subdomain");

        Assert.Equal("insamling", row.Item!.Setting);
        Assert.Equal(["token/limited"], Cookies.Cookies.Keys);
        var functions = await Api.Limited.GetActiveFunctionsAsync().GetPageAsync();
        Assert.Equal(["event", "fundraise", "mypages", "member", "bankid"], functions.Items.Select(f => f.Identifier));
        var users = Services.GetRequiredService<UserService>();
        // "EVENT" matches the listed "event", so the function check ignores case. "giftcard" is
        // not among the active functions.
        Assert.True(await users.HasFunctionAsync("EVENT"));
        Assert.False(await users.HasFunctionAsync("giftcard"));
    }

    [Fact]
    public async Task PasswordResetLink_IsSentForAKnownEmail_AndRefusedForAnUnknownUser()
    {
        // A known email with an empty user name is enough to send a link. An unknown user name
        // with an empty email gives NotFound.
        Assert.True((await Api.Password.SendPasswordResetLinkAsync(new("", "bertil.berg@hjalpforeningen.example"))).Success);

        var unknown = await Api.Password.SendPasswordResetLinkAsync(new("okand", ""));
        Assert.Equal((false, HttpStatusCode.NotFound), (unknown.Success, unknown.StatusCode));
    }

    [Fact]
    public async Task Ping_AnswersWithoutSigningIn()
    {
        var ping = await Api.Ping();

        Assert.True(ping.Success);
        Assert.StartsWith("pong", ping.Item);
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        // A null user id fails with BadRequest. So does a whitespace user name with a null email.
        var login = await Api.AuthBankId.LoginAsync(Guid.NewGuid(), null, 1);
        Assert.Equal((false, HttpStatusCode.BadRequest), (login.Success, login.StatusCode));

        var reset = await Api.Password.SendPasswordResetLinkAsync(new(" ", null!));
        Assert.Equal((false, HttpStatusCode.BadRequest), (reset.Success, reset.StatusCode));
    }
}
