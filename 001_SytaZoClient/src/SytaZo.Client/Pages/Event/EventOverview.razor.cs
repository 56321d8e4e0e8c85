/*
 * Loads one event's registration figures from the web API and turns them into display rows for the
 * page: one row per role, a totals row, one row per price range, a line chart of daily
 * registrations and a public form link. OnInitializedAsync awaits LoadOverview, then FormUrlGet,
 * then LoadGraph in turn, and each one fills its own private fields that the markup reads. Counts
 * are turned into strings, and "-" marks a missing maximum or a role without price ranges. When a
 * web API call reports failure, the loader returns early and the current field values stay in
 * place.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Role;
using SytaZo.Shared.Api.SettingRow;
using SytaZo.Shared.Api.PriceRange;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using SytaZo.Shared.Api.Reports.Event;
using SytaZo.Shared.Api.User;

namespace SytaZo.Client.Pages.Event;

public partial class EventOverview : ComponentBase
{
    [Inject] private NavigationManager _navigationManager { get; init; }
    [Inject] protected UserService _userService { get; set; } = null!;
    [Inject] private WebApiService _webApiService { get; init; } = null!;

    [Parameter, EditorRequired] public EventDto Event { get; init; }
    [Parameter, EditorRequired] public GroupDto Group { get; init; }

    /// <summary>
    /// Built only when the group has a permalink, the subdomain setting loads and the current user
    /// is found; otherwise it keeps its initial null.
    /// </summary>
    private string _formUrl { get; set; } = null!;
    /// <summary>
    /// Set by LoadGraph once any series has a day with a count above zero, and never set back to
    /// false.
    /// </summary>
    private bool _hasRegistrations;
    /// <summary>
    /// Shown until LoadOverview succeeds: an empty maximum and a zero count.
    /// </summary>
    private SumModel _sumModel = new("", "0");

    private List<RoleModel> _roleModels = [];
    private List<PriceRangeModel> _priceRangeModels = [];

    private record SumModel(string MaxRegistrations = "", string RegistrationCount = "0", string? SpotsLeft = "", string? Confirmed = "0", string? NonConfirmed = "0", string? StandbyCount = "0");
    
    /// <summary>
    /// IsEventRole is always passed false by LoadOverview.
    /// </summary>
    private record RoleModel(int RoleId, string RoleName = "Role", string? MaxParticipants = "", string? Confirmed = "", string? NonConfirmed = "", int ParticipantCount = 0, string? SpotsLeft = "", bool IsEventRole = false);

    private record PriceRangeModel(int PriceRangeId, string? PriceRange = "", string RoleName = "",
        string? StartDate = "", string? EndDate = "", string ActivationCode = "", string? Amount = "0", string? MaxParticipants = "", int ParticipantCount = 0,
        string? SpotsLeft = "");

    protected override async Task OnInitializedAsync()
    {
        // The loaders run one after another, so the overview rows are ready before the form link
        // and the chart are fetched.
        await base.OnInitializedAsync();
        await LoadOverview();

        await FormUrlGet();
        await LoadGraph();
    }

    protected async Task LoadOverview()
    {
        // The summary is requested for a one-element id list, so the code takes the first returned
        // item as this event's summary.
        var summaryResult = await _webApiService.Reports.GetEventSummaryAsync([Event.EventId]);
        var result = await _webApiService.Reports.GetEventDailyStatisticsAsync(Event.EventId);

        if (!summaryResult.Success)
        {
            return;
        }

        var summary = summaryResult.Item.First();
        string standbys = "0";
        int totalCount = 0;
        int totalConfirmedCount = 0;
        int totalNonConfirmedCount = 0;

        List<EventSummaryRoleDto> roles = new List<EventSummaryRoleDto>();

        // Role summaries are grouped by role type, so they are flattened into one list before they
        // are matched by id.
        foreach (var type in summary.RoleTypes)
        {
            roles.AddRange(type.Role);
        }

        var roleIdList = roles.Select(a => a.RoleId).ToHashSet();

        var pagedRoles = await _webApiService.Role.ListRolesAsync(roleIds: roleIdList).GetPageAsync();

        _roleModels = new();
        // Rows follow the translated name order, and each role is paired with its summary entry by
        // id.
        foreach (RoleDto item in pagedRoles.Items.OrderBy(a => a.TranslatedName))
        {
            var roleSummary = roles.First(a => a.RoleId == item.Id);

            // A role counts as standby when the role type that contains it has the standby
            // identifier.
            var isStandby = summary.RoleTypes.First(a => a.Role.Any(c => c.RoleId == item.Id)).TypeIdentifier == "role_event_standby";
            // A role without price ranges shows "-" for confirmed and non-confirmed, and it is
            // left out of the totals.
            var hasPriceRanges = roleSummary.PriceRange.Count() > 0;

            _roleModels.Add(new RoleModel(
                item.Id,
                item.TranslatedName,
                roleSummary.Max is null ? "-" : roleSummary.Max.ToString(),
                !hasPriceRanges ? "-" : roleSummary.ConfirmedCount.ToString(),
                !hasPriceRanges ? "-" : roleSummary.NonConfirmedCount.ToString(),
                roleSummary.Count,
                roleSummary.SpotsLeft is null ? "-" : roleSummary.SpotsLeft.ToString(),
                false
            ));

            if (isStandby)
            {
                // The standby figure is replaced, not added: with standby roles of counts 3 and
                // then 5 in name order, the result is "5".
                standbys = roleSummary.Count.ToString();
            }
            else if(hasPriceRanges)
            {
                // Totals include only non-standby roles that have price ranges; roles with counts
                // 10 and 4 give totalCount 14.
                totalCount += roleSummary.Count;
                totalConfirmedCount += roleSummary.ConfirmedCount;
                totalNonConfirmedCount += roleSummary.NonConfirmedCount;
            }
        }

        

        // A fixed text is shown when the event has no maximum.
        string maxRegistrations = summary.Max is null ? "Ej angivet" : summary.Max.ToString();
        // Spots left is the maximum minus the summed count, so Max 100 and totalCount 37 give
        // "63", and a count above the maximum gives a negative number.
        string? spotsLeft = summary.Max is null ? null : (summary.Max.Value - totalCount).ToString();

        _sumModel = new SumModel(maxRegistrations, totalCount.ToString(),spotsLeft,
            totalConfirmedCount.ToString(), totalNonConfirmedCount.ToString(),standbys);

        List<EventSummaryPriceRangeDto> priceRanges = new List<EventSummaryPriceRangeDto>();

        foreach (var role in roles)
        {
            priceRanges.AddRange(role.PriceRange);
        }
        
        int[] roleIdListArray = roles.Select(a => a.RoleId).ToArray();
        // The price ranges are limited to the collected roles and to the current group.
        var pagedRange = await _webApiService.PriceRange.ListPriceRangesAsync(roleIds: roleIdListArray, groupIds: [Group.Id] ).GetPageAsync();

        _priceRangeModels = new();
        foreach (PriceRangeDto item in pagedRange.Items.OrderBy(a => a.TranslatedName))
        {
            // Each listed price range is paired with its summary entry by id so that its count and
            // spots left can be shown.
            var priceRangeSummary = priceRanges.First(a => a.PriceRangeId == item.Id);
            var hasPrice = item.PriceRangeMax is not null;
            // The dates use the current culture's short date format, and the N2 format writes the
            // amount with two decimals, so 150 becomes 150.00 under en-US.
            var priceRange = new PriceRangeModel(item.Id, item.TranslatedName, item.Role.TranslatedName,
                item.StartDate is null ? "" : item.StartDate.Value.ToShortDateString(),
                item.EndDate is null ? "" : item.EndDate.Value.ToShortDateString(), item.ActivationCode,
                $"{item.Amount:N2}", item.PriceRangeMax is null ? "-" : item.PriceRangeMax.ToString(), priceRangeSummary.Count,
                item.PriceRangeMax is null ? "-" : priceRangeSummary.SpotsLeft.ToString());
            
            _priceRangeModels.Add(priceRange);
        }
    }

    protected async Task LoadGraph()
    {
        var statistics = await _webApiService.Reports.GetEventDailyStatisticsAsync(Event.EventId);

        if (!statistics.Success)
        {
            return;
        }

        // Each series gets the next index, and the x-axis labels come only from the days of the
        // first series.
        int graphSeriesIndex = 0;

        IList<string> allDates = new List<string>();

        foreach (var series in statistics.Item.Statistics)
        {
            var seriesName = series.Name;
            IList<double> countList = new List<double>();

            var graphItems = new List<GraphItem>();

            // After one series has shown registrations, this check is skipped for the rest.
            if (!_hasRegistrations)
            {
                if (series.DailyStatistics.Any(a => a.RegistrationCount > 0))
                {
                    _hasRegistrations = true;
                }
            }

            foreach (EventDailyStatisticDto item in series.DailyStatistics)
            {
                // The label is day/month with no padding, so 5 March becomes "5/3".
                string date = $"{item.RegistrationDate.Day}/{item.RegistrationDate.Month}";

                graphItems.Add(new GraphItem
                {
                    RegistrationDate = date,
                    Count = item.RegistrationCount,
                });

                // These counts become the chart's data points, one for each day in the same order
                // as the labels.
                countList.Add(item.RegistrationCount);

                if (graphSeriesIndex == 0)
                    allDates.Add(date);
            }

            _chartSeries.Add(new ChartSeries
            {
                Name = seriesName,
                Data = countList.ToArray(),
                Index = graphSeriesIndex++
            });
        }

        _chartXAxisLabels = allDates.ToArray();
    }

    private class GraphSeries
    {
        public string Name { get; set; }
        public List<GraphItem> GraphItems = [];
    }

    private class GraphItem
    {
        public string RegistrationDate { get; set; }
        public int Count { get; set; }
    }

    private async Task FormUrlGet()
    {
        if (!string.IsNullOrEmpty(Group.PermaLink))
        {
            // The subdomain is read from a setting row looked up by its group identifier and its
            // own identifier.
            var setting = await _webApiService.SettingRow.GetByIdentifierAsync("fundraise_settings", "subdomain");

            if (!setting.Success)
            {
                return;
            }

            var user = await _userService.GetMeAsync();

            if (user == null)
                return;

            var subdomain = setting.Item.Setting;

            // The link joins the setting's subdomain, the user's client domain and the group
            // permalink under an event path.
            _formUrl = $"https://{subdomain}.{user.ClientDomain}/event/{Group.PermaLink}";
        }
    }

    /// <summary>
    /// LoadGraph appends to this list and never clears it, so a repeated call adds the series
    /// again.
    /// </summary>
    List<ChartSeries> _chartSeries = new List<ChartSeries>();
    string[] _chartXAxisLabels = Array.Empty<string>();
    /// <summary>
    /// The line width of 12 is applied to the drawn chart lines.
    /// </summary>
    private ChartOptions _chartOptions = new ChartOptions
    {
        LineStrokeWidth = 12
    };
}
