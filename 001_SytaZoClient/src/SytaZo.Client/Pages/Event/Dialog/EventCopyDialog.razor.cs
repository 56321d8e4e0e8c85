/*
 * Shows a dialog that copies an existing event into a parent group the user picks, with a new name
 * and start date. On initialization it fetches the event, then that event's group, and uses the
 * group's type identifier to stream in the groups that accept a child of that type. It then seeds
 * the model with the source event id and a suffixed name. The hand-built render tree binds a form
 * to that model, with one validator per field. The copy button validates, sends a copy request and
 * closes the dialog with the new event's id; cancel closes it without data.
 */
using Bonigi.Common;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SytaZo.Client.Components.Dialogs;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.Role;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using SytaZo.Shared.Validators;
using System.Threading.Tasks;

namespace SytaZo.Client.Pages.Event.Dialog;

public class EventCopyDialog : ComponentBase
{
    /// <summary>
    /// Form state that is turned into the copy request body. ParentGroupId starts at 0, which the
    /// parent group validator rejects, so the user must pick a group.
    /// </summary>
    protected class EventCopyModel
    {
        public string EventName { get; set; } = "";
        public int EventId { get; set; }
        public int ParentGroupId { get; set; }
        /// <summary>
        /// Nullable so the date picker can start empty. CopyEvent does nothing while this is still
        /// null.
        /// </summary>
        public DateTime? StartDate { get; set; }
    }
    /// <summary>
    /// Holds an id and display name pair that becomes one option in the parent group select.
    /// </summary>
    protected class ParentGroup
    {
        public int GroupId { get; set; }
        public string Name { get; set; } = "";

        public ParentGroup(int groupId, string name)
        {
            GroupId = groupId;
            Name = name;
        }
    }

    /// <summary>
    /// Set through the reference capture in BuildRenderTree, so it is only usable after the first
    /// render.
    /// </summary>
    MudForm _form = null!;
    /// <summary>
    /// Cascaded by the hosting MudBlazor dialog. Close and CopyEvent dereference it without a
    /// check, so the component expects to be shown as a dialog.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance? _mudDialog { get; init; }
    [Inject]
    private NavigationManager NavigationManager { get; init; } = null!;
    [Inject]
    private WebApiService _webApiService { get; set; } = null!;
    [Inject]
    private UserService _userService { get; set; } = null!;
    [Parameter]
    public int EventId { get; set; }
    /// <summary>
    /// Used only to seed the proposed name of the copy.
    /// </summary>
    [Parameter]
    public string EventName { get; set; }
    /// <summary>
    /// Starts as an empty instance so the first render has something to bind, and is replaced once
    /// loading finishes.
    /// </summary>
    private EventCopyModel _model { get; set; } = new();
    /// <summary>
    /// Filled page by page from a streamed result. Options appear in the order the stream yields
    /// them.
    /// </summary>
    private List<ParentGroup> _parentGroups = [];

    /// <summary>
    /// Each step needs the result of the one before: the event gives the group id, and the group
    /// gives the type identifier. If either call fails it returns early, leaving an empty parent
    /// list and the initial empty model.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var result = await _webApiService.Event.GetEvent(EventId);

        if (!result.Success)
        {
            return;
        }
        
        var groupResult = await _webApiService.Group.GetGroupAsync(result.Item.GroupId);
        if (!groupResult.Success)
        {
            return;
        }
        var identifier = groupResult.Item.TypeIdentifier;
        
        await LoadParentGroups(identifier);

