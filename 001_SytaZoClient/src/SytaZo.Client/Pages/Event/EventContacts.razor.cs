/*
 * Shows an event's contacts in a server-paged MudDataGrid, with one toolbar button per role and
 * extra columns for custom field values. After the first render, OnAfterRenderAsync looks up the
 * role type ids and the count for each tab, then sets a flag that LoadDataAsync waits on before it
 * serves the grid. For each grid request, LoadDataAsync turns the grid's sort state into
 * _orderByRules and fetches one page of participants using the stored filters. It then fetches
 * contacts, payment claims, price ranges and custom field values at the same time and merges them
 * into rows in SynthesizeItems. When a custom field column is sorted or filtered, up to 1000 rows
 * are fetched from page 0 and sorted or filtered in memory.
 */
using System.Net.Http;
using System.Text.Json;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api._DtoExtensions;
using SytaZo.Shared.Api.Contact;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.GenericField;
using SytaZo.Shared.Api.Participant;
using SytaZo.Shared.Api.PriceRange;
using SytaZo.Shared.Api.Types;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.WebApi;
using SytaZo.Shared.Services.WebApi.ApiKey;
using SytaZo.Shared.Services.WebApi.Contact;

namespace SytaZo.Client.Pages.Event;

/// <summary>
/// The component builds its markup by hand in BuildRenderTree instead of from a template, so the
/// sequence numbers below are fixed and each range belongs to one part of the tree.
/// </summary>
public class EventContacts : ComponentBase
{
    
    /// <summary>
    /// One flattened grid row. Amount and AmountPaid are already formatted strings, and
    /// GenericFields maps a custom field id to that contact's values for the field.
    /// </summary>
    private record GridModel(int ContactId, string FirstName, string LastName, string IdentityNumber, string PrimaryEmail,
        string PrimaryPhone, string Role, bool IsConfirmed, string PriceRange, string Amount, string AmountPaid, DateTime? DatePaid, bool HasError, string ErrorDetails, IDictionary<int, List<GenericFieldValueDto>> GenericFields);

    /// <summary>
    /// State behind one toolbar button. RoleTypeId stays null until OnAfterRenderAsync resolves it,
    /// and the tab with an empty identifier never gets one, so its queries pass a null role type
    /// id.
    /// </summary>
    private class RoleTab
    {
        public string RoleTypeIdentifier { get; set; }
        public int? RoleTypeId { get; set; }
        public int Count { get; set; }
        public Color ButtonColor { get; set; }
    }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until the grid has been
    /// created. ChangeTab, LoadDataAsync, UpdateSortValues and FilterUpdatedAsync all call through
    /// it.
    /// </summary>
    MudDataGrid<GridModel> _mudGrid;
    /// <summary>
    /// Pairs of custom field id and translated name. SynthesizeItems rebuilds this list on every
    /// load, and RenderColumns adds one column per entry, so the extra columns follow the fields
    /// found on the current page.
    /// </summary>
    IList<(int id, string name)> _genericFieldColumns = new List<(int id, string name)>();

    IList<GridModel> _gridData = new List<GridModel>();
    IList<GridModel> SelectedContacts = new List<GridModel>();
    
    [Inject] protected NavigationManager NavigationManager { get; set; }

    [Inject] protected IDialogService DialogService { get; set; }

    [Inject] protected WebApiService _webApiService { get; init; }

    [Parameter] [EditorRequired] public EventDto Event { get; init; }

    /// <summary>
    /// Total shown by the pager. It normally comes from the server's TotalCount, but it is replaced
    /// by the in-memory count when a custom field filter is active.
    /// </summary>
    int _totalParticipantCount;
    bool _isLoadingData = true;
    /// <summary>
    /// Overwritten by LoadParticipantsAsync with the page size it actually used (1000 when custom
    /// field sorting or filtering is active). The secondary lookups use it as their page size, and
    /// it is passed back to the grid as RowsPerPage on each render.
    /// </summary>
    int _pageSize = 100;
    int _pageNumber = 0;
    int[] _pageSizeChoices = new[] { 100, 250, 500, 1000 };

    /// <summary>
    /// Must match a RoleTypeIdentifier in _roleTabs, because LoadDataAsync resolves it with First.
    /// It starts on the participant tab, which is also the tab that _roleTabs colours as selected
    /// at the start.
    /// </summary>
    private string _currentRoleTypeIdentifier = "role_event_participant";

    /// <summary>
    /// Gate polled by LoadDataAsync. The grid can ask for data before the role type ids exist, and
    /// loading earlier would send a null role type id for the participant tab.
    /// </summary>
    private bool _gridIsReadyToLoadFirstData = false;

