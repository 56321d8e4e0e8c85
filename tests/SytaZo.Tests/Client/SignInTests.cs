/*
 * Drives the /loginnew page through both sign-in paths, password and BankID, and checks where
 * navigation ends and which cookies are written. Each test starts from LoginPage, which sets the
 * address before rendering so that failures can be told apart by the Uri staying on loginnew.
 * Success is shown by the token cookies and the root address; failure by an alert, an unchanged
 * Uri and an empty cookie store.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Client.Pages;

namespace SytaZo.Tests.Client;

/// <summary>
/// Signing in at /loginnew: user name and password, or BankID with its QR code; the tokens land in the cookies and / follows.
/// </summary>
public class SignInTests : ServerContext
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Navigating first gives the page loginnew as its address, which the failure tests later
    /// expect to be unchanged.
    /// </summary>
    private IRenderedComponent<LoginNew> LoginPage()
    {
        Navigation.NavigateTo("/loginnew");
        return Render<LoginNew>();
    }

    [Fact]
    public void Password_SignsIn_AndOpensTheStart()
    {
        var page = LoginPage();
        // Inputs are picked by position, first user name and then password, so reordering the form
        // fields breaks these tests.
        page.FindAll("input")[0].Change("bertil");
        page.FindAll("input")[1].Change("Bertil123!");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Equal("http://localhost/", Navigation.Uri));
        // Both the access cookie and the refresh cookie must carry the token text the server
        // returns.
        Assert.Contains("TheToken", Cookies.Cookies["token"]);
        Assert.Contains("TheToken", Cookies.Cookies["token/refresh"]);
    }

    [Fact]
    public void WrongPassword_StaysOnThePage_WithAMessage()
    {
        var page = LoginPage();
        page.FindAll("input")[0].Change("bertil");
        page.FindAll("input")[1].Change("fel");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("Inloggningen misslyckades", page.Find(".mud-alert").TextContent));
        Assert.Equal("http://localhost/loginnew", Navigation.Uri);
        // A failed sign-in must write no cookies at all, not merely leave the token ones out.
        Assert.Empty(Cookies.Cookies);
    }

    [Fact]
    public void BankId_ShowsTheQrCode_ThenTheAccounts_AndSignsInWithTheChosenOne()
    {
        var page = LoginPage();
        page.FindAll("button").Single(b => b.TextContent.Contains("BankID")).Click();

        // The QR code appears first, as a PNG data URI, before any accounts are listed.
        var qr = page.WaitForElement("img");
        Assert.StartsWith("data:image/png;base64,", qr.GetAttribute("src"));

        // The longer timeout of 15 seconds covers the BankID flow before the three accounts are
        // listed.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".user-account-info").Count), TimeSpan.FromSeconds(15));
        Assert.Contains("Bertil", page.FindAll(".user-account-info")[1].TextContent);
        // ElementAt(1) picks the second "Logga in" button, which belongs to the second account
        // checked just above.
        page.FindAll("button").Where(b => b.TextContent.Contains("Logga in")).ElementAt(1).Click();

        page.WaitForAssertion(() => Assert.Equal("http://localhost/", Navigation.Uri));
        Assert.Contains("token", Cookies.Cookies.Keys);
    }

    [Fact]
    public void BankId_RefusedAccount_StaysOnThePage_WithTheReason()
    {
        var page = LoginPage();
        page.FindAll("button").Single(b => b.TextContent.Contains("BankID")).Click();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".user-account-info").Count), TimeSpan.FromSeconds(15));

        // Setting IsLocked after the accounts are listed but before one is chosen makes the
        // refusal happen at the choice step, not at the QR step.
        Data.D.Users.Single(u => u.UserName == "bertil").IsLocked = true;
        page.FindAll("button").Where(b => b.TextContent.Contains("Logga in")).ElementAt(1).Click();

        page.WaitForAssertion(() => Assert.Contains("Inloggningen med BankID misslyckades", page.Find(".mud-alert").TextContent));
        Assert.Equal("http://localhost/loginnew", Navigation.Uri);
        Assert.Empty(Cookies.Cookies);
    }
}
