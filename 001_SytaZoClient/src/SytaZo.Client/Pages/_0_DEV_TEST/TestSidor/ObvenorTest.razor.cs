/*
 * Test page at /TEST/DEV/ObvenorTest whose markup is built by hand in BuildRenderTree: a
 * fixed-size MudPaper with a read-only field showing _dialogWasSaved and a button wired to
 * OpenSimpleDialogAsync. That method opens ExampleDialog titled "Titel", with three preset
 * parameters and Escape-to-close. It awaits the returned value and keeps true only when the dialog
 * returned true, so null or false both give false.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SytaZo.Client.Components.Dialogs;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;

namespace SytaZo.Client.Pages._0_DEV_TEST.TestSidor;

[Route("/TEST/DEV/ObvenorTest")]
public class ObvenorTest : TestBase
{
    [Inject]
    private IDialogService _dialogService { get; init; } = null!;
    [Inject]
    private UserService _userService { get; init; } = null!;
    [Inject]
    private WebApiService _webApiService { get; init; } = null!;
    
    
    private bool _dialogWasSaved;

    private async Task OpenSimpleDialogAsync()
    {
        // Reset before awaiting the dialog, so the flag reads false while the dialog is open.
        _dialogWasSaved = false;
        var dialogOptions = new DialogOptions
        {
            CloseOnEscapeKey = true,
        };
        
        // Each lambda picks an ExampleDialog property by expression, so renaming a parameter
        // breaks compilation instead of passing a value no parameter receives.
        var dialogParameters = new DialogParameters<ExampleDialog>
        {
            { x => x.SomeParameter1, "Ett värde i parameter 1" },
            { x => x.SomeParameter2, true },
            { x => x.SomeParameter3, new IdDto(6, new Uri("https://mudblazor.com/components/MudDialog#usage")) },
        };
        
        // LAGRAR DIALOG VALDATOR VARIABELN (PROPERTY) HÄR
        _dialogWasSaved = await (await _dialogService.ShowAsync<ExampleDialog>("Titel", dialogParameters, dialogOptions)).GetReturnValueAsync<bool?>() == true;

    }

    /// <summary>
    /// The sequence numbers are literals fixed per call site because Blazor's diffing matches
    /// frames by them; they must stay constant and increasing within each builder and must not be
    /// computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    #my-editor-instance-id { /* for a specific editor instance */\r\n        height: 100%;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenComponent<MudPaper>(1);
        builder.AddComponentParameter(2, "Width", "80vw");
        builder.AddComponentParameter(3, "MinWidth", "80vw");
        builder.AddComponentParameter(4, "MinHeight", "70vh");
        builder.AddComponentParameter(5, "Height", "70vh");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenComponent<MudTextField<bool>>(7);
            // Read at render time, so the field shows a new result only after the component
            // renders again.
            paperBuilder.AddComponentParameter(8, "Value", _dialogWasSaved);
            paperBuilder.AddComponentParameter(9, "ReadOnly", true);
            paperBuilder.CloseComponent();

            paperBuilder.OpenComponent<MudButton>(11);
            paperBuilder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSimpleDialogAsync));
            paperBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(14, "Öppna en simpel dialog");
            }));
            paperBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