    private bool allowRowSelectOnRowClick;
    private bool CheckboxValue;

    /// <summary>
    /// Runs its body once, after the first render. The role types are fetched by identifier, and
    /// First throws if either identifier is missing from the result.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(!firstRender)
            return;
        
        var roleTypes = await _webApiService.Type.ListTypesAsync(identifiers: new []{"role_event_participant", "role_event_leader"}).GetPageAsync();

        // Only the participant and leader tabs get ids. The tab with an empty identifier keeps
        // null, so its count below is queried without a role type id.
        _roleTabs.First(a => a.RoleTypeIdentifier == "role_event_participant").RoleTypeId = roleTypes.Items.Where(a => a.Identifier == "role_event_participant").First().Id;
        _roleTabs.First(a => a.RoleTypeIdentifier == "role_event_leader").RoleTypeId = roleTypes.Items.Where(a => a.Identifier == "role_event_leader").First().Id;
        // Each count request runs after the previous one finishes. LoadParticipantCountAsync asks
        // for a single row and only its TotalCount is kept.
        foreach (var tab in _roleTabs)
        {
            var countPage = await LoadParticipantCountAsync(Event.EventId, tab.RoleTypeId);
            tab.Count = countPage.TotalCount;
        }
        
        // Releases any LoadDataAsync call that is waiting in its polling loop.
        _gridIsReadyToLoadFirstData = true;

        // Re-renders so the buttons show the counts just loaded.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// tabIndex must be the tab's position in _roleTabs. All buttons are reset to the default
    /// colour before the chosen one is highlighted, and the reload makes LoadDataAsync read the new
    /// _currentRoleTypeIdentifier.
    /// </summary>
    public async Task ChangeTab(string roleTypeIdentifier, int tabIndex)
    {
        _currentRoleTypeIdentifier = roleTypeIdentifier;

        foreach (var tab in _roleTabs)
        {
            tab.ButtonColor = Color.Default;
        }

        _roleTabs[tabIndex].ButtonColor = Color.Primary;

        await _mudGrid.ReloadServerData();
    }

    /// <summary>
    /// Filter values keyed by filter name, such as "_filterFirstName", or "generic-" followed by a
    /// custom field name. LoadParticipantsAsync sends the named keys to the server, and
    /// LoadDataAsync applies the "generic-" keys in memory.
    /// </summary>
    Dictionary<string, string> _stringFilters = new();
    Dictionary<string, bool?> _booleanFilters = new();
    /// <summary>
    /// Keys are column Tag values set to true, plus "_orderByDecending", which holds the direction.
    /// The starting entry sorts by first name until UpdateSortValues rebuilds the dictionary.
    /// </summary>
    Dictionary<string, bool> _orderByRules = new()
    {
        { nameof(GridModel.FirstName), true }
    };
    /// <summary>
    /// Becomes true the first time the grid reports any sort definition and is never reset. After
    /// that, removing every sort leaves _orderByRules empty instead of bringing back the first-name
    /// default.
    /// </summary>
    bool _defaultOrdersOverriden = false;

