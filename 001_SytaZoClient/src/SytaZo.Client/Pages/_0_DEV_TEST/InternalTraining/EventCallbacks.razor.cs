/*
 * Renders a counter and a MudSwitch. It keeps local copies of both values and reports each change
 * to the parent through its callback parameters. OnParametersSet reloads the counter from
 * StartValue, and a click adds IncrementBy and raises StartValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace SytaZo.Client.Pages._0_DEV_TEST.InternalTraining
{
    public class EventCallbacks : ComponentBase
    {
        [Parameter, EditorRequired]
        public int StartValue { get; set; }

        [Parameter]
        public int IncrementBy { get; set; } = 1;

        [Parameter]
        public EventCallback<int> StartValueChanged { get; set; }

        [Parameter]
        public EventCallback<bool> ComponentSwitchChanged { get; set; }

        /// <summary>
        /// Working copy of the counter. It is overwritten from StartValue whenever parameters are
        /// set, so increments last only if the parent feeds the new value back.
        /// </summary>
        private int _startvalue;

       private bool _switchValue = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Eventcallbacks</h3>\r\n\r\n");
            builder.OpenElement(1, "p");
            builder.AddContent(2, _startvalue);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenElement(4, "button");
            // Passing this as receiver makes the component re-render after IncrementAsync
            // finishes, which refreshes the paragraph above.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementAsync));
            builder.AddContent(6, "Increment");
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n<br>\r\n");
            builder.OpenComponent<MudSwitch<bool>>(8);
            builder.AddComponentParameter(9, "Value", _switchValue);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<bool>(this, EventCallBackAsync));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            _startvalue = StartValue;
        }

        private async Task IncrementAsync()
        {
            // With StartValue 5 and IncrementBy 1, one click gives 6, which is shown and sent to
            // StartValueChanged.
            _startvalue = _startvalue + IncrementBy;
            await StartValueChanged.InvokeAsync(_startvalue);

        }

        private async Task EventCallBackAsync(bool val)
        {
            // The state is stored before the callback so the next render passes it back as the
            // switch's Value.
            _switchValue = val;
            await ComponentSwitchChanged.InvokeAsync(val);
        }
    }
}