        // ParentGroupId stays 0 and StartDate stays null, so both must be chosen. For example,
        // EventName "Vårfest" proposes "Vårfest-kopia".
        _model = new EventCopyModel
        {
            EventId = EventId,
            EventName = EventName + "-kopia"
        };
    }

    /// <summary>
    /// Appends each successful page of results to _parentGroups. The first failed page stops the
    /// loop but keeps the groups already added. Calling it twice would add duplicate options.
    /// </summary>
    private async Task LoadParentGroups(string groupTypeIdentifier)
    {
        await foreach (var response in _webApiService.Group.ListGroupsThatAllowsChildOfTypeAsync(groupTypeIdentifier))
        {
            if (!response.Success)
            {
                break;
            }
            var groups = response.Item.Results
                .Select(a => new ParentGroup(a.Id, a.Name))
                .ToList();
            _parentGroups.AddRange(groups);
        }

        // Re-renders so the select shows the options that arrived during loading.
        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Stops at the first failed gate: form validation, then a missing start date, then an
    /// unsuccessful API result. Only full success closes the dialog.
    /// </summary>
    protected async Task CopyEvent()
    {
        await _form.Validate();
        if (_form.IsValid == false) return;
        // The explicit null check is what makes the .Value on the next line valid.
        if (_model.StartDate is null) return;
        var body = new EventCopyBody(_model.EventId, _model.ParentGroupId, _model.EventName, _model.StartDate!.Value);
        var copyResult = await _webApiService.Event.CopyEventAsync(body);
        // On failure the dialog stays open and shows nothing to the user.
        if (copyResult.Success)
        {
            // Closes with the new event's id as the dialog result, so the caller can act on the
            // copy.
            _mudDialog!.Close(copyResult.Item.Id);
        }
    }

    /// <summary>
    /// Cancels by closing the dialog with no result data.
    /// </summary>
    protected async Task Close()
    {
        _mudDialog!.Close();
    }

    private bool ValidateUniqueName(string eventName, int? parentGroupId)
    {
        if (parentGroupId is > 0)
        {
            if (eventName != "")
            {
            }
        }

        return true;
    }

    /// <summary>
    /// The first message belongs to NotEmpty and the second to Length, because each WithMessage
    /// applies to the rule just before it. "ab" fails the length rule, while "abc" passes.
    /// </summary>
    private readonly FluentValueValidator<string> _eventNameValidator = new(x => x.NotEmpty().WithMessage("Eventnamn saknas").Length(3, 100).WithMessage("Längden på namnet måste vara från 3 till 100 täcken långt"));
    /// <summary>
    /// The date must be later than today's date at midnight, so picking today fails and tomorrow
    /// passes.
    /// </summary>
    private readonly FluentValueValidator<DateTime?> _eventStartDateValidator = new(x => x.GreaterThan(DateTime.Today).WithMessage("Startdatum måste vara ett framtida datum"));
    /// <summary>
    /// NotEmpty on an int rejects 0, the default of ParentGroupId, so no group is chosen until a
    /// real id is selected.
    /// </summary>
    private readonly FluentValueValidator<int> _parentGroupValidator = new(x =>x.NotEmpty().WithMessage("Tillhör saknas"));

    private string _uniqueNameValidationText = "";

    /// <summary>
    /// Kept in step with the form through the IsValid and IsValidChanged pair below.
    /// </summary>
    private bool _isValid = false;

    private bool ValidateStartDate(DateTime? startDate)
    {
        if (startDate.HasValue)
        {
            var utcTime = startDate.Value.ToUniversalTime();

            if (utcTime < DateTime.UtcNow)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The sequence numbers are fixed constants so the renderer can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudStack>(2);
            contentBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudAlert>(4);
                stackBuilder.AddComponentParameter(5, "Severity", MudBlazor.Severity.Info);
                stackBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(alertBuilder =>
                {
                    // Added as markup, so the embedded break tag renders as HTML rather than as
                    // text.
                    alertBuilder.AddMarkupContent(7, "\r\n                Du är på väg att kopiera detta event med dess roller, prisklasser och informationsfält.\r\n                Det startdatum du väljer använder vi för att anpassa datum för prisklasser och publiceringsdatum. Kom ihåg att alltid kontrollera prisklasser och informationsfält så att de stämmer överens med det aktuella eventet. Du kan när som helst ändra inställningar för eventet.<br>\r\n                *Startdatumet är det datum som eventet startar\r\n            ");
                }));
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<MudStack>(9);
                stackBuilder.AddComponentParameter(10, "Class", "mb-4");
                stackBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(formStackBuilder =>
                {
                    formStackBuilder.OpenComponent<MudForm>(12);
                    formStackBuilder.AddComponentParameter(13, "Model", _model);
                    // IsValid together with IsValidChanged forms a two-way binding that writes the
                    // form's validity back into _isValid.
                    formStackBuilder.AddComponentParameter(14, "IsValid", _isValid);
                    formStackBuilder.AddComponentParameter(15, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
                    formStackBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(formBuilder =>
                    {
                        formBuilder.OpenComponent<MudTextField<string>>(17);
                        formBuilder.AddComponentParameter(18, "Label", "Namn");
                        formBuilder.AddComponentParameter(19, "Validation", _eventNameValidator.Validation);
                        // Immediate pushes each keystroke through ValueChanged, so the name
                        // validates while the user types.
                        formBuilder.AddComponentParameter(20, "Immediate", true);
                        formBuilder.AddComponentParameter(21, "Variant", Variant.Outlined);
                        formBuilder.AddComponentParameter(22, "Margin", Margin.Dense);
                        formBuilder.AddComponentParameter(23, "Value", _model.EventName);
                        formBuilder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.EventName = value));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudSelect<int>>(26);
                        formBuilder.AddComponentParameter(27, "Label", "Tillhör");
                        formBuilder.AddComponentParameter(28, "Immediate", true);
                        formBuilder.AddComponentParameter(29, "Variant", Variant.Outlined);
                        formBuilder.AddComponentParameter(30, "Margin", Margin.Dense);
                        formBuilder.AddComponentParameter(31, "Validation", _parentGroupValidator.Validation);
                        formBuilder.AddComponentParameter(32, "Value", _model.ParentGroupId);
                        formBuilder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.ParentGroupId = value));
                        formBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(selectBuilder =>
                        {
                            // Adds one option per loaded group, with the group id as the bound
                            // value and its name as the label.
                            foreach (var parent in _parentGroups)
                            {
                                selectBuilder.OpenComponent<MudSelectItem<int>>(35);
                                selectBuilder.AddComponentParameter(36, "Value", parent.GroupId);
                                selectBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(itemBuilder =>
                                {
                                    itemBuilder.AddContent(38, parent.Name);
                                }));
                                selectBuilder.CloseComponent();
                            }
                        }));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudDatePicker>(40);
                        formBuilder.AddComponentParameter(41, "Validation", _eventStartDateValidator.Validation);
                        // Ties the picker to the model's StartDate so the form can track this
                        // field.
                        formBuilder.AddComponentParameter(42, "For", (System.Linq.Expressions.Expression<Func<DateTime?>>)(() => _model.StartDate));
                        formBuilder.AddComponentParameter(43, "DateFormat", "yyyy-MM-dd");
                        formBuilder.AddComponentParameter(44, "Variant", Variant.Outlined);
                        formBuilder.AddComponentParameter(45, "Margin", Margin.Dense);
                        formBuilder.AddComponentParameter(46, "Label", "Startdatum");
                        formBuilder.AddComponentParameter(47, "Date", _model.StartDate);
                        formBuilder.AddComponentParameter(48, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _model.StartDate = value));
                        formBuilder.CloseComponent();
                    }));
                    // The captured instance is what CopyEvent validates and what the Disabled
                    // check reads.
                    formStackBuilder.AddComponentReferenceCapture(49, form => _form = (MudForm)form);
                    formStackBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(50, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<MudButton>(51);
            actionsBuilder.AddComponentParameter(52, "Variant", Variant.Filled);
            actionsBuilder.AddComponentParameter(53, "Color", Color.Primary);
            actionsBuilder.AddComponentParameter(54, "StartIcon", Icons.Material.Outlined.Check);
            actionsBuilder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyEvent));
            actionsBuilder.AddComponentParameter(56, "ButtonType", ButtonType.Button);
            // On the first render _form is still null, so the expression is false and the button
            // is enabled. It turns disabled only once the form reports itself invalid.
            actionsBuilder.AddComponentParameter(57, "Disabled", _form?.IsValid == false);
            actionsBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(59, "Kopiera");
            }));
            actionsBuilder.CloseComponent();

            actionsBuilder.OpenComponent<MudButton>(61);
            actionsBuilder.AddComponentParameter(62, "Variant", Variant.Filled);
            actionsBuilder.AddComponentParameter(63, "StartIcon", Icons.Material.Outlined.Close);
            actionsBuilder.AddComponentParameter(64, "DropShadow", false);
            actionsBuilder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            actionsBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(67, "Avbryt");
            }));
            actionsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
