/*
 * Test page that re-renders when ReactiveStateService reports an overlay change, or when the
 * static ReactiveTest.SomethingHappened event delivers a text, which is kept in _somValue.
 * Handlers attach in OnInitializedAsync and detach in Dispose. OpenSpinner sets the overlay on,
 * waits five seconds, then sets it off; ChangeValue raises the static event itself.
 */
using Microsoft.AspNetCore.Components;

namespace SytaZo.Client.Pages._0_DEV_TEST.InternalTraining;

public partial class Disposable2: ComponentBase, IDisposable
{
    [Inject]
    private SytaZo.Shared.Services.GeneralServices.ReactiveStateService _reactiveState { get; set; }

    string _somValue = string.Empty;

    async Task MainLayoutOverLayChanged(bool val)
    {
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        _reactiveState.ShowMainlayoutOverlayChanged += MainLayoutOverLayChanged;
        ReactiveTest.SomethingHappened += ValueChanged;
    }

    async Task OpenSpinner()
    {

        await _reactiveState.ShowMainlayoutOverlayAsync(true);
        await Task.Delay(5000);
        await _reactiveState.ShowMainlayoutOverlayAsync(false);
    }

    async Task ValueChanged(string str)
    {
        _somValue = str;
        await InvokeAsync(StateHasChanged);
    }

    async Task ChangeValue()
    {
        await ReactiveTest.SomethingHappened.Invoke("Sagan om disposables");
    }

    public void Dispose()
    {
        _reactiveState.ShowMainlayoutOverlayChanged -= MainLayoutOverLayChanged;
        // Without this removal, the static event keeps a reference to the disposed page and goes
        // on calling it.
        ReactiveTest.SomethingHappened -= ValueChanged;
    }
}
