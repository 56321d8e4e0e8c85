/*
 * Shows a page with two counters whose buttons each add one after five seconds. One button waits
 * with an asynchronous delay and the other blocks its thread with Thread.Sleep. After the async
 * counter passes five, an alert appears above the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SytaZo.Client.Pages._0_DEV_TEST.InternalTraining;

public class AsyncAwait : ComponentBase
{
    int _asyncCounter = 0;
    int _syncCounter = 0;
    bool _showAlert = false;

    /// <summary>
    /// Each click starts its own independent delay, so three quick clicks raise the counter three
    /// times about five seconds later.
    /// </summary>
    private async Task CountAfterFiveSecondsAsync()
    {
        await  Task.Delay(/*millliSeconds*/ 5000);
        _asyncCounter++;

        // The alert first shows after the sixth completed delay and then stays, because nothing
        // resets _showAlert.
        if (_asyncCounter > 5)
        {
            _showAlert = true;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Blocks the calling thread for the full five seconds, and the handler returns only after the
    /// count is raised.
    /// </summary>
    private void CountAfterFiveSeconds()
    {
        Thread.Sleep(/*millliSeconds*/ 5000);
        _syncCounter++;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_showAlert)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(alertBuilder =>
            {
                alertBuilder.AddMarkupContent(3, "Som standard (Enligt Microsoft förslag) så har Async metoder postfixen 'Async'");
            }));
            builder.CloseComponent();
        }

        builder.AddMarkupContent(4, "<h3>AsyncAwait</h3>\r\n");
        builder.OpenElement(5, "p");
        builder.AddContent(6, "Async timer counter: ");
        builder.AddContent(7, _asyncCounter);
        builder.CloseElement();
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CountAfterFiveSecondsAsync));
        builder.AddContent(11, "5sek timer ++");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n\r\n<br>\r\n<br>\r\n");
        builder.OpenElement(13, "p");
        builder.AddContent(14, "Sync timer counter: ");
        builder.AddContent(15, _syncCounter);
        builder.CloseElement();
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CountAfterFiveSeconds));
        builder.AddContent(19, "5sek timer ++");
        builder.CloseElement();
    }
}
