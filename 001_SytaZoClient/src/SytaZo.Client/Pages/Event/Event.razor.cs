/*
 * Shows the admin page for a single event, reached by a numeric id in the route, with an optional
 * tab index taken from the query string. On first initialization it loads the event and then that
 * event's group through the web API service, and only after both calls finish does it render
 * content. The render tree is built by hand: a page title, a header with a back button and the
 * group name, and four tab panels that pass the loaded event and group to child components.
 * Selecting a tab writes the index back into the URL, and the settings tab can ask the page to
 * reload its data.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using System;
using System.Threading.Tasks;

namespace SytaZo.Client.Pages.Event
{
    /// <summary>
    /// The int constraint means only numeric ids match this route, and the matched value is bound
    /// to EventId.
    /// </summary>
    [Route("/backend/event/{EventId:int}")]
    public class Event : ComponentBase
    {
        [Parameter]
        public int EventId { get; set; }
        /// <summary>
        /// Bound from the "tab" query parameter; when the query has no tab value the first panel
        /// (index 0) is shown.
        /// </summary>
        [SupplyParameterFromQuery(Name = "tab")]
        public int _selectedTab { get; set; } = 0;
        [Inject] protected NavigationManager _navigationManager { get; init; }
        [Inject] protected UserService _userService { get; init; }
        [Inject] protected WebApiService _webApiService { get; init; }

        public SytaZo.Shared.Api.Event.EventDto _loadedEvent;
        public GroupDto _loadedGroup;

        /// <summary>
        /// Stays false until GetEvent has finished, so the page shows only its title and not the
        /// error message while the requests are still running.
        /// </summary>
        public bool _everythingLoaded = false;

        /// <summary>
        /// Shared inline style for every tab header, letting headers shrink and keeping their text
        /// casing as written.
        /// </summary>
        private const string TabStyle = "min-width: 0; text-transform: none;";

        protected override async Task OnInitializedAsync()
        {
            // The event and group are fetched once here; the empty OnParametersSetAsync below
            // means later parameter changes, such as a new tab query, trigger no new fetch.
            await GetEvent();
            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {

        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Also passed to EventSettings as its OnUpdate callback, so the same method reloads both
        /// records after a change.
        /// </summary>
        private async Task GetEvent()
        {
            var result = await _webApiService.Event.GetEvent(EventId);
            if (result.Success)
            {
                _loadedEvent = result.Item;

                // The group is looked up by the GroupId of the event just loaded, so it is
                // requested only when the event call succeeded.
                var groupResult = await _webApiService.Group.GetGroupAsync(result.Item.GroupId);
                if (groupResult.Success)
                {
                    _loadedGroup = groupResult.Item;
                }
            }
            // Set whether or not the calls succeeded; a failed call leaves the matching field as
            // it was, which is null on first load, and the page then shows the not-found branch.
            _everythingLoaded = true;
        }

        private void GoToEventList()
        {
            _navigationManager.NavigateTo($"/backend/event/", false, false);
        }

        private async Task TabChanged(int index)
        {
            _selectedTab = index;
            // Writing the index into the URL lets a reload or a shared link open the same tab;
            // forceLoad is false, so the route stays in-app and only the query parameter is
            // supplied again.
            _navigationManager.NavigateTo($"/backend/event/{EventId}?tab={_selectedTab}", false, false);
        }

        /// <summary>
        /// Every sequence number is a fixed literal, which Blazor's diffing needs to match elements
        /// between renders, so new elements need new unused numbers rather than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Eventadministration")));
            builder.CloseComponent();

            if (!_everythingLoaded)
            {
                return;
            }

            // Both records are required because the header and the tab panels below read members
            // of the group and pass the event to child components.
            if (_loadedEvent == null || _loadedGroup == null)
            {
                builder.AddMarkupContent(3, "<h1>Eventet kunde inte hittas</h1>\r\n    <img src=\"https://media1.tenor.com/m/mrckFoRJmSkAAAAC/crying-pepe.gif\">");
                return;
            }

            builder.AddMarkupContent(4, "<style>\r\n    .rz-tabview-panel {\r\n        padding-left: 0;\r\n        padding-right: 0;\r\n    }\r\n</style>\r\n\r\n\r\n");

            builder.OpenComponent<MudStack>(5);
            builder.AddComponentParameter(6, "Row", true);
            builder.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(8, "class", "mb-6");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudIconButton>(10);
                header.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToEventList));
                header.AddComponentParameter(12, "Icon", Icons.Material.Outlined.ArrowBack);
                header.AddComponentParameter(13, "Variant", Variant.Filled);
                header.AddComponentParameter(14, "DropShadow", false);
                header.AddComponentParameter(15, "Color", Color.Default);
                header.AddComponentParameter(16, "Size", Size.Small);
                header.AddComponentParameter(17, "aria-label", "Tillbaka");
                header.CloseComponent();

                header.OpenComponent<MudText>(18);
                header.AddComponentParameter(19, "Typo", Typo.h4);
                header.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, _loadedGroup.Name)));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTabs>(22);
            // Callbacks created with this as receiver make the page re-render after TabChanged
            // runs.
            builder.AddComponentParameter(23, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, TabChanged));
            builder.AddComponentParameter(24, "ActivePanelIndex", _selectedTab);
            builder.AddComponentParameter(25, "PanelClass", "mt-6");
            builder.AddComponentParameter(26, "TabHeaderClass", "");
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(28);
                tabs.AddComponentParameter(29, "Text", "Översikt");
                tabs.AddComponentParameter(30, "Style", TabStyle);
                tabs.AddAttribute(31, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<EventOverview>(32);
                    panel.AddComponentParameter(33, "Event", _loadedEvent);
                    panel.AddComponentParameter(34, "Group", _loadedGroup);
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(35);
                tabs.AddComponentParameter(36, "Text", "Kontakter");
                tabs.AddComponentParameter(37, "Style", TabStyle);
                tabs.AddAttribute(38, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<EventContacts>(39);
                    panel.AddComponentParameter(40, "Event", _loadedEvent);
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(41);
                tabs.AddComponentParameter(42, "Text", "Rollinställningar");
                tabs.AddComponentParameter(43, "Style", TabStyle);
                tabs.AddAttribute(44, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<EventRolesList>(45);
                    panel.AddComponentParameter(46, "EventId", EventId);
                    // The roles tab gets plain ids instead of the DTOs, taking the group id from
                    // the loaded group.
                    panel.AddComponentParameter(47, "GroupId", _loadedGroup.Id);
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(48);
                tabs.AddComponentParameter(49, "Text", "Gruppinställningar");
                tabs.AddComponentParameter(50, "Style", TabStyle);
                tabs.AddAttribute(51, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<EventSettings>(52);
                    panel.AddComponentParameter(53, "Event", _loadedEvent);
                    panel.AddComponentParameter(54, "Group", _loadedGroup);
                    // Passing GetEvent here lets the settings panel refresh the event and group,
                    // which then flow into all four tabs on the next render.
                    panel.AddComponentParameter(55, "OnUpdate", EventCallback.Factory.Create<string>(this, GetEvent));
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
