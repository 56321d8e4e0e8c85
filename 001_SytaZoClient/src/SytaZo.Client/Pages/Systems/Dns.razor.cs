/*
 * Shows a page at /systems/dns that lists DNS record checks for a domain, one card per record,
 * each with a status alert and its host, type and value. During initialization it takes the
 * domain, subdomain and mypages domain from the query string when domain and subdomain are both
 * given. Otherwise it takes them from the current user and two setting rows. It then makes one
 * setup API call and keeps the returned records, sorted by status, in _dnsRecords. The render tree
 * is built by hand in BuildRenderTree, which reads _dnsRecords and _first. After the first render
 * the component calls a browser function, addMetaTag, whose script text is written at the end of
 * the record container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.JSInterop;

using MudBlazor;

using SytaZo.Shared.Api.Setup;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;

namespace SytaZo.Client.Pages.Systems;

/// <summary>
/// The component is reachable only through this route; the three query-bound properties below are
/// filled from the same URL before OnInitializedAsync runs.
/// </summary>
[Route("/systems/dns")]
public class Dns : ComponentBase {

    /// <summary>
    /// Starts empty, so the first render, which can happen before the API call in
    /// OnInitializedAsync finishes, shows the static text and no cards. It is replaced, not
    /// appended to, by GetDNSRecords.
    /// </summary>
    private List<DNSRecord> _dnsRecords = [];

    [Inject]
    protected UserService _userService { get; init; } = null!;
    
    [Inject]
    protected WebApiService _webApiService { get; init; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Can be replaced in OnInitializedAsync by the user's ClientDomain, so the rendered domain may
    /// differ from the query value.
    /// </summary>
    [SupplyParameterFromQuery(Name = "domain")]
    public string DomainName { get; set; } = "";
    
    /// <summary>
    /// Used as given only when DomainName is also non-empty; otherwise it may be replaced by the
    /// fundraise subdomain setting.
    /// </summary>
    [SupplyParameterFromQuery(Name = "subdomain")]
    public string SubDomain { get; set; } = "";

    /// <summary>
    /// Sent to the DNS check as given unless both setting lookups succeed, in which case the
    /// mypages_subdomain setting replaces it; it can therefore reach the API as an empty string.
    /// </summary>
    [SupplyParameterFromQuery(Name = "mypagesdomain")]
    public string MypagesDomain { get; set; } = "";

    /// <summary>
    /// Lets BuildRenderTree emit the hidden heading before the first record whose host contains the
    /// fixed substring, and only once: the field is set to false there and is not set back anywhere
    /// in this class.
    /// </summary>
    private bool _first = true;

    /// <summary>
    /// The JS call runs once per component instance, after the DOM exists; invoking JS interop
    /// earlier, during prerendering or initialization, is not available in Blazor.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Calls the global function the script markup at the end of BuildRenderTree defines;
            // it appends a robots meta tag with content noindex to the document head.
            await JSRuntime.InvokeVoidAsync("addMetaTag");
        }
    }

    protected override async Task OnInitializedAsync() {
        await base.OnInitializedAsync();
        // Fast path: both query values present, for example ?domain=a.se&subdomain=x, calls the
        // API with those and the mypages query value and skips the user and setting lookups
        // entirely.
        if(DomainName != null && DomainName != ""){
            if(SubDomain != null && SubDomain != ""){
                await GetDNSRecords(DomainName, SubDomain, MypagesDomain);
                return;
            }
            
        }

        // Reached when domain or subdomain is missing from the query; three calls run one after
        // another, each awaited before the next.
        var me = await _userService.GetMeAsync();
        var subdomainSetting = await _webApiService.SettingRow.GetByIdentifierAsync("fundraise_settings", "subdomain");
        var mypagesSubdomain = await _webApiService.SettingRow.GetByIdentifierAsync("mypages", "mypages_subdomain");

        // Overwrites any query domain, so a URL with domain but no subdomain still checks the
        // signed-in user's domain.
        DomainName = me.ClientDomain;

        // Both settings must succeed; if only one does, neither value is taken and the query
        // values, possibly empty, are sent instead.
        if (mypagesSubdomain.Success && subdomainSetting.Success)
        {
            MypagesDomain = mypagesSubdomain.Item.Setting;
            SubDomain = subdomainSetting.Item.Setting;
            await GetDNSRecords(DomainName, SubDomain, MypagesDomain);
            return;
        }

        // Fallback when a setting lookup fails: the user's domain with whatever SubDomain and
        // MypagesDomain came from the query.
        await GetDNSRecords(DomainName, SubDomain, MypagesDomain);

    }
    /// <summary>
    /// Does not call StateHasChanged itself; the new list shows because Blazor re-renders after
    /// OnInitializedAsync completes.
    /// </summary>
    private async Task GetDNSRecords(string domain, string subdomain, string mypagesdomain){

        var dns = await _webApiService.Setup.DNSCheckRecords(domain,subdomain,mypagesdomain);
        // Sorts by the Status enum's underlying value, highest first, so the record order depends
        // on how DNSStatus is numbered rather than on the order the API returned.
        _dnsRecords = dns.Item.OrderByDescending(record => record.Status).ToList();
    }

    /// <summary>
    /// The integer passed to each builder call is a sequence number that Blazor uses to diff
    /// renders; each must stay fixed for its source position, so new output needs new numbers
    /// rather than renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title fragment sets the browser tab text through PageTitle rather than producing
        // visible content.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "DNS Status")));
        builder.CloseComponent();
        // Whitespace markup between blocks, reproduced from the page layout; it adds no elements.
        builder.AddMarkupContent(3, "\r\n\r\n");

        // Header row: a horizontal MudStack with a bottom border line holding the h4 page heading.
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
            header.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(14, "Aktuell status på DNS-poster för NGO|PRO")));
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n\r\n");

        builder.OpenComponent<MudText>(16);
        builder.AddComponentParameter(17, "Typo", Typo.body1);
        builder.AddComponentParameter(18, "Class", "mb-4");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(intro =>
        {
            intro.OpenElement(20, "p");
            intro.AddMarkupContent(21, "Syftet med denna sida är att visa status på de DNS inställningar ni har som gör att NGO|PRO kan fungera för er domän ");
            // AddContent renders DomainName as text, so its value is encoded, unlike the
            // AddMarkupContent strings around it, which are inserted as raw HTML.
            intro.AddContent(22, DomainName);
            intro.AddMarkupContent(23, ".<br>\r\n        Inställningarna påverkar era publika sidor och vi visar statusen för varje inställning:");
            intro.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\r\n");

        // The two alerts here are a legend for the green and red states that the record cards use
        // further down.
        builder.OpenComponent<MudAlert>(25);
        builder.AddComponentParameter(26, "Severity", Severity.Success);
        builder.AddComponentParameter(27, "class", "mb-3");
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(29, "Grön markering \"Posten är rätt inställd!\" - indikerar att allt är i ordning.")));
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\r\n");

        builder.OpenComponent<MudAlert>(31);
        builder.AddComponentParameter(32, "Severity", Severity.Error);
        builder.AddComponentParameter(33, "class", "mb-3");
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(35, "Röd markering \"DNS-posten saknas!\" – visar att åtgärder av DNS inställning behöver göras.")));
        builder.CloseComponent();
        builder.AddMarkupContent(36, "\r\n");

        // Static help text with heading and paragraphs, written as raw markup with no data bound
        // in.
        builder.OpenComponent<MudText>(37);
        builder.AddComponentParameter(38, "Typo", Typo.body1);
        builder.AddComponentParameter(39, "Class", "my-4");
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(help =>
        {
            help.AddMarkupContent(41, "<h6>Hur gör vi om något visar rött?</h6>\r\n    ");
            help.AddMarkupContent(42, "<p>Om ni är osäkra på vem som kan justera detta hos er så prata med er tekniska kontakt som vanligtvis hanterar er webbsida då de ofta hanterar DNS-inställningarna.</p>\r\n    ");
            help.AddMarkupContent(43, "<p>OBS! Det kan ta lite tid innan ändringarna i DNS-inställningarna blir aktiva. Detta beror på DNS-propagering, vilket är den tid det tar för ändringarna att spridas över internet. Under denna tid kan du behöva besöka sidan flera gånger innan du ser att ändringarna har slagit igenom.</p>\r\n    ");
            help.AddMarkupContent(44, "<p>Om ni är osäkra på hur och vem som kan justera detta hos er så prata med er tekniska kontakt som vanligtvis hanterar er webbsida då de ofta hanterar DNS-inställningarna.</p>\r\n    ");
            help.AddMarkupContent(45, "<p>Vid ytterligare frågor, tveka inte att kontakta Erik Exempelsson på Renbevex via 000-00 00 000 eller support@kontakt.example.</p>");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(46, "\r\n\r\n");

        // Container for the record cards and, at its end, the script element.
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "mb-4");
        // Sequence numbers inside the loop repeat on every iteration, which Blazor allows for
        // loops; cards are matched by position, since no key is set.
        foreach (var item in _dnsRecords)
        {
            // Host matching is a case-sensitive substring test, so any host containing the text
            // counts, including one that only has it in the middle.
            if (item.Host.Contains("brivedor.com") && _first)
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "mb-4");
                // The heading is emitted but hidden by inline style, so it takes no space on the
                // page.
                builder.AddAttribute(51, "style", "display:none;");
                builder.OpenComponent<MudText>(52);
                builder.AddComponentParameter(53, "Typo", Typo.h5);
                builder.AddAttribute(54, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(55, "\r\n                        &nbsp;&nbsp;Följande DNS-poster hanteras av Renbevex men finns med för er kunskaps skull.\r\n                    ")));
                builder.CloseComponent();
                builder.CloseElement();
                _first = false;
            }

            // Each lambda below captures the loop variable item; since C# 5 every foreach
            // iteration has its own variable, so each card's fragments read their own record when
            // they run later.
            builder.OpenComponent<MudCard>(56);
            builder.AddComponentParameter(57, "class", "mb-6");
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(59);
                card.AddAttribute(60, "ChildContent", (RenderFragment)(content =>
                {
                    // Only Missing and Ok produce an alert; a record with any other status gets a
                    // card with just the host, type and value grid.
                    if (item.Status == DNSStatus.Missing)
                    {
                        // Same red alert for both branches, but for hosts containing the fixed
                        // substring the text adds that no action is needed from the reader.
                        if (item.Host.Contains("brivedor.com"))
                        {
                            content.OpenComponent<MudAlert>(61);
                            content.AddComponentParameter(62, "Severity", Severity.Error);
                            content.AddComponentParameter(63, "class", "mb-3");
                            content.AddAttribute(64, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(65, "DNS-posten saknas! (Renbevex hanterar detta och du behöver inte göra någonting)")));
                            content.CloseComponent();
                        }
                        else
                        {
                            content.OpenComponent<MudAlert>(66);
                            content.AddComponentParameter(67, "Severity", Severity.Error);
                            content.AddComponentParameter(68, "class", "mb-3");
                            content.AddAttribute(69, "ChildContent", (RenderFragment)(alert => alert.AddContent(70, "DNS-posten saknas!")));
                            content.CloseComponent();
                        }
                    }
                    else if (item.Status == DNSStatus.Ok)
                    {
                        // The Ok alert is wrapped in an extra div with a class, unlike the Missing
                        // alerts, which are added directly to the card content.
                        content.OpenElement(71, "div");
                        content.AddAttribute(72, "class", "messages rz-mb-2");
                        if (item.Host.Contains("brivedor.com"))
                        {
                            content.OpenComponent<MudAlert>(73);
                            content.AddComponentParameter(74, "Severity", Severity.Success);
                            content.AddComponentParameter(75, "class", "mb-3");
                            content.AddAttribute(76, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(77, "\r\n                                    Posten är rätt inställd! (hanteras av Renbevex)\r\n                                ")));
                            content.CloseComponent();
                        }
                        else
                        {
                            content.OpenComponent<MudAlert>(78);
                            content.AddComponentParameter(79, "Severity", Severity.Success);
                            content.AddComponentParameter(80, "Class", "mb-3");
                            content.AddAttribute(81, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(82, "\r\n                                    Posten är rätt inställd!\r\n                                ")));
                            content.CloseComponent();
                        }
                        content.CloseElement();
                    }

                    // Field grid: three MudItem cells, each 12 columns on extra-small screens, 6
                    // on medium and 3 on large, so two per row on medium and three filling three
                    // quarters of a row on large.
                    content.OpenComponent<MudGrid>(83);
                    content.AddComponentParameter(84, "class", "p-sm-6");
                    content.AddAttribute(85, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(86);
                        grid.AddComponentParameter(87, "xs", 12);
                        grid.AddComponentParameter(88, "md", 6);
                        grid.AddComponentParameter(89, "lg", 3);
                        grid.AddAttribute(90, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(91);
                            cell.AddComponentParameter(92, "Typo", Typo.body1);
                            cell.AddAttribute(93, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(94, "<strong>Host</strong>")));
                            cell.CloseComponent();
                            cell.AddMarkupContent(95, "\r\n                            ");
                            cell.OpenComponent<MudText>(96);
                            cell.AddComponentParameter(97, "Typo", Typo.body1);
                            // Host, Type and Value are added with AddContent, so record data from
                            // the API is shown as encoded text, not parsed as markup.
                            cell.AddAttribute(98, "ChildContent", (RenderFragment)(text => text.AddContent(99, item.Host)));
                            cell.CloseComponent();
                        }));
                        grid.CloseComponent();
                        grid.AddMarkupContent(100, "\r\n                        ");

                        grid.OpenComponent<MudItem>(101);
                        grid.AddComponentParameter(102, "xs", 12);
                        grid.AddComponentParameter(103, "md", 6);
                        grid.AddComponentParameter(104, "lg", 3);
                        grid.AddAttribute(105, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(106);
                            cell.AddComponentParameter(107, "Typo", Typo.body1);
                            cell.AddAttribute(108, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(109, "<strong>Type</strong>")));
                            cell.CloseComponent();
                            cell.AddMarkupContent(110, "\r\n                            ");
                            cell.OpenComponent<MudText>(111);
                            cell.AddComponentParameter(112, "Typo", Typo.body1);
                            cell.AddAttribute(113, "ChildContent", (RenderFragment)(text => text.AddContent(114, item.Type)));
                            cell.CloseComponent();
                        }));
                        grid.CloseComponent();
                        grid.AddMarkupContent(115, "\r\n                        ");

                        grid.OpenComponent<MudItem>(116);
                        grid.AddComponentParameter(117, "xs", 12);
                        grid.AddComponentParameter(118, "md", 6);
                        grid.AddComponentParameter(119, "lg", 3);
                        grid.AddAttribute(120, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(121);
                            cell.AddComponentParameter(122, "Typo", Typo.body1);
                            cell.AddAttribute(123, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(124, "<strong>Value</strong>")));
                            cell.CloseComponent();
                            cell.AddMarkupContent(125, "\r\n                            ");
                            cell.OpenComponent<MudText>(126);
                            cell.AddComponentParameter(127, "Typo", Typo.body1);
                            cell.AddAttribute(128, "ChildContent", (RenderFragment)(text => text.AddContent(129, item.Value)));
                            cell.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
        // Script text that defines window.addMetaTag, the function OnAfterRenderAsync invokes; it
        // sits inside the container div after the last card.
        builder.AddMarkupContent(130, "<script>\r\n        window.addMetaTag = () => {\r\n            let meta = document.createElement('meta');\r\n            meta.name = \"robots\";\r\n            meta.content = \"noindex\";\r\n            document.getElementsByTagName('head')[0].appendChild(meta);\r\n        }\r\n    </script>");
        builder.CloseElement();
    }
}
