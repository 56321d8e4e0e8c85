using Bonigi.Common;
using MudBlazor;
using SytaZo.Shared.Api.Activity;
using SytaZo.Shared.Api.User;
using System.Resources;
using System.Net.Http.Json;
using System.Timers;
using SytaZo.Shared.Api;
using SytaZo.Shared.Extensions;

namespace SytaZo.Shared.Services.GeneralServices;

/// <summary>
/// Shares UI state between components through callback delegates.
/// </summary>
public class ReactiveStateService
{
    public bool ShowMainlayoutOverlay { get; private set; }
    /// <summary>
    /// If several handlers are combined into this delegate, only the last one's task is awaited.
    /// </summary>
    public Func<bool, Task>? ShowMainlayoutOverlayChanged;

    public async Task ShowMainlayoutOverlayAsync(bool value)
    {
        // Stored before notifying, so handlers reading the property see the new value.
        ShowMainlayoutOverlay = value;
        if (ShowMainlayoutOverlayChanged != null)
            await ShowMainlayoutOverlayChanged.Invoke(value);
    }

    public Func<Task>? RefreshNavIframe;

    /// <summary>
    /// This makes the navsidebar reload its iframe. Use the function when doing event callbacks from active iframe content.
    /// </summary>
    /// <returns></returns>
    public async Task InitiateRefreshOfNavIframe()
    {
        // Does nothing when no component has registered a handler.
        if (RefreshNavIframe != null)
            await RefreshNavIframe.Invoke();
    }
}