    /// <summary>
    /// Called by the grid for every page, sort or filter change. It returns the merged rows and the
    /// total for the pager.
    /// </summary>
    private async Task<GridData<GridModel>> LoadDataAsync(GridState<GridModel> state)
    {
        // Lets the grid's call return to its caller before the wait below begins.
        await Task.Yield();

        // Polls every 10 ms until OnAfterRenderAsync has resolved the role type ids and tab
        // counts.
        while (!_gridIsReadyToLoadFirstData)
            await Task.Delay(10);
        
        // Has to run before LoadParticipantsAsync, which reads the sort flags that this call
        // writes.
        UpdateSortValues(state);
        
        // Null for the tab with an empty identifier, which then queries participants of all roles
        // types passed as null.
        var roleTypeId = _roleTabs.First(a => a.RoleTypeIdentifier == _currentRoleTypeIdentifier).RoleTypeId;
        
        // Reset first, so a page with no participants returns an empty grid instead of the
        // previous rows.
        _gridData = new List<GridModel>();
        var loadedPage = await LoadParticipantsAsync(Event.EventId, roleTypeId, state, state.PageSize);
        var contactIds = loadedPage.Items.Select(p => p.ContactId).ToArray();

        // Load in parallel.

        _totalParticipantCount = loadedPage.TotalCount;

        // With no contact ids there is nothing to look up, so the four secondary requests are
        // skipped.
        if (contactIds.Length != 0)
        {
            // The four tasks are started before WhenAll, so the requests run concurrently, and
            // reading Result afterwards does not block. _pageSize was just set to the participant
            // page size, so a page of N participants asks for at most N contacts and N claims.
            var contactsPage = LoadContactsAsync(contactIds, [], _pageSize);
            var eventClaimsPage = LoadContactEventClaimsAsync(Event.EventId, contactIds, _pageSize);
            var priceRangePage = LoadPriceRangesAsync(Event.GroupId, _pageSize);
            var genericFieldsPage = LoadContactGenericFieldsAsync(contactIds, Event.GroupId);

            await Task.WhenAll(contactsPage, eventClaimsPage, priceRangePage, genericFieldsPage);
            _gridData = SynthesizeItems(loadedPage, contactsPage.Result, eventClaimsPage.Result, priceRangePage.Result, genericFieldsPage.Result);
        }

        // From here on, any sorting and filtering runs in memory over the merged rows of this one
        // fetched page.
        IEnumerable<GridModel> gridData = _gridData.AsQueryable();

        // Custom field sorting happens in memory. The grid is switched to 1000 rows per page to
        // match the 1000 rows that LoadParticipantsAsync fetched from page 0.
        if (_orderByRules.Keys.Any(k => k.StartsWith("generic-")))
        {
            await _mudGrid.SetRowsPerPageAsync(1000);

            foreach (var gf in _genericFieldColumns.Where(c => _orderByRules.ContainsKey($"generic-{c.id}")))
            {
                _orderByRules.TryGetValue("_orderByDecending", out bool desc);

                // The sort key is the first value of the field whose translated name matches the
                // column. A row without the field gets a null key, and the default string comparer
                // puts nulls first when ascending. Each pass starts a new OrderBy, so the last
                // matching column decides the final order.
                gridData = !desc
                    ? gridData.OrderBy(g => g.GenericFields.FirstOrDefault(f => f.Value.Any(vv => vv.GenericField.TranslatedName == gf.name.Replace("generic-", string.Empty))).Value?[0].GetFirstNonNullValue())
                    : gridData.OrderByDescending(g => g.GenericFields.FirstOrDefault(f => f.Value.Any(vv => vv.GenericField.TranslatedName == gf.name.Replace("generic-", string.Empty))).Value?[0].GetFirstNonNullValue());
            }
        }

        // Filters are keyed by "generic-" plus the field name. A row stays only if one of that
        // field's values contains the typed text, ignoring case, and rows that lack the field are
        // removed.
        if (_stringFilters.Keys.Any(k => k.StartsWith("generic-")))
        {
            await _mudGrid.SetRowsPerPageAsync(1000);

            foreach (var gf in _genericFieldColumns)
            {
                _stringFilters.TryGetValue("generic-" + gf.name, out var field);

                if (!string.IsNullOrWhiteSpace(field))
                {
                    gridData = gridData
                        .Where(g => g.GenericFields
                            .FirstOrDefault(f => f.Value.Any(vv => vv.GenericField.TranslatedName == gf.name.Replace("generic-", string.Empty)))
                            .Value
                            ?.Any(vvv => vvv.GetFirstNonNullValue()?.Contains(field, StringComparison.InvariantCultureIgnoreCase) ?? false) ?? false);
                } 
            }

            // The pager now counts only the filtered rows from the fetched set of at most 1000,
            // not the server total.
            _totalParticipantCount = gridData.Count();
        }

        return new GridData<GridModel>()
        {
            Items = gridData,
            TotalItems = _totalParticipantCount
        };
    }

    /// <summary>
    /// Until the grid first reports a sort, a first-name ascending definition is added to the
    /// grid's own state. The rules are then rebuilt from scratch, so sorts the user removed
    /// disappear. Each column's Tag becomes a key, and the direction of the last definition applies
    /// to all of them: sorting LastName descending gives { LastName: true, _orderByDecending: true
    /// }.
    /// </summary>
    private void UpdateSortValues(GridState<GridModel> state)
    {
        if (state.SortDefinitions.Count > 0)
            _defaultOrdersOverriden = true;

        if (!_defaultOrdersOverriden)
            state.SortDefinitions.Add(new SortDefinition<GridModel>(nameof(GridModel.FirstName),
                false,
                0,
                x => x.FirstName));

        _orderByRules.Clear();
        foreach (var sort in state.SortDefinitions)
        {
            var column = _mudGrid.GetColumnByPropertyName(sort.SortBy);
            _orderByRules[(string)column.Tag] = true;
            _orderByRules["_orderByDecending"] = sort.Descending;
        }
    }

