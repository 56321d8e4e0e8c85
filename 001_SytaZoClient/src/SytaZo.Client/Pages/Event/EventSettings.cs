/*
 * Renders an event's settings page as four cards (description, group settings, event settings,
 * registration terms), each showing read-only values until its edit button sets _currentForm,
 * which turns that card into input controls with save and cancel buttons. LoadEvent fills one
 * plain model object per card from the Event and Group parameters and the event's address,
 * converting start and end into the signed-in user's time zone. Save validates the card's captured
 * MudForm, then dispatches on _currentForm to a Save* method that sends a patch to the web API and
 * sets that card's error text on failure. Cancel clears errors and reloads every model, discarding
 * unsaved edits.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MudExRichTextEditor;
using MudExRichTextEditor.Types;
using SytaZo.Client.CS;
using SytaZo.Shared;
using SytaZo.Shared.Api.Address;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.User;
using SytaZo.Shared.Extensions;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using SytaZo.Shared.Validators;
using SkiaSharp;
using SkiaSharp.QrCode;
using Bonigi.Common;
using FluentValidation;

namespace SytaZo.Client.Pages.Event;

/// <summary>
/// Keeps one edit model, one error text, one MudForm reference and one validity flag per card,
/// while the single _currentForm value decides which card, if any, is editable, so at most one card
/// is in edit mode at a time.
/// </summary>
public class EventSettings : ComponentBase
{
    /// <summary>
    /// Used only to attach the current page URI to the system log entry written when the start
    /// date's time-zone lookup fails in SaveEventSettings.
    /// </summary>
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    /// <summary>
    /// Supplies the signed-in user, whose time zone converts event start and end to local time in
    /// LoadEvent and back to UTC in SaveEventSettings.
    /// </summary>
    [Inject] protected UserService _userService { get; set; } = null!;
    /// <summary>
    /// Gives access to the Address, Event, Group and SystemLog endpoints used for loading the
    /// address and for every save.
    /// </summary>
    [Inject] private WebApiService _webApiService { get; init; } = null!;

    /// <summary>
    /// Source of the initial values for three of the four cards; EventId is put on every event
    /// patch, and a non-null AddressId decides whether an address is both loaded and saved.
    /// </summary>
    [Parameter, EditorRequired]
    public EventDto Event { get; init; } = null!;

    /// <summary>
    /// Supplies the internal name and permalink shown on the group settings card, and Id is the key
    /// for the group patch.
    /// </summary>
    [Parameter, EditorRequired]
    public GroupDto Group { get; init; } = null!;

    /// <summary>
    /// Callback for when Even has been updated
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<string> OnUpdate { get; set; }
    
    /// <summary>
    /// None means no card is being edited; any other value makes the matching card render inputs
    /// and is the key Save dispatches on.
    /// </summary>
    private FormEnum _currentForm { get; set; } = FormEnum.None;

    /// <summary>
    /// Icon names for the edit, save and cancel buttons rendered by RenderCard.
    /// </summary>
    private const string EditIcon = Icons.Material.Filled.Edit;
    private const string SaveIcon = Icons.Material.Outlined.Check;
    private const string CancelIcon = Icons.Material.Outlined.Close;

    /// <summary>
    /// Runs once per component instance, so models are loaded here and afterwards only when Cancel
    /// reloads them.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await LoadEvent();
    }

    /// <summary>
    /// Rebuilds all four card models from the Event and Group parameters, so calling it again
    /// throws away any edits held in the current models.
    /// </summary>
    private async Task LoadEvent()
    {
        User user = await _userService.GetMeAsync();
        // Without a user no time zone is known, so the method returns before assigning any model
        // and the cards keep whatever models they held, the empty defaults on first load.
        if (user == null)
            return;

        // The address is fetched only when the event references one; otherwise the location and
        // coordinate fields stay null.
        AddressDto? address = Event.AddressId != null ? (await _webApiService.Address.GetAddressAsync(Event.AddressId.Value)).Item : null;

        _descriptionModel = new DescriptionItem
        {
            HtmlDescription = Event.TranslatedDescription
        };

        // PublicName comes from the event, while Name and PermaLink come from the group, which is
        // why SaveGroupSettings has to patch both.
        _groupSettingModel = new GroupSettingItem
        {
            Name = Group.Name,
            PublicName = Event.Name,
            PermaLink = Group.PermaLink
        };
        
        // The converted value keeps its time of day, and that time is copied into the separate
        // StartTime and EndTime below because the card edits date and time with two pickers;
        // SaveEventSettings joins them again. Example: a start of 18:30 local gives StartDate with
        // 18:30 and StartTime 18:30:00.
        DateTime? start = Event.StartDate != null ? Event.StartDate.Value.ToUserTimezone(user.GetTimeZone(out bool _, out Exception? _)) : null;
        DateTime? end = Event.EndDate != null ? Event.EndDate.Value.ToUserTimezone(user.GetTimeZone(out bool _, out Exception? _)) : null;

        // The underscore published fields are seeded with the same values as the visible ones so
        // that PublishChange has something to restore when publishing is switched back on.
        _eventSettingModel = new EventSettingItem
        {
            StartDate = start,
            StartTime = start?.TimeOfDay,
            EndDate = end,
            EndTime = end?.TimeOfDay,
            LastPaymentDate = Event.LastPayDate,
            LocationDescription = address?.Description,
            Latitude = address?.Latitude?.ToString(CultureInfo.InvariantCulture),
            Longitude = address?.Longitude?.ToString(CultureInfo.InvariantCulture),
            MaxParticipants = Event.ParticipantMax.ToString(),
            IsPublished = Event.IsActive ?? false,
            _publishedFrom = Event.PublicFromDate,
            PublishedFrom = Event.PublicFromDate,
            _publishedTo = Event.PublicToDate,
            PublishedTo = Event.PublicToDate
        };

        _registrationTermsModel = new RegistrationTermsItem
        {
            RegistrationTerms = Event.TranslatedRegistrationTerms
        };
    }
    
    /// <summary>
    /// Only changes state; the component's re-render after the click event is what switches the
    /// card to its inputs.
    /// </summary>
    protected void Edit(FormEnum field)
    {
        _currentForm = field;
    }
    
    /// <summary>
    /// Leaves edit mode and clears every card's error text, then reloads the models so edits made
    /// in the open card are discarded.
    /// </summary>
    protected async Task Cancel()
    {
        _currentForm = FormEnum.None;
        _descriptionErrorText = "";
        _groupSettingErrorText = "";
        _eventSettingErrorText = "";
        _registrationTermsErrorText = "";
        await LoadEvent();
    }
    
    /// <summary>
    /// Turning publishing off moves the visible published-from and published-to dates into the
    /// underscore fields and clears them, so they are not sent; turning it back on copies them
    /// back.
    /// </summary>
    protected async Task PublishChange(bool value)
    {
        if (value)
        {
            _eventSettingModel.PublishedFrom = _eventSettingModel._publishedFrom;
            _eventSettingModel.PublishedTo = _eventSettingModel._publishedTo;
        }
        else
        {
            _eventSettingModel._publishedFrom = _eventSettingModel.PublishedFrom;
            _eventSettingModel._publishedTo = _eventSettingModel.PublishedTo;
            _eventSettingModel.PublishedFrom = null;
            _eventSettingModel.PublishedTo = null;
        }
        
        await Task.CompletedTask;
    }

    /// <summary>
    /// The time argument is not read; the check uses both times on the model. A lifted comparison
    /// with a null time yields false, so nothing is reported until both times are set. Example:
    /// start 14:00 and end 10:00 on the same date return the message, while the same times on
    /// different dates return empty.
    /// </summary>
    private string ValidateStartTime(TimeSpan? time)
    {
        if (_eventSettingModel.StartTime >= _eventSettingModel.EndTime)
        {
            DateTime? sd = _eventSettingModel.StartDate?.Date;
            DateTime? ed = _eventSettingModel.EndDate?.Date;
        
            // Two null dates also compare equal, so the same-day message appears when only times
            // are filled in.
            if (sd == ed)
            {
                return "Starttid får inte vara senare än sluttid när start och slutdatum är samma dag";
            }
        }
        
        return string.Empty;
    }
    
    /// <summary>
    /// Mirrors ValidateStartTime so that the same-day conflict is reported on whichever time field
    /// is being validated.
    /// </summary>
    private string ValidateEndTime(TimeSpan? time)
    {
        if (_eventSettingModel.EndTime <= _eventSettingModel.StartTime)
        {
            DateTime? sd = _eventSettingModel.StartDate?.Date;
            DateTime? ed = _eventSettingModel.EndDate?.Date;
        
            if (sd == ed)
            {
                return "Sluttid får inte vara tidigate än starttid när start och slutdatum är samma dag";
            }
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Returns the current time when the start date lies in the past, otherwise the start date.
    /// Example: a start next week gives that start; a start yesterday gives now. A null StartDate
    /// makes the comparison false and returns null.
    /// </summary>
    private DateTime? GetMinPublishedFromTime()
    {
        return _eventSettingModel.StartDate < DateTime.Now ? DateTime.Now : _eventSettingModel.StartDate;
    }
    
    /// <summary>
    /// Called from a card's save button with that card's captured form and model; the model is
    /// passed as object and cast by the Save* method chosen for _currentForm.
    /// </summary>
    protected async Task Save(MudForm form, object model)
    {
        // Validation must run before IsValid is read so required fields, the time checks and the
        // max-participants rule are applied to current input.
        await form.Validate();
        if (!form.IsValid)
            return;
        
        // None throws explicitly, and Image has no arm at all, so reaching this with Image makes
        // the switch expression throw.
        Func<object, Task<bool>> func = _currentForm switch
        {
            FormEnum.Description => SaveDescription,
            FormEnum.GroupSettings => SaveGroupSettings,
            FormEnum.EventSettings => SaveEventSettings,
            FormEnum.RegistrationTerms => SaveRegistrationTerms,
            FormEnum.None => throw new InvalidOperationException("Invalid form")
        };

        // On false the chosen Save* method has already set its card's error text, and the card
        // stays in edit mode so RenderCard shows that text.
        if (await func(model))
        {
            _currentForm = FormEnum.None;
            _descriptionErrorText = "";
            _groupSettingErrorText = "";
            _eventSettingErrorText = "";
            _registrationTermsErrorText = "";
            // Raised with the default argument after every successful save, so the parent is told
            // something changed but receives no value.
            await OnUpdate.InvokeAsync();
        }
    }
    
    /// <summary>
    /// Does the same dispatch and reset as Save but without validating a form first.
    /// </summary>
    protected async Task SaveOld(object model)
    {
        Func<object, Task<bool>> func = _currentForm switch
        {
            FormEnum.Description => SaveDescription,
            FormEnum.GroupSettings => SaveGroupSettings,
            FormEnum.EventSettings => SaveEventSettings,
            FormEnum.RegistrationTerms => SaveRegistrationTerms,
            FormEnum.None => throw new InvalidOperationException("Invalid form")
        };

        if (await func(model))
        {
            _currentForm = FormEnum.None;
            _descriptionErrorText = "";
            _groupSettingErrorText = "";
            _eventSettingErrorText = "";
            _registrationTermsErrorText = "";
            await OnUpdate.InvokeAsync();
        }
    }

    /// <summary>
    /// Puts only the description on the event patch; on failure the description card gets a generic
    /// error.
    /// </summary>
    private async Task<bool> SaveDescription(object obj)
    {
        DescriptionItem model = (DescriptionItem)obj;
        
        EventPatch patch = new(Event.EventId)
        {
            TranslatedDescription = model.HtmlDescription
        };

        var result = await _webApiService.Event.UpdateEventAsync(patch);
        if (!result.Success)
        {
            _descriptionErrorText = "Okänt fel! Kunde inte spara.";
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Saves in two steps: the group's name and permalink first, then the event's public name, and
    /// stops at the first failed call.
    /// </summary>
    private async Task<bool> SaveGroupSettings(object obj)
    {
        GroupSettingItem model = (GroupSettingItem)obj;
        GroupPatch patch = new(Group.Id)
        {
            Name = model.Name,
            Permalink = model.PermaLink
        };

        Result<IdDto> result = await _webApiService.Group.PartialUpdateGroupAsync(patch);
        if (!result.Success)
        {
            // The API's failure description is searched for known keys in this order and the first
            // match chooses the message; anything unmatched falls back to a generic error.
            if (result.Description.Contains("nameNotUniqueAmongSiblings"))
            {
                _groupSettingErrorText = "Namnet är inte unikt. Namnet används redan av en syskongrupp.";
            }
            else if (result.Description.Contains("permalinkNotUnique"))
            {
                _groupSettingErrorText = "Permalänkar behöver vara unika. Permalänken används redan av en annan grupp.";
            }
            else if (result.Description.Contains("invalidPermaLink-TooSmall"))
            {
                _groupSettingErrorText = "Permalänk behöver innehålla minst tre tecken";
            }
            else if (result.Description.Contains("invalidPermaLink-TooBig"))
            {
                _groupSettingErrorText = "Permalänk kan inte innehålla mer än 100 tecken";
            }
            else if (result.Description.Contains("invalidPermaLink-IllegalCharacters") || result.Description.Contains("invalidPermaLink-UriValidationFailure"))
            {
                _groupSettingErrorText = "Permalänk får bara innehålla tecken avsedda för webbsidor: a-z, 0-9 och '-'";
            }
            else
            {
                _groupSettingErrorText = "Okänt fel! Kunde inte spara.";
            }
            return false;
        }

        // Reached only when the group update succeeded, so if this event call fails the group's
        // new name and permalink are already stored while the card stays open with an error.
        EventPatch eventPatch = new(Event.EventId)
        {
            Name = model.PublicName
        };
        
        Result<IdDto> eventResult = await _webApiService.Event.UpdateEventAsync(eventPatch);
        if (!eventResult.Success)
        {
            _groupSettingErrorText = "Okänt fel! Kunde inte spara.";
            return false;
        }
        
        // Requests a re-render through the component's dispatcher so the updated model values
        // show.
        await InvokeAsync(StateHasChanged);
        return true;
    }
    
    /// <summary>
    /// Converts the edited local date and time back to UTC, sends the event patch, and, when the
    /// event has an address, updates that address as a second call.
    /// </summary>
    private async Task<bool> SaveEventSettings(object obj)
    {
        EventSettingItem model = (EventSettingItem)obj;
        // Fetched again rather than cached so the current user's time zone is used for the
        // conversion.
        User? user = await _userService.GetMeAsync();
        bool hasError = false;
        Exception? exception = null;
        // The date's midnight plus StartTime rebuilds the local start; a missing time counts as
        // midnight. Example: a start date with StartTime 18:30 becomes 18:30 local on that day and
        // is then converted to UTC.
        DateTime? start = model.StartDate?.Date.Add(model.StartTime ?? TimeSpan.Zero).ToUtcTimezone(user.GetTimeZone(out hasError, out exception));
        
        // A time-zone lookup error is written to the system log as critical with the page URI, and
        // saving still continues.
        if (hasError && exception != null)
        {
            await _webApiService.SystemLog.AddSyslogAsync(exception.Message, exception, SyslogLevel.Critical, _navigationManager.Uri);
        }
        
        // Rebuilds the end the same way; hasError and exception are overwritten by this second
        // lookup.
        DateTime? end = model.EndDate?.Date.Add(model.EndTime ?? TimeSpan.Zero).ToUtcTimezone(user.GetTimeZone(out hasError, out exception));
        // An empty field means no maximum; otherwise the value is converted to int, relying on
        // _eventMaxParticipantsValidator having allowed only positive whole numbers through form
        // validation.
        int? maxParticipants = string.IsNullOrEmpty(model.MaxParticipants) ? null : Convert.ToInt32(model.MaxParticipants);
        
        // The last pay date and the published dates are sent as picked, without the time-zone
        // conversion applied to start and end.
        EventPatch patch = new(Event.EventId)
        {
            StartDate = start,
            EndDate = end,
            LastPayDate = model.LastPaymentDate,
            MaxParticipants = maxParticipants,
            IsActive = model.IsPublished,
            PublicFrom = model.PublishedFrom,
            PublicTo = model.PublishedTo
        };
        
        Result<IdDto> result = await _webApiService.Event.UpdateEventAsync(patch);
        if (!result.Success)
        {
            // Known failure keys get specific messages about date order; any other failure gets a
            // general hint to check the from and to dates.
            if (result.Description.Contains("invalidEndDate"))
            {
                _eventSettingErrorText = "Slutdatum kan inte ligga före startdatum.";
            }
            else if (result.Description.Contains("invalidPublicToDate"))
            {
                _eventSettingErrorText = "Publicerad till kan inte ligga före publicerad från.";
            }
            else
            {
                _eventSettingErrorText = "Kunde inte spara! Kontrollera att från- och tilldatum stämmer.";
            }
            return false;
        }

        // Only an existing address is updated; an event without AddressId never gets one from this
        // form.
        if (Event.AddressId != null)
        {
            // Parsed with the invariant culture, matching how LoadEvent formatted the coordinates.
            decimal? latitude = model.Latitude != null ? decimal.Parse(model.Latitude, CultureInfo.InvariantCulture) : null;
            decimal? longitude = model.Longitude != null ? decimal.Parse(model.Longitude, CultureInfo.InvariantCulture) : null;
            
            AddressPut addressModel = new(Event.AddressId.Value, Description: model.LocationDescription, Latitude: latitude, Longitude: longitude);
            Result<IdDto> addressResult = await _webApiService.Address.UpdateAddressAsync(addressModel);
            if (!addressResult.Success)
            {
                _eventSettingErrorText = "Okänt fel! Kunde inte spara.";
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Puts only the registration terms on the event patch and reports a generic error on failure.
    /// </summary>
    private async Task<bool> SaveRegistrationTerms(object obj)
    {
        RegistrationTermsItem model = (RegistrationTermsItem)obj;
        
        EventPatch patch = new(Event.EventId)
        {
            TranslatedRegistrationTerms = model.RegistrationTerms
        };

        if (!(await _webApiService.Event.UpdateEventAsync(patch)).Success)
        {
            _registrationTermsErrorText = "Okänt fel! Kunde inte spara.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects query, separator, tilde, backslash and line-break characters, then requires the text
    /// to form a well-formed relative URI. Example: "my-group" passes, while "a?b" fails at the
    /// character check.
    /// </summary>
    private bool ValidatePermalink(string permalink)
    {
        // Check if the permalink contains any illegal characters
        char[] illegalChars = { '?', '&', '~', '/', '\\', '\n', '\r'};
        
        if (permalink.Any(c => illegalChars.Contains(c)))
        {
            return false; // Permalink contains illegal characters
        }
        
        // Check if the permalink is a valid relative URI
        if (!Uri.IsWellFormedUriString("/" + permalink, UriKind.Relative))
        {
            return false; // Permalink is not a valid relative URI
        }

        return true;
    }

    #region Rendering
    /// <summary>
    /// Fixed sequence numbers 0 to 5 are used here; each card lives in its own region, so its inner
    /// frames can be numbered from zero. The save lambdas read the MudForm fields when clicked,
    /// after the form references have been captured during rendering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Event - Inställningar")));
        builder.CloseComponent();

        RenderCard(builder, 2, "Beskrivning", FormEnum.Description, RenderDescriptionForm, () => Save(FormDescription, _descriptionModel), _descriptionErrorText);
        RenderCard(builder, 3, "Gruppinställningar", FormEnum.GroupSettings, RenderGroupSettingsForm, () => Save(FormGroupSettings, _groupSettingModel), _groupSettingErrorText);
        RenderCard(builder, 4, "Eventinställningar", FormEnum.EventSettings, RenderEventSettingsForm, () => Save(FormEventSettings, _eventSettingModel), _eventSettingErrorText);
        RenderCard(builder, 5, "Anmälningsvillkor", FormEnum.RegistrationTerms, RenderRegistrationTermsForm, () => Save(FormRegistrationTerms, _registrationTermsModel), _registrationTermsErrorText);
    }

    /// <summary>
    /// Renders one card: a header with the title and, when the card is not being edited, an edit
    /// button; the content fragment; and, only in edit mode, save and cancel buttons plus an
    /// optional error alert.
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder, int sequence, string title, FormEnum form, RenderFragment content, Func<Task> save, string errorText)
    {
        // The region lets this helper reuse low sequence numbers without clashing with frames of
        // the other cards.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", "mb-6");
        builder.AddComponentParameter(2, "Style", "background: var(--mud-palette-background-gray);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(0);
            card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(0);
                header.AddComponentParameter(1, "Typo", Typo.h6);
                header.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                header.CloseComponent();
            }));
            card.AddAttribute(2, "CardHeaderActions", (RenderFragment)(actions =>
            {
                // The edit button is hidden only on the card being edited, so clicking another
                // card's button moves edit mode there directly, without a reload of the card that
                // was open.
                if (_currentForm != form)
                {
                    actions.OpenComponent<MudIconButton>(0);
                    actions.AddComponentParameter(1, "Icon", EditIcon);
                    actions.AddComponentParameter(2, "Color", Color.Primary);
                    actions.AddComponentParameter(3, "Size", Size.Small);
                    actions.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(form)));
                    actions.CloseComponent();
                }
            }));
            card.CloseComponent();

            // Content is always rendered; the form fragment decides for itself whether to show
            // inputs or plain text.
            card.OpenComponent<MudCardContent>(3);
            card.AddAttribute(4, "ChildContent", content);
            card.CloseComponent();

            // Buttons and errors appear only for the card being edited.
            if (_currentForm == form)
            {
                card.OpenComponent<MudCardActions>(5);
                card.AddAttribute(6, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudSpacer>(0);
                    actions.CloseComponent();

                    actions.OpenComponent<MudButton>(1);
                    actions.AddComponentParameter(2, "Variant", Variant.Filled);
                    actions.AddComponentParameter(3, "StartIcon", SaveIcon);
                    actions.AddComponentParameter(4, "Color", Color.Primary);
                    // Save is bound to the delegate passed in from BuildRenderTree, which carries
                    // this card's form and model.
                    actions.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
                    actions.AddComponentParameter(6, "Class", "mr-2");
                    actions.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Spara")));
                    actions.CloseComponent();

                    actions.OpenComponent<MudButton>(8);
                    actions.AddComponentParameter(9, "Variant", Variant.Filled);
                    actions.AddComponentParameter(10, "DropShadow", false);
                    actions.AddComponentParameter(11, "StartIcon", CancelIcon);
                    actions.AddComponentParameter(12, "Color", Color.Default);
                    // Cancel resets every card, not just this one.
                    actions.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    actions.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Avbryt")));
                    actions.CloseComponent();
                }));
                card.CloseComponent();

                // Since Save and Cancel clear every error text when leaving edit mode, an error
                // stays visible only on the card whose save failed.
                if (!string.IsNullOrEmpty(errorText))
                {
                    card.OpenComponent<MudAlert>(7);
                    card.AddComponentParameter(8, "Severity", MudBlazor.Severity.Error);
                    card.AddComponentParameter(9, "Class", "ma-4");
                    card.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, errorText)));
                    card.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a card's items in a MudForm inside a MudGrid, binds the form's IsValid and Errors both
    /// ways through the given callbacks, and hands the created MudForm to formReference so Save can
    /// validate it.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder, bool isValid, Action<bool> isValidChanged, string[] errors, Action<string[]> errorsChanged, Action<MudForm> formReference, RenderFragment items)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "IsValid", isValid);
        builder.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, isValidChanged));
        builder.AddComponentParameter(3, "Errors", errors);
        builder.AddComponentParameter(4, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, errorsChanged));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<MudGrid>(0);
            form.AddAttribute(1, "ChildContent", items);
            form.CloseComponent();
        }));
        // The captured reference is what Save receives as its form argument; before the first
        // render the field it is stored in is still unset.
        builder.AddComponentReferenceCapture(6, reference => formReference((MudForm)reference));
        builder.CloseComponent();
    }

    /// <summary>
    /// The rich text editor is rendered in both modes, just read-only unless the description card
    /// is being edited.
    /// </summary>
    private void RenderDescriptionForm(RenderTreeBuilder builder) =>
        RenderForm(builder, FormDescriptionSuccess, value => FormDescriptionSuccess = value,
            FormDescriptionErrors, value => FormDescriptionErrors = value,
            form => FormDescription = form,
            grid => RenderItem(grid, 0, true, item =>
                RenderRichTextEdit(item, _currentForm != FormEnum.Description, "Beskrving saknas!",
                    _descriptionModel.HtmlDescription, value => _descriptionModel.HtmlDescription = value)));

    /// <summary>
    /// Each grid item shows a text field while the group card is edited and a label with value
    /// otherwise; the input and the display use different sequence numbers so the renderer treats
    /// them as different frames when switching.
    /// </summary>
    private void RenderGroupSettingsForm(RenderTreeBuilder builder) =>
        RenderForm(builder, FormGroupSettingsSuccess, value => FormGroupSettingsSuccess = value,
            FormGroupSettingsErrors, value => FormGroupSettingsErrors = value,
            form => FormGroupSettings = form,
            grid =>
            {
                RenderItem(grid, 0, false, item =>
                {
                    if (_currentForm == FormEnum.GroupSettings)
                        RenderTextField(item, 0, "Namn", "Namn saknas!", _groupSettingModel.Name, value => _groupSettingModel.Name = value);
                    else
                        RenderDisplay(item, 1, "Namn", _groupSettingModel.Name);
                });
                // The public name has no required error, so RenderTextField leaves it optional
                // while name and permalink are required.
                RenderItem(grid, 1, false, item =>
                {
                    if (_currentForm == FormEnum.GroupSettings)
                        RenderTextField(item, 0, "Publikt namn", null, _groupSettingModel.PublicName, value => _groupSettingModel.PublicName = value);
                    else
                        RenderDisplay(item, 1, "Publikt namn", _groupSettingModel.PublicName);
                });
                RenderItem(grid, 2, false, item =>
                {
                    if (_currentForm == FormEnum.GroupSettings)
                        RenderTextField(item, 0, "Permalänk", "Permalänk saknas!", _groupSettingModel.PermaLink, value => _groupSettingModel.PermaLink = value, InputType.Text);
                    else
                        RenderDisplay(item, 1, "Permalänk", _groupSettingModel.PermaLink);
                });
            });

    /// <summary>
    /// Lays out start, end, last pay date and max participants on the first row, then, after a flex
    /// break, the published checkbox and the published-from and published-to dates.
    /// </summary>
    private void RenderEventSettingsForm(RenderTreeBuilder builder) =>
        RenderForm(builder, FormEventSettingsSuccess, value => FormEventSettingsSuccess = value,
            FormEventSettingsErrors, value => FormEventSettingsErrors = value,
            form => FormEventSettings = form,
            grid =>
            {
                RenderItem(grid, 0, false, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                    {
                        // Start dates can be picked from yesterday on and no later than the chosen
                        // end date; the time picker beside it runs ValidateStartTime.
                        RenderDatePicker(item, 0, "Börjar, datum", DateTime.Now.AddDays(-1), _eventSettingModel.EndDate, "Startdatum saknas!",
                            _eventSettingModel.StartDate, value => _eventSettingModel.StartDate = value);
                        RenderTimePicker(item, 1, "Börjar, klockslag", () => _eventSettingModel.StartTime, ValidateStartTime, "Börjar, klockslag saknas!",
                            _eventSettingModel.StartTime, value => _eventSettingModel.StartTime = value);
                    }
                    else
                    {
                        // The display formats StartDate, which holds the time of day loaded from
                        // the event.
                        RenderDisplay(item, 2, "Startdatum och tid", _eventSettingModel.StartDate?.AsBonigiDateTimeFormat() ?? "");
                    }
                });
                RenderItem(grid, 1, false, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                    {
                        // End dates cannot be earlier than the chosen start date and have no upper
                        // bound.
                        RenderDatePicker(item, 0, "Slutar, datum", _eventSettingModel.StartDate, null, "Slutdatum saknas!",
                            _eventSettingModel.EndDate, value => _eventSettingModel.EndDate = value);
                        RenderTimePicker(item, 1, "Slutar, klockslag", () => _eventSettingModel.EndTime, ValidateEndTime, "Slutar, klockslag saknas!",
                            _eventSettingModel.EndTime, value => _eventSettingModel.EndTime = value);
                    }
                    else
                    {
                        RenderDisplay(item, 2, "Slutdatum och tid", _eventSettingModel.EndDate?.AsBonigiDateTimeFormat() ?? "");
                    }
                });
                // The last pay date can be picked from yesterday on, with no upper bound, and is
                // required.
                RenderItem(grid, 2, false, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                        RenderDatePicker(item, 0, "Sista betaldag", DateTime.Now.AddDays(-1), null, "Sista betaldag saknas!",
                            _eventSettingModel.LastPaymentDate, value => _eventSettingModel.LastPaymentDate = value);
                    else
                        RenderDisplay(item, 1, "Sista betaldag", _eventSettingModel.LastPaymentDate?.AsBonigiDateOnlyFormat() ?? "");
                });
                // Max participants is a text field with number input, checked by
                // _eventMaxParticipantsValidator: empty or a positive whole number passes, so "12"
                // is accepted while "0", "-3" and "abc" are rejected. Immediate makes the value
                // update on each keystroke.
                RenderItem(grid, 3, false, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                    {
                        item.OpenComponent<MudTextField<string>>(0);
                        item.AddComponentParameter(1, "InputType", InputType.Number);
                        item.AddComponentParameter(2, "Validation", _eventMaxParticipantsValidator.Validation);
                        item.AddComponentParameter(3, "Immediate", true);
                        item.AddComponentParameter(4, "Label", "Totalt maxantal");
                        item.AddComponentParameter(5, "Variant", Variant.Outlined);
                        item.AddComponentParameter(6, "Margin", Margin.Dense);
                        item.AddComponentParameter(7, "Value", _eventSettingModel.MaxParticipants);
                        item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _eventSettingModel.MaxParticipants = value));
                        item.CloseComponent();
                    }
                    else
                    {
                        RenderDisplay(item, 9, "Totalt maxantal", _eventSettingModel.MaxParticipants);
                    }
                });

                // Forces the publishing controls to start on a new grid row.
                grid.OpenComponent<MudFlexBreak>(4);
                grid.CloseComponent();

                // Full width so the checkbox sits alone on its row; its change sets IsPublished
                // directly.
                RenderItem(grid, 5, true, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                    {
                        item.OpenComponent<MudCheckBox<bool>>(0);
                        item.AddComponentParameter(1, "Label", "Publicerad");
                        item.AddComponentParameter(2, "Value", _eventSettingModel.IsPublished);
                        item.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _eventSettingModel.IsPublished = value));
                        item.CloseComponent();
                    }
                    else
                    {
                        // Shown as raw markup, so the fixed Ja or Nej span is inserted as HTML.
                        RenderDisplay(item, 4, "Publicerad", text => text.AddMarkupContent(0, _eventSettingModel.IsPublished ? "<span>Ja</span>" : "<span>Nej</span>"));
                    }
                });
                // Published-from is limited to between a day before the start date and the end
                // date; outside edit mode it is shown only when the event is published and the
                // date is set.
                RenderItem(grid, 6, false, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                        RenderDatePicker(item, 0, "Publicerad från", _eventSettingModel.StartDate?.AddDays(-1), _eventSettingModel.EndDate, null,
                            _eventSettingModel.PublishedFrom, value => _eventSettingModel.PublishedFrom = value);
                    else if (_eventSettingModel.IsPublished && _eventSettingModel.PublishedFrom.HasValue)
                        RenderDisplay(item, 1, "Publicerad från", _eventSettingModel.PublishedFrom?.AsBonigiDateOnlyFormat());
                });
                // Published-to is limited to between yesterday and the end date and is displayed
                // under the same published-and-set condition.
                RenderItem(grid, 7, false, item =>
                {
                    if (_currentForm == FormEnum.EventSettings)
                        RenderDatePicker(item, 0, "Publicerad till", DateTime.Now.AddDays(-1), _eventSettingModel.EndDate, null,
                            _eventSettingModel.PublishedTo, value => _eventSettingModel.PublishedTo = value);
                    else if (_eventSettingModel.IsPublished && _eventSettingModel.PublishedTo.HasValue)
                        RenderDisplay(item, 1, "Publicerad till", _eventSettingModel.PublishedTo?.AsBonigiDateOnlyFormat());
                });
            });

    /// <summary>
    /// Same pattern as the description form, bound to the registration terms model.
    /// </summary>
    private void RenderRegistrationTermsForm(RenderTreeBuilder builder) =>
        RenderForm(builder, FormRegistrationTermsSuccess, value => FormRegistrationTermsSuccess = value,
            FormRegistrationTermsErrors, value => FormRegistrationTermsErrors = value,
            form => FormRegistrationTerms = form,
            grid => RenderItem(grid, 0, true, item =>
                RenderRichTextEdit(item, _currentForm != FormEnum.RegistrationTerms, "Anmälningsvillkor saknas!",
                    _registrationTermsModel.RegistrationTerms, value => _registrationTermsModel.RegistrationTerms = value)));

    /// <summary>
    /// Every item takes the full twelve columns on extra-small screens; non-full-width items take 6
    /// columns from medium and 4 from large, so two fit per row at medium width and three at large.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, int sequence, bool fullWidth, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (!fullWidth)
        {
            builder.AddComponentParameter(2, "md", 6);
            builder.AddComponentParameter(3, "lg", 4);
        }
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The editor is always marked required and uses the shared Quill toolbar; only readOnly
    /// changes between view and edit mode.
    /// </summary>
    private void RenderRichTextEdit(RenderTreeBuilder builder, bool readOnly, string requiredError, string value, Action<string> valueChanged)
    {
        builder.OpenComponent<MudExRichTextEdit>(0);
        builder.AddComponentParameter(1, "ReadOnly", readOnly);
        builder.AddComponentParameter(2, "Class", "m-2");
        builder.AddComponentParameter(3, "Placeholder", "Edit html");
        builder.AddComponentParameter(4, "Tools", QuillToolHelper.QuillTools);
        builder.AddComponentParameter(5, "Required", true);
        builder.AddComponentParameter(6, "RequiredError", requiredError);
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// InputType is set only when given, and a null requiredError leaves the field optional.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string? requiredError, string value, Action<string> valueChanged, InputType? inputType = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        if (inputType != null)
            builder.AddComponentParameter(1, "InputType", inputType.Value);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        if (requiredError != null)
        {
            builder.AddComponentParameter(5, "Required", true);
            builder.AddComponentParameter(6, "RequiredError", requiredError);
        }
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Passing null for minDate or maxDate leaves that side of the picker unbounded; a null
    /// requiredError makes the date optional.
    /// </summary>
    private void RenderDatePicker(RenderTreeBuilder builder, int sequence, string label, DateTime? minDate, DateTime? maxDate, string? requiredError, DateTime? value, Action<DateTime?> valueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "MinDate", minDate);
        builder.AddComponentParameter(2, "MaxDate", maxDate);
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Editable", true);
        builder.AddComponentParameter(5, "Placeholder", "Välj datum");
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Margin", Margin.Dense);
        if (requiredError != null)
        {
            builder.AddComponentParameter(8, "Required", true);
            builder.AddComponentParameter(9, "RequiredError", requiredError);
        }
        builder.AddComponentParameter(10, "Date", value);
        builder.AddComponentParameter(11, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, valueChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Always required; the For expression ties the picker to the model property, and the
    /// validation function runs during form validation in addition to the required check.
    /// </summary>
    private void RenderTimePicker(RenderTreeBuilder builder, int sequence, string label, Expression<Func<TimeSpan?>> field, Func<TimeSpan?, string> validation, string requiredError, TimeSpan? value, Action<TimeSpan?> valueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTimePicker>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Placeholder", "Välj klockslag");
        builder.AddComponentParameter(3, "Editable", true);
        builder.AddComponentParameter(4, "For", field);
        builder.AddComponentParameter(5, "Validation", validation);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Margin", Margin.Dense);
        builder.AddComponentParameter(8, "Required", true);
        builder.AddComponentParameter(9, "RequiredError", requiredError);
        builder.AddComponentParameter(10, "Time", value);
        builder.AddComponentParameter(11, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, valueChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a plain string in a fragment so both overloads share one layout.
    /// </summary>
    private static void RenderDisplay(RenderTreeBuilder builder, int sequence, string label, string? value) =>
        RenderDisplay(builder, sequence, label, text => text.AddContent(0, value));

    /// <summary>
    /// Renders the label in bold on one line and the value fragment beneath it, each in its own
    /// body text block.
    /// </summary>
    private static void RenderDisplay(RenderTreeBuilder builder, int sequence, string label, RenderFragment value)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
        {
            text.OpenElement(0, "strong");
            text.AddContent(1, label);
            text.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.body1);
        builder.AddAttribute(5, "ChildContent", value);
        builder.CloseComponent();
        builder.CloseRegion();
    }
    #endregion

    #region Fields
    /// <summary>
    /// Error lists bound two-way to each card's MudForm through RenderForm.
    /// </summary>
    private string[] FormDescriptionErrors = Array.Empty<string>();
    private string[] FormGroupSettingsErrors = Array.Empty<string>();
    private string[] FormEventSettingsErrors = Array.Empty<string>();
    private TimeSpan? _time = new (0, 45, 0);
    private string[] FormRegistrationTermsErrors = Array.Empty<string>();
    #endregion

    #region Model & validation
    /// <summary>
    /// Holds the description as HTML from the rich text editor.
    /// </summary>
    protected class DescriptionItem
    {
        public string HtmlDescription { get; set; } = string.Empty;
    }
    
    /// <summary>
    /// Mixes group fields with the event's public name, which SaveGroupSettings splits into a group
    /// patch and an event patch.
    /// </summary>
    protected class GroupSettingItem
    {
        public string Name { get; set; } = string.Empty;
        public string PublicName { get; set; } = string.Empty;
        public string PermaLink { get; set; } = string.Empty;
    }
    
    /// <summary>
    /// Start and end are held in the user's local time, and coordinates and max participants as
    /// text so they can be bound to text fields.
    /// </summary>
    protected class EventSettingItem
    {
        public DateTime? StartDate { get; set; }
        public TimeSpan? StartTime { get; set; }
        public DateTime? EndDate { get; set; }
        public TimeSpan? EndTime { get; set; }
        public DateTime? LastPaymentDate { get; set; }
        public string? LocationDescription { get; set; }
        public string? Latitude { get; set; }
        public string? Longitude { get; set; }
        public string? MaxParticipants { get; set; }
        public bool IsPublished { get; set; } = false;
        /// <summary>
        /// Backup copies that PublishChange restores when publishing is turned back on.
        /// </summary>
        public DateTime? _publishedFrom{ get; set; }
        public DateTime? PublishedFrom { get; set; }
        public DateTime? _publishedTo { get; set; }
        public DateTime? PublishedTo { get; set; }
    }
    
    protected class RegistrationTermsItem
    {
        public string RegistrationTerms { get; set; } = string.Empty;
    }

    /// <summary>
    /// None means no card is in edit mode; every other value except Image has a card and a Save*
    /// method.
    /// </summary>
    protected enum FormEnum
    {
        None,
        Image,
        Description,
        GroupSettings,
        EventSettings,
        RegistrationTerms
    }

    // ReSharper disable once InconsistentNaming
    private readonly FluentValueValidator<string> _eventMaxParticipantsValidator =
        new (x => x.Must(a => string.IsNullOrEmpty(a) || (int.TryParse(a, out int value) && value > 0)).WithMessage("Totalt maxantal behöver vara 1 eller högre. Om eventet inte har något maxantal kan det lämnas tomt."));
    
    // ReSharper disable once InconsistentNaming
    private DescriptionItem _descriptionModel = new ();
    // ReSharper disable once InconsistentNaming
    private GroupSettingItem _groupSettingModel = new ();
    // ReSharper disable once InconsistentNaming
    private EventSettingItem _eventSettingModel = new ();
    // ReSharper disable once InconsistentNaming
    private RegistrationTermsItem _registrationTermsModel = new();
    
    // ReSharper disable once InconsistentNaming
    private string _descriptionErrorText = "";
    // ReSharper disable once InconsistentNaming
    private string _groupSettingErrorText = "";
    // ReSharper disable once InconsistentNaming
    private string _eventSettingErrorText = "";
    // ReSharper disable once InconsistentNaming
    private string _registrationTermsErrorText = "";
    
    /// <summary>
    /// Bound to the form's IsValid; Save reads IsValid from the MudForm itself after validating.
    /// </summary>
    private bool FormDescriptionSuccess;
    /// <summary>
    /// Assigned by the component reference capture in RenderForm during rendering and used by the
    /// save button's lambda.
    /// </summary>
    private MudForm FormDescription;
    
    private bool FormGroupSettingsSuccess;
    private MudForm FormGroupSettings;
    
    private bool FormEventSettingsSuccess;
    private MudForm FormEventSettings;
    
    private bool FormRegistrationTermsSuccess;
    private MudForm FormRegistrationTerms;
    #endregion
}
