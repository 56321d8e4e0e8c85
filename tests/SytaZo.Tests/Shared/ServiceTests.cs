/*
 * Tests the client's small services as AddClientServices registers them in a bUnit context:
 * cookies through the JS runtime, the tiny cache's update callback, the reactive state's
 * listeners, and FluentValueValidator messages. The HTTP handler throws on any request, so each
 * test must run without the network.
 */
using Bunit;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SytaZo.Shared.Services;
using SytaZo.Shared.Services.GeneralServices;
using SytaZo.Shared.Validators;

namespace SytaZo.Tests.Shared;

/// <summary>
/// The client's small services as AddClientDependencies registers them.
/// </summary>
public class ServiceTests : BunitContext
{
    public ServiceTests() => this.AddClientServices(new RecordingHandler(_ => throw new InvalidOperationException("no calls")));

    [Fact]
    public async Task CookieService_SetsReadsAndDeletesThroughDocumentCookie()
    {
        var cookies = Services.GetRequiredService<ICookieService>();
        await cookies.SetCookieAsync("token/limited", """{"TheToken":"a.b.c"}""", DateTime.UtcNow.AddHours(1));
        await cookies.SetCookieAsync("other", "x");

        // Cookie names are matched without regard to case.
        Assert.Equal("""{"TheToken":"a.b.c"}""", await cookies.GetCookieAsync("TOKEN/LIMITED"));
        ((CookieJar)Services.GetRequiredService<IJSRuntime>()).PageFolder = "/backend/event";
        await cookies.DeleteCookieAsync("token/limited");
        // For a missing cookie, GetCookieAsync returns the default passed in. The other cookie is
        // not touched by the delete.
        Assert.Equal("saknas", await cookies.GetCookieAsync("token/limited", "saknas"));
        Assert.Equal("x", await cookies.GetCookieAsync("other"));
    }

    [Fact]
    public async Task TinyCache_ReportsEachUpdateAndRemoval()
    {
        var cache = Services.GetRequiredService<TinyCacheService>();
        var seen = new List<CachedObject>();
        cache.CacheUpdated = o => { seen.Add(o); return Task.CompletedTask; };

        await cache.CacheAsync("event-1", 42);
        await cache.RemoveAsync("event-1");

        // Each CacheAsync and RemoveAsync raises CacheUpdated once. A removal is reported as the
        // key with a null value.
        Assert.Equal([new CachedObject("event-1", 42), new CachedObject("event-1", null!)], seen);
    }

    [Fact]
    public async Task ReactiveState_KeepsTheOverlay_AndCallsTheListeners()
    {
        var state = Services.GetRequiredService<ReactiveStateService>();
        var calls = new List<string>();
        // Called before any listener is set; it must not throw, and nothing is recorded.
        await state.InitiateRefreshOfNavIframe();
        state.ShowMainlayoutOverlayChanged = v => { calls.Add($"overlay {v}"); return Task.CompletedTask; };
        state.RefreshNavIframe = () => { calls.Add("iframe"); return Task.CompletedTask; };

        await state.ShowMainlayoutOverlayAsync(true);
        await state.InitiateRefreshOfNavIframe();

        Assert.True(state.ShowMainlayoutOverlay);
        // The overlay listener receives the new value, and the calls are recorded in the order
        // they were made.
        Assert.Equal(["overlay True", "iframe"], calls);
    }

    [Fact]
    public void FluentValueValidator_GivesTheRuleMessages_AndOneForAMissingValue()
    {
        var name = new FluentValueValidator<string>(x => x.NotEmpty().WithMessage("Eventnamn saknas").Length(3, 100).WithMessage("För kort"));

        Assert.Empty(name.Validation("Höstläger"));
        Assert.Equal(["För kort"], name.Validation("ab"));
        // A null value gives one fixed message instead of running the rules, so the NotEmpty
        // message does not appear. "ab" fails only the length rule.
        Assert.Equal(["Värde saknas"], name.Validation(null!));
    }
}