    /// <summary>
    /// T chooses the dictionary: string values go to _stringFilters and bool? values go to
    /// _booleanFilters. A value of any other type is not stored, but the grid still reloads. Null
    /// or empty text is stored as it is.
    /// </summary>
    private async Task FilterUpdatedAsync<T>(string filter, T value)
    {
        if (typeof(T) == typeof(string))
        {
            _stringFilters[filter] = (string)(object)value;
        }
        else if (typeof(T) == typeof(bool?))
        {
            _booleanFilters[filter] = (bool?)(object)value;
        }

        await _mudGrid.ReloadServerData();
    }

    /// <summary>
    /// Also replaces _genericFieldColumns, keeping the first entry for each field id in order of
    /// first appearance. Each participant's contact is found with First, so a participant whose
    /// contact is missing from contactsPage makes this throw. The claim, price range, email and
    /// phone may each be absent and then leave their cells null.
    /// </summary>
    private IList<GridModel> SynthesizeItems(
        SinglePageResult<ParticipantDto> loadedPage,
        SinglePageResult<ContactDto> contactsPage,
        SinglePageResult<EventClaimDto> eventClaimsPage,
        SinglePageResult<PriceRangeDto> priceRangePage,
        SinglePageResult<GenericFieldValue2ContactDto> genericFieldPage)
    {
        _genericFieldColumns = genericFieldPage.Items
            .Select(gf => gf.Value)
            .DistinctBy(gf => gf.GenericFieldId)
            .Select(gf => (gf.GenericField.Id, gf.GenericField.TranslatedName))
            .ToList();

        IList<GridModel> gridModels = new List<GridModel>();

        foreach(var participant in loadedPage.Items)
        {
            var c = contactsPage.Items.First(c => c.Id == participant.ContactId);
            var ec = eventClaimsPage.Items.FirstOrDefault(c => c.ContactId == participant.ContactId);
            // Uses the primary address if there is one, otherwise the first address, otherwise
            // null. Phones follow the same rule on the next line.
            var email = c?.Emails.FirstOrDefault(e => e.IsPrimary) ?? c?.Emails.FirstOrDefault();
            var phone = c?.Phones.FirstOrDefault(e => e.IsPrimary) ?? c?.Phones.FirstOrDefault();
            var pr = priceRangePage.Items.FirstOrDefault(pr => pr.Id == participant.PriceRangeId);

            // A value is kept only if its field belongs to the participant's group and, when the
            // participant has a RoleId, to that role. A participant without a RoleId gets no
            // custom field values. The kept values are grouped into a list per field id.
            var gfs = genericFieldPage.Items
                .Where(v => v.ContactId == participant.ContactId
                    && v.Value.GenericField.GroupIds.Contains(participant.GroupId)
                    && (participant.RoleId.HasValue
                        ? v.Value.GenericField.RoleIds.Contains(participant.RoleId.Value)
                        : false))
                .ToList()
                .GroupBy(v => v.Value.GenericFieldId)
                .ToDictionary(k => k.Key, v => v.Select(v => v.Value).ToList());

            // Set only for participants flagged with an error. The text is shown as the tooltip of
            // the warning icon in the last-name cell.
            var error = string.Empty;
            if (participant.HasError)
                error = "Prisklass saknas";
            
            var gridModel = new GridModel(
                c.Id,
                c.FirstName,
                c.LastName,                
                c?.IdentityNumber,
                email?.Email.Address,
                phone?.Phone.Number,
                participant.RoleName,
                participant.IsConfirmed.GetValueOrDefault(),
                pr?.TranslatedName,
                pr is null || ec?.Total is null ? null : ec?.Total.ToString("N2"),
                pr is null ? null : ec?.Paid.ToString("N2"),
                ec?.PaymentDate,
                participant.HasError,
                error,
                gfs);

            gridModels.Add(gridModel);
        }

        return gridModels;
    }


