/*
 * Keeps process-wide flags about whether the server responds, and decides where a visitor with no
 * signed-in user should land, based on the first label of the host. The two ping methods call
 * different endpoints on the given HttpClient and cache the result in static state that other code
 * reads later. The redirect method compares that label with subdomain settings fetched through the
 * limited web API. It forces a full page load whenever it navigates, and it returns true exactly
 * when it has started navigation.
 */
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using System;

namespace SytaZo.Client.CS;

public static class StaticValues
{
    /// <summary>
    /// Only CheckIfBriveDorFullyRunning sets this, so it stays false until that method has run
    /// once.
    /// </summary>
    public static bool IsBriveDorFullyRunning { get; private set; }

    public static bool HasRenewedLimitedToken { get; set; }

    /// <summary>
    /// Stores and returns whether the relative path api/v1/ping answered with a 2xx status.
    /// </summary>
    public async static Task<bool> CheckIfBackendIsRunning(HttpClient client)
    {
        // Bare ping api-endepunkt for å se om applikasjonen responderer,
        try
        {
            OnlyTrueIfBackendIsResponding = (await client.GetAsync("api/v1/ping")).IsSuccessStatusCode;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            // Connection failures and timeouts count as not responding; any other exception
            // propagates and leaves the flag as it was.
            OnlyTrueIfBackendIsResponding = false;
        }
        return OnlyTrueIfBackendIsResponding;
    }

    /// <summary>
    /// Same pattern as the backend check, but it calls api/ping and stores the result in
    /// IsBriveDorFullyRunning.
    /// </summary>
    public async static Task<bool> CheckIfBriveDorFullyRunning(HttpClient client)
    {
        try
        {
            IsBriveDorFullyRunning = (await client.GetAsync("api/ping")).IsSuccessStatusCode;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            IsBriveDorFullyRunning = false;
        }
        return IsBriveDorFullyRunning;
    }

    /// <summary>
    /// Written by CheckIfBackendIsRunning and keeps its last value; it is false before the first
    /// check.
    /// </summary>
    public static bool OnlyTrueIfBackendIsResponding;

    public static async Task<bool> RedirectToPublicBaseIfNotBriveDorDomain(NavigationManager navigationManager, UserService userService, WebApiService webApi)
    {
        var uri = new Uri(navigationManager.Uri);
        // First dot-separated label of the host; portal.example.org gives portal, and a host
        // without dots gives the whole host.
        var subdomain = uri.Host.Split('.')[0];
        var isLocalhost = uri.Host.Contains("localhost");

        // Hosts under .mainsite.example never redirect; the check ignores case, and Authority
        // includes any port.
        if(uri.Authority.Contains(".mainsite.example", StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        var me = await userService.GetMeAsync();
        // Localhost and signed-in users stay where they are; the user lookup still runs on every
        // call that gets this far.
        if(isLocalhost || me is not null)
        {
            return false;
        }

        var crowdFundSubDomain = await webApi.Limited.GetByIdentifierAsync("fundraise_settings", "subdomain");
        // If the fundraising subdomain setting can't be read, the visitor falls back to /cause.
        if(!crowdFundSubDomain.Success)
        {
            navigationManager.NavigateTo("/cause", true);
            return true;
        }

        // Only the setting is trimmed, and case is ignored; host GIVE.x.y matches the setting "
        // give ".
        if (subdomain.Equals(crowdFundSubDomain.Item.Setting.Trim(), StringComparison.InvariantCultureIgnoreCase))
        {
            var crowdfundDefaultPath = await webApi.Limited.GetByIdentifierAsync("fundraise_settings", "fundraise_settings_default_path");
            if(!crowdfundDefaultPath.Success)
            {
                navigationManager.NavigateTo("/cause", true);
                return true;
            }

            // Passing true forces the browser to reload from the server instead of routing on the
            // client.
            navigationManager.NavigateTo(crowdfundDefaultPath.Item.Setting, true);
            return true;
        }

        var mypageSubDomain = await webApi.Limited.GetByIdentifierAsync("mypages", "mypages_subdomain");

        // Here the host is not the fundraising subdomain; if the my-pages setting can't be read,
        // the visitor is sent to the my-pages login.
        if(!mypageSubDomain.Success)
        {
            navigationManager.NavigateTo("/pfms/mypages/mypageslogin", true);
            return true;
        }

        // A blank first label never counts as the my-pages subdomain.
        if(!String.IsNullOrWhiteSpace(subdomain) && subdomain.Equals(mypageSubDomain.Item.Setting.Trim(), StringComparison.InvariantCultureIgnoreCase))
        {
            var mypageDefaultPath = await webApi.Limited.GetByIdentifierAsync("mypages", "mypages_default_path");
            if (!mypageDefaultPath.Success)
            {
                navigationManager.NavigateTo("/pfms/mypages/mypageslogin", true);
                return true;
            }

            navigationManager.NavigateTo(mypageDefaultPath.Item.Setting, true);
            return true;
        }

        // Any other host falls back to /cause.
        navigationManager.NavigateTo("/cause", true);
        return true;
    }
}
