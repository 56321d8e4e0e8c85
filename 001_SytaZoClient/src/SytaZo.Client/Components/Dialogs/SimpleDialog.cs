/*
 * Renders a MudDialog with a caller-supplied title, body text and two button labels. Submit closes
 * the cascaded dialog instance with `Ok(true)`, and Cancel calls the instance's `Cancel`, so
 * callers only learn which button was pressed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace SytaZo.Client.Components.Dialogs;

public class SimpleDialog : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "TitleContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            // `AddContent` renders `Title` as text, not as markup, and the same holds for
            // `Content` below.
            __builder2.AddContent(2, Title);
        }
    ));
        __builder.AddAttribute(3, "DialogContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.AddContent(4, Content);
        }
    ));
        __builder.AddAttribute(5, "DialogActions", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<MudButton>(6);
            __builder2.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            __builder2.AddAttribute(8, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.AddContent(9, CancelText);
                }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\r\n        ");
            __builder2.OpenComponent<MudButton>(11);
            __builder2.AddComponentParameter(12, "Color", Color.Primary);
            __builder2.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            __builder2.AddAttribute(14, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.AddContent(15, OkText);
                }
            ));
            __builder2.CloseComponent();
        }
    ));
        __builder.CloseComponent();
    }
    public SimpleDialog() { }
    /// <summary>
    /// Cascaded by MudBlazor when the component is shown through its dialog service; the buttons
    /// need it to close.
    /// </summary>
    [CascadingParameter]
    MudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public string Title { get; set; } = null!;

    [Parameter]
    public string Content { get; set; } = null!;

    [Parameter]
    public string OkText { get; set; } = null!;

    [Parameter]
    public string CancelText { get; set; } = null!;

    /// <summary>
    /// The result carries only `true`; no form data comes back to the caller.
    /// </summary>
    void Submit() => MudDialog.Close(DialogResult.Ok(true));
    /// <summary>
    /// Cancels through the instance itself, so the caller receives a cancelled result rather than
    /// `Ok`.
    /// </summary>
    void Cancel() => MudDialog.Cancel();
}