    /// <summary>
    /// Reads every filter and sort flag from the shared dictionaries, and a missing key gives null
    /// or false. When a "generic-" filter or sort is active, it asks for page 0 with 1000 rows so
    /// that LoadDataAsync can sort and filter in memory. The arguments are positional and must stay
    /// in the order the API method declares.
    /// </summary>
    async Task<SinglePageResult<ParticipantDto>> LoadParticipantsAsync(int eventId, int? roleTypeId, GridState<GridModel> state, int pageSize)
    {
        var pageNumber = state.Page;

        _stringFilters.TryGetValue("_filterIdentityNumber", out string idNumberFilter);
        _stringFilters.TryGetValue("_filterFirstName", out string firstNameFilter);
        _stringFilters.TryGetValue("_filterPhone", out string phoneFilter);
        _stringFilters.TryGetValue("_filterEmail", out string emailFilter);
        _stringFilters.TryGetValue("_filterLastName", out string lastNameFilter);
        _stringFilters.TryGetValue("_filterfullName", out string fullNameFilter);

        _booleanFilters.TryGetValue("_filterIsConfirmed", out var confirmFilter);

        _orderByRules.TryGetValue(nameof(GridModel.IsConfirmed), out bool sortByIsConfirmed);
        _orderByRules.TryGetValue(nameof(GridModel.FirstName), out bool sortByFirstName);
        _orderByRules.TryGetValue(nameof(GridModel.LastName), out bool sortByLastName);
        _orderByRules.TryGetValue(nameof(GridModel.IdentityNumber), out bool sortByIdentityNumber);
        _orderByRules.TryGetValue(nameof(GridModel.Role), out bool sortByRole);
        _orderByRules.TryGetValue("_orderByDecending", out bool desc);

        // Covers both custom field filters and custom field sorts. Either one switches to the
        // in-memory mode.
        var genericFieldSort = _stringFilters.Keys.Any(k => k.StartsWith("generic-")) || _orderByRules.Keys.Any(k => k.StartsWith("generic-"));

        pageSize = genericFieldSort ? 1000 : pageSize;
        // Recorded so that LoadDataAsync gives the secondary lookups the same page size and
        // BuildRenderTree passes it to the grid.
        _pageSize = pageSize;
        pageNumber = genericFieldSort ? 0 : pageNumber;

        return await _webApiService.Participant.GetParticipantsForEventAsync(
            eventId,
            null,
            idNumberFilter,
            firstNameFilter,
            lastNameFilter,
            fullNameFilter,
            null,
            roleTypeId,
            confirmFilter,
            sortByIsConfirmed,
            false,
            sortByFirstName,
            sortByLastName,
            false,
            sortByIdentityNumber,
            sortByRole,
            sortByRole,
            false,
            desc,
            pageNumber,
            pageSize)
                .GetPageAsync();
    }

    /// <summary>
    /// Fetches one row from page 0 only to read TotalCount. Only the role type varies, and the
    /// fixed flags pass true in the position where LoadParticipantsAsync passes sortByFirstName.
    /// </summary>
    async Task<SinglePageResult<ParticipantDto>> LoadParticipantCountAsync(int eventId, int? roleTypeId)
    {
        return await _webApiService.Participant.GetParticipantsForEventAsync(
            eventId,
            null,
            null,
            null,
            null,
            null,
            null,
            roleTypeId,
            null,
            false, false, true, false, false, false, false, false, false, false,
            0,
            1)
                .GetPageAsync();
    }

    /// <summary>
    /// Only page 0 is read, so the caller passes a pageSize at least as large as the number of ids
    /// for every contact to come back.
    /// </summary>
    async Task<SinglePageResult<ContactDto>> LoadContactsAsync(int[] contactIds, int[] ignoreContactIds, int pageSize)
    {
        return await _webApiService.Contact.ListContactsAsync(
            contactIds,
            ignoreContactIds,
            null,
            null, null, null, null, null, null,
            null, null, null,
            false, true, false, false, false,
            0,
            pageSize)
                .GetPageAsync();
    }

    /// <summary>
    /// Only the first page is read, with the same sizing rule as LoadContactsAsync.
    /// </summary>
    async Task<SinglePageResult<EventClaimDto>> LoadContactEventClaimsAsync(int eventId, int[] contactIds, int pageSize)
    {
        return await _webApiService.Event.EventClaimGetForContactsAsync(eventId, contactIds, 0, pageSize).GetPageAsync();
    }

    /// <summary>
    /// The price ranges for the group, limited to pageSize entries from page 0.
    /// </summary>
    async Task<SinglePageResult<PriceRangeDto>> LoadPriceRangesAsync(int groupId, int pageSize)
    {
        return await _webApiService.PriceRange.ListPriceRangesAsync(groupIds: new[] { groupId }, pageSize: pageSize).GetPageAsync();
    }

    /// <summary>
    /// Price ranges linked to the given custom field ids, limited to those with an amount of at
    /// least 0.01.
    /// </summary>
    async Task<SinglePageResult<PriceRangeDto>> LoadAdditionalPriceRangesAsync(IEnumerable<int> genericFieldids, int pageSize)
    {
        return await _webApiService.PriceRange.ListPriceRangesAsync(genericFieldIds: genericFieldids, minAmount: 0.01m, pageSize: pageSize).GetPageAsync();
    }

