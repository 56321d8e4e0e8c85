/*
 * Renders the Blazor page at /FileExports, whose only output is a PageTitle component that sets
 * the document title text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SytaZo.Client.Pages;

[Route("/FileExports")]
public class FileExports : ComponentBase
{
    [Inject]
    protected NavigationManager NavigationManager { get; init; } = null!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        // Sequence numbers 0–2 identify each frame during render diffing, so keep them constant;
        // the lambda supplies PageTitle's child content.
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "Exporterade filer");
        }));
        __builder.CloseComponent();
    }

    private void GoBack()
    {
    }
}
