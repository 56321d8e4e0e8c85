using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using MudBlazor;
using SytaZo.Shared;
using System.Net.Http.Json;
using System.Text.Json;

namespace SytaZo.Client;
public class _Imports : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}