    /// <summary>
    /// Reads pages of 1000 from the async stream and stops at the first page that does not succeed.
    /// The values collected up to then are wrapped as a single page, with their count as the total
    /// and status OK.
    /// </summary>
    async Task<SinglePageResult<GenericFieldValue2ContactDto>> LoadContactGenericFieldsAsync(int[] contactIds, int groupId)
    {
        var values = new List<GenericFieldValue2ContactDto>();
        await foreach (var page in _webApiService.GenericField.GetContactsGenericFieldsInGroupAsync(contactIds, groupId, null, 0, 1000))
        {
            if (!page.Success)
                break;

            values.AddRange(page.Item!.Results);
        }

        return new SinglePageResult<GenericFieldValue2ContactDto>(values, values.Count, System.Net.HttpStatusCode.OK);
    }

    /// <summary>
    /// The ServerData delegate connects the grid to LoadDataAsync. RowsPerPage reads _pageSize on
    /// every render, so after a custom field load it becomes 1000.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Event - Kontakter")));
        builder.CloseComponent();

        builder.OpenComponent<MudDataGrid<GridModel>>(4);
        builder.AddAttribute(5, "ServerData", new Func<GridState<GridModel>, Task<GridData<GridModel>>>(LoadDataAsync));
        builder.AddAttribute(6, "RowsPerPage", _pageSize);
        builder.AddAttribute(7, "FilterMode", DataGridFilterMode.ColumnFilterRow);
        builder.AddAttribute(8, "Filterable", true);
        builder.AddAttribute(9, "ShowMenuIcon", true);
        builder.AddAttribute(10, "DragDropColumnReordering", true);
        builder.AddAttribute(11, "ColumnsPanelReordering", true);
        builder.AddAttribute(12, "Hideable", true);
        builder.AddAttribute(13, "Bordered", true);
        builder.AddAttribute(14, "Striped", true);
        builder.AddAttribute(15, "Dense", true);
        builder.AddAttribute(16, "Hover", true);
        // The toolbar and column fragments each build their own subtree, so their sequence numbers
        // do not clash with the numbers used here.
        builder.AddAttribute(17, "ToolBarContent", (RenderFragment)RenderToolBar);
        builder.AddAttribute(53, "Columns", (RenderFragment)RenderColumns);
        builder.AddAttribute(182, "PagerContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudDataGridPager<GridModel>>(183);
            b.AddAttribute(184, "PageSizeSelector", true);
            b.AddAttribute(185, "ShowPageNumber", true);
            b.AddAttribute(186, "PageSizeOptions", _pageSizeChoices);
            b.CloseComponent();
        }));
        // Stores the grid instance for the methods that call ReloadServerData and
        // SetRowsPerPageAsync.
        builder.AddComponentReferenceCapture(187, value => _mudGrid = (MudDataGrid<GridModel>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The button indices 0, 1 and 2 must match the order of _roleTabs, because RenderTabButton and
    /// ChangeTab index that list.
    /// </summary>
    private void RenderToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Row", true);
        builder.AddAttribute(2, "AlignItems", AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            RenderTabButton(b, 0, "", "Alla");
            RenderTabButton(b, 1, "role_event_participant", "Deltagare");
            RenderTabButton(b, 2, "role_event_leader", "Funktionärer");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(4);
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives each button its own sequence space, so the numbers 0 to 8 can repeat for
    /// each tab. The colour and count are read at render time, which is why they update after
    /// OnAfterRenderAsync calls StateHasChanged.
    /// </summary>
    private void RenderTabButton(RenderTreeBuilder builder, int tabIndex, string roleTypeIdentifier, string label)
    {
        builder.OpenRegion(tabIndex);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Color", _roleTabs[tabIndex].ButtonColor);
        builder.AddAttribute(2, "Variant", Variant.Text);
        builder.AddAttribute(3, "Size", Size.Medium);
        // The lambda captures this tab's identifier and index, so each button selects its own tab.
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeTab(roleTypeIdentifier, tabIndex)));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(6, label + " (");
            b.AddContent(7, _roleTabs[tabIndex].Count);
            b.AddContent(8, ")");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The Tag values of the fixed columns equal the GridModel property names that
    /// LoadParticipantsAsync looks up in _orderByRules. The TextFilter keys match the filter names
    /// it reads from _stringFilters.
    /// </summary>
    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PropertyColumn<GridModel, string>>(54);
        builder.AddAttribute(55, "Property", (Expression<Func<GridModel, string>>)(x => x.FirstName));
        builder.AddAttribute(56, "Title", "Förnamn");
        builder.AddAttribute(57, "StickyLeft", true);
        builder.AddAttribute(58, "Filterable", true);
        builder.AddAttribute(59, "Sortable", true);
        builder.AddAttribute(60, "Tag", "FirstName");
        builder.AddAttribute(61, "FilterTemplate", TextFilter("_filterFirstName"));
        builder.AddAttribute(65, "CellTemplate", (RenderFragment<CellContext<GridModel>>)(context => ContactLink(context.Item, context.Item.FirstName)));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(71);
        builder.AddAttribute(72, "Property", (Expression<Func<GridModel, string>>)(x => x.LastName));
        builder.AddAttribute(73, "Title", "Efternamn");
        builder.AddAttribute(74, "StickyLeft", true);
        builder.AddAttribute(75, "Filterable", true);
        builder.AddAttribute(76, "Sortable", true);
        builder.AddAttribute(77, "Tag", "LastName");
        builder.AddAttribute(78, "FilterTemplate", TextFilter("_filterLastName"));
        // Adds a warning icon after the last name when the row has an error, with ErrorDetails as
        // its tooltip.
        builder.AddAttribute(82, "CellTemplate", (RenderFragment<CellContext<GridModel>>)(context => b =>
        {
            b.AddContent(83, ContactLink(context.Item, context.Item.LastName));
            if (context.Item.HasError)
            {
                b.OpenComponent<MudIcon>(87);
                b.AddAttribute(88, "Icon", "warning");
                b.AddAttribute(89, "Color", Color.Error);
                b.AddAttribute(90, "Style", "font-size: 18px; vertical-align: middle");
                b.AddAttribute(91, "Title", context.Item.ErrorDetails);
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(93);
        builder.AddAttribute(94, "Title", "Personnummer");
        builder.AddAttribute(95, "Property", (Expression<Func<GridModel, string>>)(x => x.IdentityNumber));
        builder.AddAttribute(96, "Filterable", true);
        builder.AddAttribute(97, "Sortable", true);
        builder.AddAttribute(98, "Tag", "IdentityNumber");
        builder.AddAttribute(99, "FilterTemplate", TextFilter("_filterIdentityNumber"));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(104);
        builder.AddAttribute(105, "Title", "E-post");
        builder.AddAttribute(106, "Property", (Expression<Func<GridModel, string>>)(x => x.PrimaryEmail));
        builder.AddAttribute(107, "Filterable", false);
        builder.AddAttribute(108, "Sortable", false);
        builder.AddAttribute(109, "Tag", "PrimaryEmail");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(111);
        builder.AddAttribute(112, "Title", "Telefon");
        builder.AddAttribute(113, "Property", (Expression<Func<GridModel, string>>)(x => x.PrimaryPhone));
        builder.AddAttribute(114, "Filterable", false);
        builder.AddAttribute(115, "Sortable", false);
        builder.AddAttribute(116, "Tag", "PrimaryPhone");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(118);
        builder.AddAttribute(119, "Title", "Roll");
        builder.AddAttribute(120, "Property", (Expression<Func<GridModel, string>>)(x => x.Role));
        builder.AddAttribute(121, "Filterable", false);
        builder.AddAttribute(122, "Sortable", true);
        builder.AddAttribute(123, "Tag", "Role");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, bool>>(125);
        builder.AddAttribute(126, "Property", (Expression<Func<GridModel, bool>>)(x => x.IsConfirmed));
        builder.AddAttribute(127, "Title", "Bekräftad");
        builder.AddAttribute(128, "Filterable", true);
        builder.AddAttribute(129, "Sortable", true);
        builder.AddAttribute(130, "Tag", "IsConfirmed");
        // A three-state checkbox. Each change, including back to null, is stored under
        // "_filterIsConfirmed" and sent to the server as the confirmation filter.
        builder.AddAttribute(131, "FilterTemplate", (RenderFragment<FilterContext<GridModel>>)(context => b =>
        {
            b.OpenComponent<MudCheckBox<bool?>>(132);
            b.AddAttribute(133, "TriState", true);
            b.AddAttribute(134, "ValueChanged", EventCallback.Factory.Create<bool?>(this, x => FilterUpdatedAsync("_filterIsConfirmed", x)));
            b.CloseComponent();
        }));
        // Confirmed rows show a check mark. Unconfirmed rows show a cross only when they have a
        // price range, and all other rows leave the cell empty.
        builder.AddAttribute(135, "CellTemplate", (RenderFragment<CellContext<GridModel>>)(context => b =>
        {
            if (context.Item.IsConfirmed)
            {
                b.OpenComponent<MudIcon>(136);
                b.AddAttribute(137, "Icon", Icons.Material.Outlined.Check);
                b.AddAttribute(138, "Color", Color.Success);
                b.CloseComponent();
            }
            else if (context.Item.PriceRange != null)
            {
                b.OpenComponent<MudIcon>(139);
                b.AddAttribute(140, "Icon", Icons.Material.Outlined.Close);
                b.AddAttribute(141, "Color", Color.Error);
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(143);
        builder.AddAttribute(144, "Property", (Expression<Func<GridModel, string>>)(x => x.PriceRange));
        builder.AddAttribute(145, "Title", "Prisklass");
        builder.AddAttribute(146, "Filterable", false);
        builder.AddAttribute(147, "Tag", "PriceRange");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(149);
        builder.AddAttribute(150, "Title", "Belopp");
        builder.AddAttribute(151, "Property", (Expression<Func<GridModel, string>>)(x => x.Amount));
        builder.AddAttribute(152, "Filterable", false);
        builder.AddAttribute(153, "Sortable", false);
        builder.AddAttribute(154, "Tag", "Amount");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, string>>(156);
        builder.AddAttribute(157, "Title", "Betalt");
        builder.AddAttribute(158, "Property", (Expression<Func<GridModel, string>>)(x => x.AmountPaid));
        builder.AddAttribute(159, "Filterable", false);
        builder.AddAttribute(160, "Sortable", false);
        builder.AddAttribute(161, "Tag", "AmountPaid");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<GridModel, DateTime?>>(163);
        builder.AddAttribute(164, "Title", "Betaldatum");
        builder.AddAttribute(165, "Property", (Expression<Func<GridModel, DateTime?>>)(x => x.DatePaid));
        builder.AddAttribute(166, "Format", "d");
        builder.AddAttribute(167, "Filterable", false);
        builder.AddAttribute(168, "Sortable", false);
        builder.AddAttribute(169, "Tag", "DatePaid");
        builder.CloseComponent();

        // One column per custom field found on the current page. Its Tag, "generic-" plus the id,
        // becomes the sort key read by LoadDataAsync. Its filter key, "generic-" plus the name, is
        // the key that LoadDataAsync's filter loop reads.
        foreach (var col in _genericFieldColumns)
        {
            builder.OpenComponent<TemplateColumn<GridModel>>(170);
            builder.AddAttribute(171, "Title", col.name.Truncuate(15));
            builder.AddAttribute(172, "Filterable", true);
            builder.AddAttribute(173, "Sortable", true);
            builder.AddAttribute(174, "Tag", $"generic-{col.id}");
            builder.AddAttribute(175, "FilterTemplate", TextFilter("generic-" + col.name));
            builder.AddAttribute(179, "CellTemplate", (RenderFragment<CellContext<GridModel>>)(context => b =>
            {
                // Rows without the field get an empty cell. Otherwise every value is shown, joined
                // with commas.
                if (context.Item.GenericFields.ContainsKey(col.id))
                {
                    b.OpenElement(180, "span");
                    b.AddContent(181, string.Join(',', context.Item.GenericFields[col.id].Select(v => v.GetFirstNonNullValue())));
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds a text box filter. Each change stores the text under the given key and reloads the
    /// grid from the server.
    /// </summary>
    private RenderFragment<FilterContext<GridModel>> TextFilter(string filter) => context => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Placeholder", "Sök...");
        builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, x => FilterUpdatedAsync(filter, x)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Links to the contact using its id. The same fragment is used for both the first-name and the
    /// last-name cell.
    /// </summary>
    private RenderFragment ContactLink(GridModel item, string text) => builder =>
    {
        builder.OpenComponent<MudLink>(0);
        builder.AddAttribute(1, "Href", $"nav?_u=Member/Contact/{item.ContactId}");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(3, text)));
        builder.CloseComponent();
    };

    private void OnClick(string text)
    {
    }

    private void ShowNotificationWithCustomContent()
    {
    }



    /// <summary>
    /// The order of these tabs is the tab index used by RenderToolBar, RenderTabButton and
    /// ChangeTab. The participant tab starts highlighted to match _currentRoleTypeIdentifier. The
    /// tab with an empty identifier is never given a RoleTypeId.
    /// </summary>
    readonly List<RoleTab> _roleTabs =
    [
        new RoleTab { RoleTypeIdentifier = "" },
        new RoleTab { RoleTypeIdentifier = "role_event_participant", ButtonColor = Color.Primary },
        new RoleTab { RoleTypeIdentifier = "role_event_leader" },
    ];
}
