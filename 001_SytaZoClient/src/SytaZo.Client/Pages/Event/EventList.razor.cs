/*
 * Shows a server-paged, sortable and filterable grid of events at /backend/event, built by hand as
 * a render tree instead of Razor markup. The MudDataGrid calls LoadEventListAsync with its current
 * state. That method turns the sort definitions into _orderByRules and reads the group-name search
 * from _stringFilters. It then fetches one page of events, plus the groups and role summaries for
 * just those events, and merges all three into EventGridModel rows through SynthesizeGrid. The
 * grid reference captured during rendering is needed by both OnAfterRenderAsync and
 * UpdateSortValues. The copy button opens a dialog and, if a copy was made, navigates to the new
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SytaZo.Client.Pages.Event.Dialog;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Reports.Event;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.WebApi;


namespace SytaZo.Client.Pages.Event
{
    [Route("/backend/event")]
    public partial class EventList : ComponentBase
    {
        // Services
        [Inject] protected NavigationManager _navigationManager { get; init; }
        /// <summary>
        /// Used only by OpenCopyEvent to show the copy dialog and await its result.
        /// </summary>
        [Inject] protected IDialogService _dialogService { get; init; }
        /// <summary>
        /// Gives access to the Event, Group and Reports endpoints that LoadEventListAsync queries
        /// in sequence for each page.
        /// </summary>
        [Inject] protected WebApiService _webApiService { get; init; }

        #region Component State

            /// <summary>
            /// Set by the component reference capture in BuildRenderTree, so it is null until the
            /// first render has finished; OnAfterRenderAsync and UpdateSortValues both dereference
            /// it.
            /// </summary>
            private MudDataGrid<EventGridModel> _dataGrid;
            /// <summary>
            /// Rows of the page currently shown, replaced wholesale on every load rather than
            /// appended to.
            /// </summary>
            private IList<EventGridModel> _eventList = new List<EventGridModel>();
            /// <summary>
            /// Starts true so the page counts as loading before the first server fetch has run.
            /// </summary>
            private bool _isLoading = true;
            /// <summary>
            /// Total number of events matching the query on the server, not the row count of this
            /// page; the pager needs it to work out the page count.
            /// </summary>
            private int _totalEventCount;
            /// <summary>
            /// Passed to the grid as RowsPerPage and overwritten from the grid state on each load,
            /// so a page size picked in the pager carries into later queries; 25 matches the first
            /// entry of _pageSizeChoices.
            /// </summary>
            private int _pageSize = 25;
            /// <summary>
            /// Page sizes offered by the pager's size selector.
            /// </summary>
            private int[] _pageSizeChoices = { 25, 50, 100, 250 };
                
            /// <summary>
            /// Search text per column key; only "GroupName" is written by the name column's filter
            /// and read back in LoadEventListAsync.
            /// </summary>
            private Dictionary<string, string> _stringFilters = new();
            private Dictionary<string, bool?> _booleanFilters = new();
            /// <summary>
            /// Keys are grid property names mapped to true for each sorted column, plus the special
            /// key "_orderByDecending" holding the sort direction; rebuilt from scratch by
            /// UpdateSortValues on every load.
            /// </summary>
            private Dictionary<string, bool> _orderByRules = new();
            
        #endregion
        
        /// <summary>
        /// The grid's own first data request can come before the reference is captured, so a reload
        /// is forced here once _dataGrid is certainly assigned.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Call base
            await base.OnAfterRenderAsync(firstRender);
            
            // Load again once we get the reference correctly
            if (firstRender)
                await this._dataGrid.ReloadServerData();
        }

        /// <summary>
        /// Server-data callback for the grid: runs one event query and two follow-up queries keyed
        /// on that page's ids, then returns the mapped rows with the server's total count.
        /// </summary>
        public async Task<GridData<EventGridModel>> LoadEventListAsync(GridState<EventGridModel> state)
        {
            // Raised before the first await so anything rendered during the fetch sees the loading
            // state.
            this._isLoading = true;
            
            // Hint: The Yield is also a hack - in this case is necessary to main the async task alive
            await Task.Yield();

            #region Build query

                // Pagination
                var pageNumber = state.Page;
                // Stores the grid's page size so it is both sent to the API and used as the size
                // of the follow-up group query.
                this._pageSize = state.PageSize;
                
                // Sort handling
                this.UpdateSortValues(state);

                // Fetch the string-search filters
                this._stringFilters.TryGetValue("GroupName", out var searchGroupName);
                
                // Fetch the order by directions
                this._orderByRules.TryGetValue("GroupName", out var orderByGroupName);
                // The keys "PublicFrom" and "PublicTo" are the model property names of the two
                // sortable date columns; TryGetValue leaves false when a column is not sorted.
                this._orderByRules.TryGetValue("PublicFrom", out var orderByPublicFromDate);
                // Missing keys simply mean that column is not part of the sort.
                this._orderByRules.TryGetValue("PublicTo", out var orderByPublicToDate);
                // True only when none of the three sortable columns is active, so the server then
                // falls back to ordering by start date; for example, sorting by PublicTo gives
                // false here.
                var orderByDefault = !(orderByGroupName || orderByPublicFromDate || orderByPublicToDate);
                // Defaults to false (ascending) when no sort is active.
                this._orderByRules.TryGetValue("_orderByDecending", out var orderByDescending);

            #endregion

            #region Fetch Event pages
            
                // Fetch the Event page ascync
                var page = await this._webApiService.Event.ListEventsAsync(
                                                                    groupNameContains: searchGroupName,
                                                                    orderByDescending: orderByDescending,
                                                                    orderByGroupName: orderByGroupName,
                                                                    orderByPublishFrom: orderByPublicFromDate,
                                                                    orderByPublishedTo: orderByPublicToDate,
                                                                    orderByStartDate: orderByDefault,
                                                                    page: pageNumber,
                                                                    pageSize: this._pageSize)
                                                       .GetPageAsync();
                // Each event page holds at most _pageSize events, so this set has at most
                // _pageSize distinct group ids and fits into one group page of the same size.
                var relatedGroupIds = page.Items.Select(e => e.GroupId).ToHashSet();
                
                // Find extra data
                var groupPage = await this._webApiService.Group.ListGroupsAsync(groupIds: relatedGroupIds, pageSize: this._pageSize)
                                                               .GetPageAsync();
            
                // Only the ids of the events on this page are summarised, so the report call
                // scales with page size rather than with the total number of events.
                var eventIds = page.Items.Select(e => e.EventId).ToHashSet();
                var summary = await this._webApiService.Reports.GetEventSummaryAsync(eventIds: eventIds);
                
                // Map into the grid models
                this._eventList = this.SynthesizeGrid(page, groupPage, summary);
                // Taken from the event query, not from the mapped list, so paging reflects all
                // matching events on the server.
                this._totalEventCount = page.TotalCount;
            
            #endregion

            // Cleared only after every query and the mapping have completed.
            this._isLoading = false;
            
            // Result
            return new GridData<EventGridModel>()
            {
                Items = this._eventList,
                TotalItems = this._totalEventCount
            };
        }
        
        /// <summary>
        /// Joins each event with its group by GroupId and with its summary by EventId. The output
        /// keeps the event page's order and has one row per event.
        /// </summary>
        private IList<EventGridModel> SynthesizeGrid(SinglePageResult<EventDto> page, SinglePageResult<GroupDto> groupPage, Result<IList<EventSummaryDto>> summary)
        {
            var grid = new List<EventGridModel>();
            foreach (var dto in page.Items)
            {
                // Linear search over the group page for each event; groups and events are both
                // limited to one page, so the lists stay small.
                var group = groupPage.Items.FirstOrDefault(g => g.Id == dto.GroupId);
        
                // Cuts the group's own "/Name" segment off the end of its path: for Path
                // "/club/youth/Cup" and Name "Cup", LastIndexOf("/Cup") is 11, leaving
                // "/club/youth".
                var parentGroupPath = group.Path[..group.Path.LastIndexOf($"/{group.Name}")];
                // Takes the text after the last slash as the parent's name: "/club/youth" gives
                // "youth"; a top-level path such as "/Cup" leaves an empty parent path and an
                // empty name.
                var parentGroupName = parentGroupPath.Substring(parentGroupPath.LastIndexOf('/') + 1);
                
                var participantsCount = 0;
                var leaderCount = 0;
                var standbyCount = 0;
                // An event with no summary keeps all three counts at zero.
                var dtoSummary = summary.Item.Where(a => a.EventId == dto.EventId).FirstOrDefault();

                if (dtoSummary != null)
                {
                    // Each role count is looked up by its type identifier; a role type missing
                    // from the summary yields null through ?. and then 0 through ??.
                    participantsCount = dtoSummary.RoleTypes.Where(a => a.TypeIdentifier == "role_event_participant").FirstOrDefault()?.Count ?? 0;
                    // Leader counts feed the Volunteers column of the grid.
                    leaderCount = dtoSummary.RoleTypes.Where(a => a.TypeIdentifier == "role_event_leader").FirstOrDefault()?.Count ?? 0;
                    standbyCount = dtoSummary.RoleTypes.Where(a => a.TypeIdentifier == "role_event_standby").FirstOrDefault()?.Count ?? 0;
                }


                // A null IsActive is shown as unpublished.
                var gridModel = new EventGridModel(
                    EventId: dto.EventId,
                    GroupId: dto.GroupId,
                    GroupName: group.Name,
                    ParentGroupName: parentGroupName,
                    IsPublished: dto.IsActive ?? false,
                    PublicFrom: dto.PublicFromDate,
                    PublicTo: dto.PublicToDate,

                    Participants: participantsCount,
                    Volunteers: leaderCount,
                    StandBys: standbyCount
                );
            
                // Rows are added in the order the server returned the events, which preserves the
                // server-side sort.
                grid.Add(gridModel);
            }
        
            // Done
            return grid;
        }
        
        /// <summary>
        /// Updates the sort value of the grid.
        /// </summary>
        /// <param name="state"></param>
        private void UpdateSortValues(GridState<EventGridModel> state)
        {
            // Cleared first so a column that is no longer sorted leaves no stale rule behind.
            this._orderByRules.Clear();
            foreach (var sortDef in state.SortDefinitions)
            {
                // Resolves the sort definition to its column so the key is the model property
                // name, such as "GroupName", which LoadEventListAsync then looks up.
                var column = this._dataGrid.GetColumnByPropertyName(sortDef.SortBy);
                this._orderByRules[column.PropertyName] = true;
                // A single shared direction key: with several sort definitions, each one
                // overwrites it, so the direction of the last definition is the one sent.
                this._orderByRules["_orderByDecending"] = sortDef.Descending;
            }
        }

        /// <summary>
        /// Opens the copy dialog for one event and navigates to the copy if the dialog returns a
        /// new id.
        /// </summary>
        public async Task OpenCopyEvent(int eventId, string eventName)
        {
            DialogParameters<EventCopyDialog> dialogParameters = new DialogParameters<EventCopyDialog>();
                
            dialogParameters.Add(x => x.EventId, eventId);
            dialogParameters.Add(x => x.EventName, eventName);

            // Names over 25 characters are cut to 23 plus "...", 26 characters in all; a
            // 30-character name becomes its first 23 characters followed by "...", while names of
            // 24 or 25 characters are shown whole.
            var shortName = eventName.Length > 25 ? eventName.Substring(0, 23) + "..." : eventName;

            var dialogResult = await this._dialogService.ShowAsync<EventCopyDialog>($"Kopiera \"{shortName}\"", dialogParameters);
            // Null when the dialog closes without returning an id.
            var eventCopiedId = await dialogResult.GetReturnValueAsync<int?>();

            // A lifted comparison with null is false, so a cancelled dialog or a non-positive id
            // causes no navigation.
            if(eventCopiedId > 0) {
                this._navigationManager.NavigateTo($"/backend/event/{eventCopiedId}", false);
            }
        }

        #region Layout

            /// <summary>
            /// Sequence numbers are fixed literals and unique across this method and BuildColumns,
            /// which uses 26 to 116 while the pager continues at 117.
            /// </summary>
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                // Page title
                builder.OpenComponent<PageTitle>(0);
                // Sets the browser tab title through the PageTitle component.
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Hantera event")));
                builder.CloseComponent();

                // Header
                builder.OpenComponent<MudStack>(4);
                builder.AddComponentParameter(5, "Row", true);
                builder.AddComponentParameter(6, "AlignItems", AlignItems.Center);
                builder.AddComponentParameter(7, "class", "mb-6 pb-3");
                builder.AddComponentParameter(8, "Style", "border-bottom: 1px solid var(--mud-palette-lines-default);");
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(10);
                    header.AddComponentParameter(11, "Typo", Typo.h4);
                    header.AddComponentParameter(12, "class", "m-0 mr-auto");
                    header.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Hantera event")));
                    header.CloseComponent();
                }));
                builder.CloseComponent();

                // Event grid
                builder.OpenComponent<MudDataGrid<EventGridModel>>(16);
                // Hands LoadEventListAsync to the grid, which calls it for every page, sort or
                // reload request.
                builder.AddComponentParameter(17, "ServerData", new Func<GridState<EventGridModel>, Task<GridData<EventGridModel>>>(this.LoadEventListAsync));
                // Reads the field at render time, so it reflects the page size stored by the last
                // load.
                builder.AddComponentParameter(18, "RowsPerPage", this._pageSize);
                builder.AddComponentParameter(19, "Filterable", true);
                builder.AddComponentParameter(20, "FilterMode", DataGridFilterMode.ColumnFilterRow);
                builder.AddComponentParameter(21, "Bordered", true);
                builder.AddComponentParameter(22, "Striped", true);
                builder.AddComponentParameter(23, "Dense", true);
                builder.AddComponentParameter(24, "Hover", true);
                // Column definitions live in BuildColumns to keep this method readable; its
                // sequence numbers fill the gap between 25 and 117.
                builder.AddAttribute(25, "Columns", (RenderFragment)this.BuildColumns);
                builder.AddAttribute(117, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudDataGridPager<EventGridModel>>(118);
                    pager.AddComponentParameter(119, "PageSizeSelector", true);
                    pager.AddComponentParameter(120, "ShowPageNumber", true);
                    // The size selector offers 25, 50, 100 and 250, and the chosen value comes
                    // back through GridState.PageSize.
                    pager.AddComponentParameter(121, "PageSizeOptions", this._pageSizeChoices);
                    pager.CloseComponent();
                }));
                // Captures the grid instance into _dataGrid once it has been created.
                builder.AddComponentReferenceCapture(122, value => this._dataGrid = (MudDataGrid<EventGridModel>)value);
                builder.CloseComponent();
            }

            /// <summary>
            /// Declares the grid's columns. Only the name and the two publish-date columns are
            /// sortable, matching the three keys LoadEventListAsync reads from _orderByRules.
            /// </summary>
            private void BuildColumns(RenderTreeBuilder columns)
            {
                // Name
                columns.OpenComponent<PropertyColumn<EventGridModel, string>>(26);
                columns.AddComponentParameter(27, "Property", (Expression<Func<EventGridModel, string>>)(x => x.GroupName));
                columns.AddComponentParameter(28, "Title", "Namn");
                columns.AddComponentParameter(29, "Filterable", true);
                columns.AddComponentParameter(30, "Sortable", true);
                columns.AddComponentParameter(31, "StickyLeft", true);
                columns.AddComponentParameter(32, "FilterTemplate", (RenderFragment<FilterContext<EventGridModel>>)(filterContext => filter =>
                {
                    filter.OpenComponent<MudTextField<string>>(33);
                    // The key "GroupName" must match the one LoadEventListAsync reads from
                    // _stringFilters.
                    filter.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, searchValue => this.FilterUpdatedAsync("GroupName", searchValue)));
                    filter.AddComponentParameter(35, "Placeholder", "Sök...");
                    filter.CloseComponent();
                }));
                columns.AddComponentParameter(36, "CellTemplate", (RenderFragment<CellContext<EventGridModel>>)(context => cell =>
                {
                    cell.OpenComponent<MudStack>(37);
                    cell.AddComponentParameter(38, "Row", true);
                    cell.AddComponentParameter(39, "Justify", Justify.FlexStart);
                    cell.AddComponentParameter(40, "AlignItems", AlignItems.Center);
                    cell.AddAttribute(41, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudLink>(42);
                        // Links each name to that event's detail page by EventId.
                        stack.AddComponentParameter(43, "Href", "/backend/event/" + context.Item.EventId.ToString());
                        stack.AddAttribute(44, "ChildContent", (RenderFragment)(link => link.AddContent(45, context.Item.GroupName)));
                        stack.CloseComponent();
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                // Parent group
                columns.OpenComponent<PropertyColumn<EventGridModel, string>>(47);
                columns.AddComponentParameter(48, "Property", (Expression<Func<EventGridModel, string>>)(x => x.ParentGroupName));
                columns.AddComponentParameter(49, "Title", "Tillhör");
                columns.AddComponentParameter(50, "Filterable", false);
                columns.AddComponentParameter(51, "Sortable", false);
                columns.CloseComponent();

                // Published
                columns.OpenComponent<PropertyColumn<EventGridModel, bool>>(53);
                columns.AddComponentParameter(54, "Property", (Expression<Func<EventGridModel, bool>>)(x => x.IsPublished));
                columns.AddComponentParameter(55, "Title", "Publicerad");
                columns.AddComponentParameter(56, "Filterable", false);
                columns.AddComponentParameter(57, "Sortable", false);
                columns.AddComponentParameter(58, "CellTemplate", (RenderFragment<CellContext<EventGridModel>>)(context => cell =>
                {
                    // Published rows get a green check and return early, so only unpublished rows
                    // reach the red cross below.
                    if (context.Item.IsPublished)
                    {
                        cell.OpenComponent<MudIcon>(59);
                        cell.AddComponentParameter(60, "Icon", Icons.Material.Outlined.Check);
                        cell.AddComponentParameter(61, "Color", Color.Success);
                        cell.CloseComponent();
                        return;
                    }

                    cell.OpenComponent<MudIcon>(62);
                    cell.AddComponentParameter(63, "Icon", Icons.Material.Outlined.Close);
                    cell.AddComponentParameter(64, "Color", Color.Error);
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                // Public from
                columns.OpenComponent<PropertyColumn<EventGridModel, DateTime?>>(66);
                columns.AddComponentParameter(67, "Property", (Expression<Func<EventGridModel, DateTime?>>)(x => x.PublicFrom));
                columns.AddComponentParameter(68, "Title", "Publicerad från");
                // Dates render as year-month-day; null dates leave the cell blank.
                columns.AddComponentParameter(69, "Format", "yyyy-MM-dd");
                columns.AddComponentParameter(70, "Filterable", false);
                // Sorting on this column adds a "PublicFrom" rule that LoadEventListAsync sends as
                // orderByPublishFrom.
                columns.AddComponentParameter(71, "Sortable", true);
                columns.CloseComponent();

                // Public to
                columns.OpenComponent<PropertyColumn<EventGridModel, DateTime?>>(73);
                columns.AddComponentParameter(74, "Property", (Expression<Func<EventGridModel, DateTime?>>)(x => x.PublicTo));
                columns.AddComponentParameter(75, "Title", "Publicerad till");
                columns.AddComponentParameter(76, "Format", "yyyy-MM-dd");
                columns.AddComponentParameter(77, "Filterable", false);
                // Sent to the server as orderByPublishedTo through the "PublicTo" key.
                columns.AddComponentParameter(78, "Sortable", true);
                columns.CloseComponent();

                // Participants
                columns.OpenComponent<PropertyColumn<EventGridModel, int>>(80);
                columns.AddComponentParameter(81, "Property", (Expression<Func<EventGridModel, int>>)(x => x.Participants));
                columns.AddComponentParameter(82, "Title", "Deltagare");
                columns.AddComponentParameter(83, "Filterable", false);
                columns.AddComponentParameter(84, "Sortable", false);
                columns.CloseComponent();

                // Volunteers
                columns.OpenComponent<PropertyColumn<EventGridModel, int>>(86);
                // Holds the leader count that SynthesizeGrid derives from the role_event_leader
                // summary.
                columns.AddComponentParameter(87, "Property", (Expression<Func<EventGridModel, int>>)(x => x.Volunteers));
                columns.AddComponentParameter(88, "Title", "Funktionärer");
                columns.AddComponentParameter(89, "Filterable", false);
                columns.AddComponentParameter(90, "Sortable", false);
                columns.CloseComponent();

                // Stand-bys
                columns.OpenComponent<PropertyColumn<EventGridModel, int>>(92);
                columns.AddComponentParameter(93, "Property", (Expression<Func<EventGridModel, int>>)(x => x.StandBys));
                columns.AddComponentParameter(94, "Title", "Reserver");
                columns.AddComponentParameter(95, "Filterable", false);
                columns.AddComponentParameter(96, "Sortable", false);
                columns.CloseComponent();

                // Actions
                columns.OpenComponent<TemplateColumn<EventGridModel>>(98);
                columns.AddComponentParameter(99, "Filterable", false);
                columns.AddComponentParameter(100, "Sortable", false);
                // Pinned to the right edge so the copy button stays visible when the grid scrolls
                // sideways.
                columns.AddComponentParameter(101, "StickyRight", true);
                columns.AddComponentParameter(102, "CellTemplate", (RenderFragment<CellContext<EventGridModel>>)(context => cell =>
                {
                    cell.OpenComponent<MudStack>(103);
                    cell.AddComponentParameter(104, "Row", true);
                    cell.AddComponentParameter(105, "Justify", Justify.Center);
                    cell.AddComponentParameter(106, "AlignItems", AlignItems.Center);
                    cell.AddAttribute(107, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudTooltip>(108);
                        stack.AddComponentParameter(109, "Text", "Kopiera");
                        stack.AddAttribute(110, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudIconButton>(111);
                            // Passes the row's group name as the event name, so the dialog title
                            // and parameter show the group name.
                            tooltip.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.OpenCopyEvent(context.Item.EventId, context.Item.GroupName)));
                            tooltip.AddComponentParameter(113, "Size", Size.Small);
                            tooltip.AddComponentParameter(114, "Icon", Icons.Material.Filled.ContentCopy);
                            tooltip.AddComponentParameter(115, "Color", Color.Primary);
                            tooltip.AddComponentParameter(116, "aria-label", "Kopiera");
                            tooltip.CloseComponent();
                        }));
                        stack.CloseComponent();
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }

        #endregion

        /// <summary>
        /// One grid row: event and group ids, names for display, publish state and window, and the
        /// three role counts.
        /// </summary>
        public record EventGridModel(
            int EventId,
            int GroupId,
            string GroupName,
            string ParentGroupName,
            bool IsPublished,
            DateTime? PublicFrom,
            DateTime? PublicTo,
            int Participants,
            int Volunteers,
            int StandBys);
    }
}
