/*
 * Shows a large MudDialog with three text fields that get their values from the parameters, plus
 * Cancel and Ok buttons that close the cascaded dialog instance. The fields receive `Value`
 * without a change callback, so edits are not written back to the parameters. The caller gets
 * `Ok(true)` or `Cancel()` and nothing more.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using SytaZo.Shared.Api.General;

namespace SytaZo.Client.Components.Dialogs;

public class ExampleDialog : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddComponentParameter(1, "ContentStyle", "width: 90vw; height: 90vh;");
        __builder.AddAttribute(2, "DialogContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<MudPaper>(3);
            // Sizes are passed as plain strings to `MudPaper`, as given.
            __builder2.AddComponentParameter(4, "Height", "100");
            __builder2.AddComponentParameter(5, "MinWidth", "70");
            __builder2.AddComponentParameter(6, "Width", "70");
            __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.OpenComponent<MudTextField<string>>(8);
                    __builder3.AddComponentParameter(9, "Value", SomeParameter1);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(10, "\r\n            ");
                    __builder3.OpenComponent<MudTextField<bool>>(11);
                    __builder3.AddComponentParameter(12, "Value", SomeParameter2);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(13, "\r\n            ");
                    // `IdDto` is shown through a generic text field, so the text comes from how
                    // MudBlazor converts that type.
                    __builder3.OpenComponent<MudTextField<IdDto>>(14);
                    __builder3.AddComponentParameter(15, "Value", SomeParameter3);
                    __builder3.CloseComponent();
                }
            ));
            __builder2.CloseComponent();
        }
    ));
        __builder.AddAttribute(16, "DialogActions", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<MudButton>(17);
            __builder2.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            __builder2.AddAttribute(19, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.AddContent(20, "Cancel");
                }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(21, "\r\n        ");
            __builder2.OpenComponent<MudButton>(22);
            __builder2.AddComponentParameter(23, "Color", Color.Primary);
            __builder2.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            __builder2.AddAttribute(25, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.AddContent(26, "Ok");
                }
            ));
            __builder2.CloseComponent();
        }
    ));
        __builder.CloseComponent();
    }public ExampleDialog() { }
    /// <summary>
    /// Supplied by the MudBlazor dialog service when this component is opened as a dialog; it is
    /// null outside that context.
    /// </summary>
    [CascadingParameter]
    MudDialogInstance _dialogInstance { get; set; } = null!;

    [Parameter]
    public string SomeParameter1 { get; set; } = null!;
    [Parameter]
    public bool SomeParameter2 { get; set; }
    [Parameter]
    public IdDto SomeParameter3 { get; set; } = null!;

    /// <summary>
    /// Always returns `Ok(true)`, whatever the fields hold.
    /// </summary>
    void Save() => _dialogInstance.Close(DialogResult.Ok(true));
    /// <summary>
    /// Closes with a Cancel result, which callers can tell apart from the Ok result of `Save`.
    /// </summary>
    void Cancel() => _dialogInstance.Close(DialogResult.Cancel());
}
