/*
 * Runs a BankID sign-in: it starts an order for the optional SSN parameter, fetches a list of QR
 * strings, and then runs a one-second timer loop that rotates the shown QR string and polls the
 * order status on every other tick. The loop ends when a poll fails or returns a user list. The
 * render tree then chooses between error alerts, the QR card, a spinner, a no-access alert or one
 * card per candidate user. All of this state lives in fields that the background loop changes, and
 * each change is followed by `InvokeAsync(StateHasChanged)`. With exactly one candidate the loop
 * logs in on its own; otherwise the user picks one, and `Login` posts the choice and navigates to
 * the root.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using SytaZo.Client.Components.Scannable;
using SytaZo.Shared.Api.Security;
using SytaZo.Shared.Services;
using SytaZo.Shared.Services.WebApi;

namespace SytaZo.Client.Components.Authorization;

public class BankId : ComponentBase, IDisposable
{
    private string _currentQrCodeImage = string.Empty;
    private string _errorText = string.Empty;
    private bool _isErrorStartingOrder = false;
    /// <summary>
    /// QR strings returned by `GetQrCodeDatasAsync`; the loop cycles through them by index modulo
    /// count, so it needs at least one entry.
    /// </summary>
    private IList<string> _qrCodeDatas = [];
    private bool _orderHasStarted = false;
    private bool _orderCompleted = false;
    /// <summary>
    /// Set only after `StartOrderAsync` succeeds; `PollAsync`, `SameDeviceLogin` and `Login`
    /// dereference it with `!`, so they may run only after that point.
    /// </summary>
    private BankIdReference? _bankIdRef = null;
    /// <summary>
    /// Filled from a status result that carries a list; an empty list means the order finished but
    /// no account may sign in.
    /// </summary>
    private IList<SlimUser> _possibleUsers = [];
    /// <summary>
    /// Created in `OnInitializedAsync` (or lazily in `SwapQrCodeAsync`) and disposed either when
    /// the loop ends or when the component is torn down.
    /// </summary>
    private PeriodicTimer? _pollTimer;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudStack>(0);
        __builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        __builder.AddComponentParameter(2, "Justify", Justify.Center);
        __builder.AddComponentParameter(3, "Style", "width: 100%;");
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
            // A failed start or QR fetch takes precedence, and `return` leaves the stack with only
            // this alert.
            if (_isErrorStartingOrder)
            {
                __builder2.OpenComponent<MudAlert>(5);
                __builder2.AddComponentParameter(6, "Severity", Severity.Error);
                __builder2.AddComponentParameter(7, "Style", "width: 100%;");
                __builder2.AddAttribute(8, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                        __builder3.AddContent(9, _errorText);
                    }
                ));
                __builder2.CloseComponent();
                return;
            }
            else if (!string.IsNullOrWhiteSpace(_errorText))
            {
                __builder2.OpenComponent<MudAlert>(10);
                __builder2.AddComponentParameter(11, "Severity", Severity.Error);
                __builder2.AddComponentParameter(12, "Style", "width: 100%;");
                __builder2.AddAttribute(13, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                        __builder3.AddContent(14, _errorText);
                    }
                ));
                __builder2.CloseComponent();
                return;
            }
            else if (!string.IsNullOrEmpty(_currentQrCodeImage) && string.IsNullOrEmpty(_errorText) && !_orderCompleted)
            {
                __builder2.OpenComponent<MudCard>(15);
                __builder2.AddComponentParameter(16, "Style", "width: 100%;");
                __builder2.AddAttribute(17, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                        __builder3.OpenComponent<MudCardContent>(18);
                        __builder3.AddAttribute(19, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                                __builder4.OpenComponent<MudStack>(20);
                                __builder4.AddComponentParameter(21, "AlignItems", AlignItems.Center);
                                __builder4.AddAttribute(22, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) => {
                                        __builder5.OpenComponent<MudText>(23);
                                        __builder5.AddComponentParameter(24, "Typo", Typo.body1);
                                        __builder5.AddAttribute(25, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) => {
                                                __builder6.AddMarkupContent(26, "\r\n                        Öppna BankID-appen och skanna QR-koden.\r\n                    ");
                                            }
                                        ));
                                        __builder5.CloseComponent();
                                        __builder5.AddMarkupContent(27, "\r\n                    ");
                                        __builder5.OpenComponent<ScannableQrCode>(28);
                                        // The raw QR string is handed to `ScannableQrCode`, which
                                        // re-renders it on every tick as `_currentQrCodeImage`
                                        // rotates.
                                        __builder5.AddComponentParameter(29, "QrCodeText", _currentQrCodeImage);
                                        __builder5.CloseComponent();
                                        __builder5.AddMarkupContent(30, "\r\n                    ");
                                        __builder5.OpenComponent<MudButton>(31);
                                        __builder5.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SameDeviceLogin));
                                        __builder5.AddComponentParameter(33, "Variant", Variant.Filled);
                                        __builder5.AddComponentParameter(34, "Color", Color.Primary);
                                        __builder5.AddComponentParameter(35, "Size", Size.Large);
                                        __builder5.AddComponentParameter(36, "FullWidth", true);
                                        __builder5.AddAttribute(37, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) => {
                                                __builder6.AddMarkupContent(38, "Logga in på samma enhet");
                                            }
                                        ));
                                        __builder5.CloseComponent();
                                    }
                                ));
                                __builder4.CloseComponent();
                            }
                        ));
                        __builder3.CloseComponent();
                    }
                ));
                __builder2.CloseComponent();
            }
            // Reached when the status returned an empty list: the order is done but there is no
            // account to offer.
            if (_orderCompleted && _possibleUsers.Count == 0)
            {
                __builder2.OpenComponent<MudAlert>(39);
                __builder2.AddComponentParameter(40, "Severity", Severity.Error);
                __builder2.AddComponentParameter(41, "Style", "width: 100%;");
                __builder2.AddAttribute(42, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                        __builder3.AddMarkupContent(43, "\r\n            Du saknar behörighet för att logga in via BankID\r\n        ");
                    }
                ));
                __builder2.CloseComponent();
            }
            // The spinner covers the start and QR calls, because `_qrCodeDatas` stays empty until
            // both succeed.
            if (!_orderCompleted && _qrCodeDatas.Count == 0)
            {
                __builder2.OpenComponent<MudProgressCircular>(44);
                __builder2.AddComponentParameter(45, "Color", Color.Primary);
                __builder2.AddComponentParameter(46, "Style", "height:70px;width:70px;");
                __builder2.AddComponentParameter(47, "Indeterminate", true);
                __builder2.CloseComponent();
            }
            if (_orderCompleted && _possibleUsers.Count > 0)
            {
                // Each `foreach` iteration has its own `user` variable, so each button's lambda
                // logs in the user of its own card.
                foreach (var user in _possibleUsers)
                {
                    __builder2.OpenComponent<MudCard>(48);
                    __builder2.AddComponentParameter(49, "Style", "width: 100%;");
                    __builder2.AddAttribute(50, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                            __builder3.OpenComponent<MudCardContent>(51);
                            __builder3.AddAttribute(52, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                                    __builder4.OpenComponent<MudStack>(53);
                                    __builder4.AddComponentParameter(54, "Row", true);
                                    __builder4.AddComponentParameter(55, "AlignItems", AlignItems.Center);
                                    __builder4.AddComponentParameter(56, "Wrap", Wrap.Wrap);
                                    __builder4.AddAttribute(57, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) => {
                                            __builder5.OpenElement(58, "div");
                                            __builder5.AddAttribute(59, "class", "user-account-info");
                                            __builder5.OpenElement(60, "p");
                                            __builder5.OpenElement(61, "strong");
                                            __builder5.AddContent(62, user.Organization);
                                            __builder5.CloseElement();
                                            __builder5.AddMarkupContent(63, "<br>");
                                            __builder5.AddContent(64, user.FirstName);
                                            __builder5.AddContent(65, " ");
                                            __builder5.AddContent(66, user.LastName);
                                            __builder5.CloseElement();
                                            __builder5.CloseElement();
                                            __builder5.AddMarkupContent(67, "\r\n                        ");
                                            __builder5.OpenComponent<MudButton>(68);
                                            __builder5.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Login(user)));
                                            __builder5.AddComponentParameter(70, "Variant", Variant.Filled);
                                            __builder5.AddComponentParameter(71, "Color", Color.Primary);
                                            __builder5.AddComponentParameter(72, "StartIcon", Icons.Material.Filled.Login);
                                            __builder5.AddComponentParameter(73, "class", "rz-ml-auto");
                                            __builder5.AddAttribute(74, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) => {
                                                    __builder6.AddContent(75, " Logga in");
                                                }
                                            ));
                                            __builder5.CloseComponent();
                                        }));
                                    __builder4.CloseComponent();
                                }));
                            __builder3.CloseComponent();
                        }
                    ));
                    __builder2.CloseComponent();
                }
            }
        }
    ));
        __builder.CloseComponent();
    }

    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private ICookieService _cookieService { get; set; } = null!;
    [Inject] private WebApiService _webApiService { get; set; } = null!;
    /// <summary>
    /// Passed unchanged to `StartOrderAsync`; null is allowed by the type.
    /// </summary>
    [Parameter] public string? SSN { get; set; } = null!;

    /// <summary>
    /// Runs the two startup calls in order; either failure stores the description and stops before
    /// any timer or loop exists.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        _possibleUsers = new List<SlimUser>();
        _orderCompleted = false;

        var startOrderResult = await _webApiService.AuthBankId.StartOrderAsync(SSN);
        if (!startOrderResult.Success)
        {
            _isErrorStartingOrder = true;
            _errorText = startOrderResult.Description!;
            return;
        }
        _bankIdRef = startOrderResult.Item!;

        // Requests the QR strings for this order's reference, passing 120 unchanged.
        var getQrCodeResult = await _webApiService.AuthBankId.GetQrCodeDatasAsync(_bankIdRef.Reference, 120);
        if (!getQrCodeResult.Success)
        {
            _isErrorStartingOrder = true;
            _errorText = getQrCodeResult.Description!;
            return;
        }

        // initial values for poll
        _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        _qrCodeDatas = getQrCodeResult.Item!;

        await InvokeAsync(StateHasChanged);
        // Started without `await`, so initialization returns and the component renders while the
        // loop keeps running on its own.
        SwapQrCodeAsync();
    }

    // returns whether polling should continue
    private async Task<bool> PollAsync()
    {
        var statusResult = await _webApiService.AuthBankId.GetStatusAsync(_bankIdRef!.Reference);
        if (!statusResult.Success)
        {
            _errorText = statusResult.Description!;
            return false;
        }

        var slimUserList = statusResult.Item;
        if (slimUserList is not null)
        {
            _possibleUsers = slimUserList;
            return false;
        }

        return true;
    }

    private async Task SwapQrCodeAsync()
    {
        // Yields so that the rest of the loop runs after the caller has already moved on.
        await Task.Yield();
        // Shows the first QR string at once, without waiting for the first timer tick.
        _currentQrCodeImage = _qrCodeDatas[0];
        await InvokeAsync(StateHasChanged);

        if (_pollTimer is null)
        {
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        }
        int qrIndex = 0;
        bool continuePolling = true;
        // `WaitForNextTickAsync` returns false once the timer is disposed, so `Dispose` ends this
        // loop when the component goes away.
        while (continuePolling && await _pollTimer.WaitForNextTickAsync())
        {
            // With three strings, `qrIndex` 0, 1, 2, 3 shows entries 0, 1, 2, 0, so the first tick
            // repeats the string already shown.
            _currentQrCodeImage = _qrCodeDatas[qrIndex % _qrCodeDatas.Count];
            // Polls when `qrIndex` is 0, 2, 4 and so on, which is about once every two seconds at
            // a one-second period.
            if (qrIndex % 2 == 0) // only poll every other second
            {
                continuePolling = await PollAsync();
                // Any stop counts as completed, including a failed poll; that case is rendered by
                // the error branch.
                _orderCompleted = !continuePolling;
            }

            qrIndex++;

            await InvokeAsync(StateHasChanged);
        }

        // A single candidate is logged in without a click; several candidates wait for the user's
        // choice, and none leaves the no-access alert.
        if (_possibleUsers.Count == 1)
        {
            await Login(_possibleUsers[0]);
        }
        _pollTimer.Dispose();
    }

    /// <summary>
    /// Opens the BankID app on this device through the `bankid` URL scheme with the order's
    /// auto-start token; both `NavigateTo` flags are false, so there is no forced reload and no
    /// history replace.
    /// </summary>
    private void SameDeviceLogin()
    {
        _navigationManager.NavigateTo($"bankid:///?autostarttoken={_bankIdRef!.AutoStartToken}" +
            $"&redirect=null", false, false);
    }

    private async Task Login(SlimUser? user)
    {
        // Null users or negative ids are ignored without any message.
        if (user is null || user.ContactId < 0 || user.UserId < 0) return;
        var loginResult = await _webApiService.AuthBankId.LoginAsync(_bankIdRef!.Reference, user.UserId, user.ContactId);
        if (!loginResult.Success)
        {
            // The failure text is shown through the `_errorText` branch of the render tree.
            _errorText = loginResult.Description!;
            await InvokeAsync(StateHasChanged);
            return;
        }
        _navigationManager.NavigateTo($"/", false, false);
    }

    public void Dispose()
    {
        _pollTimer?.Dispose();
    }
}
