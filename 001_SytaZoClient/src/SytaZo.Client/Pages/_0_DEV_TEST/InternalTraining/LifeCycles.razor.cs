/*
 * Counts how many times each lifecycle hook runs on this component instance and prints the six
 * tallies. Each override only increments its own field, and none calls StateHasChanged, so the
 * page shows the values as they stood at the most recent render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace SytaZo.Client.Pages._0_DEV_TEST.InternalTraining
{
    public class LifeCycles : ComponentBase
    {
        /// <summary>
        /// These are per-instance tallies. They start at zero and reset whenever a new instance is
        /// created.
        /// </summary>
        private int OnParameterSetCount;
        private int OnInitializedCount;
        private int OnAfterRenderCount;
        private int OnParameterSetAsyncCount;
        private int OnInitializedAsyncCount;
        private int OnAfterRenderAsyncCount;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>1</h3>\r\n");
            builder.OpenElement(1, "p");
            builder.AddContent(2, "OnInitialized: ");
            builder.AddContent(3, OnInitializedCount);
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n");
            builder.OpenElement(5, "p");
            builder.AddContent(6, "OnInitializedAsync: ");
            builder.AddContent(7, OnInitializedAsyncCount);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n<br>\r\n");
            builder.AddMarkupContent(9, "<h3>2</h3>\r\n");
            builder.OpenElement(10, "p");
            builder.AddContent(11, "ParameterSet: ");
            builder.AddContent(12, OnParameterSetCount);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n");
            builder.OpenElement(14, "p");
            builder.AddContent(15, "ParameterSetAsync: ");
            builder.AddContent(16, OnParameterSetAsyncCount);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n<br>\r\n");
            builder.AddMarkupContent(18, "<h3>3</h3>\r\n");
            // The after-render counters are bumped only after a render completes, so each render
            // shows one less than the true count, starting at 0 on the first render.
            builder.OpenElement(19, "p");
            builder.AddContent(20, "AfterRender: ");
            builder.AddContent(21, OnAfterRenderCount);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n");
            builder.OpenElement(23, "p");
            builder.AddContent(24, "AfterRenderAsync: ");
            builder.AddContent(25, OnAfterRenderAsyncCount);
            builder.CloseElement();
        }

        /// <summary>
        /// This hook runs once per instance, before OnInitializedAsync, so this count stays at 1.
        /// </summary>
        protected override void OnInitialized()
        {
            OnInitializedCount = OnInitializedCount + 1;
        }

        /// <summary>
        /// There is no await here, so the body runs synchronously and returns an already completed
        /// task.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            OnInitializedAsyncCount = OnInitializedAsyncCount + 1;
        }



        /// <summary>
        /// Runs after initialization and again each time the framework sets parameters, so this
        /// count can exceed the initialization counts.
        /// </summary>
        protected override void OnParametersSet()
        {
            OnParameterSetCount = OnParameterSetCount + 1;
        }

        protected override async Task OnParametersSetAsync()
        {
            OnParameterSetAsyncCount = OnParameterSetAsyncCount + 1;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            OnAfterRenderCount = OnAfterRenderCount + 1;
        }

        /// <summary>
        /// firstRender is ignored, so the first render and later renders are counted alike.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            OnAfterRenderAsyncCount = OnAfterRenderAsyncCount + 1;
        }
    }
}
