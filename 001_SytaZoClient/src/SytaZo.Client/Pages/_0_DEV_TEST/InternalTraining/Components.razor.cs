/*
 * Redirects to the root on initialization and also holds a loader that fetches the current user
 * and contact, requests a token keyed by their IDs, and re-renders with the first token returned.
 */
using Microsoft.AspNetCore.Components;

namespace SytaZo.Client.Pages._0_DEV_TEST.InternalTraining;

[Route("/DEVTEST/InternalTraining")]
public partial class Components : TestBase
{
    [Inject]
    private NavigationManager _navigationManager { get; set; }
    [Inject]
    private SytaZo.Shared.Services.WebApi.WebApiService _webApi { get; set; }
    [Inject]
    private SytaZo.Shared.Services.UserSv.UserService _userService { get; set; }


    protected override void OnInitialized()
    {
        // The false arguments navigate without a forced reload and without replacing the history
        // entry.
        _navigationManager.NavigateTo("/", false, false);
    }

    int _dataBindingInt = 1;
    string _dataBindingString = "aaa";
    int _eventCallbackIncrementStartvalue = 7;
    int _eventCallbackIncrementBy = 2;
    bool _switchValueInsideComponent = false;

    Shared.Api.User.User _meUser;
    Shared.Api.Contact.ContactDto _meContact;
    Shared.Api.TokenGenerator.TokenizedStringDto _token;

    protected async Task LoadSomeServerStuffAsync()
    {
        _meUser = await _userService.GetMeAsync();
        _meContact = await _userService.GetMeContactAsync();

        // Both awaits above must complete first, since the token pairs read the contact's Id and
        // the user's UserId.
        var res = await _webApi.TokenGenerator.GenerateTokensAsync(new Shared.Api.ShortUrl.GenerateTokenPost()
        {
            Subjects = new[]
                    {
                        new Shared.Api.ShortUrl.TokenSubject()
                        {
                            Id = "XX",
                            TokenPairs = new Dictionary<char, int>()
                            {
                                { 'C', _meContact.Id },
                                { 'U', _meUser.UserId }
                            }
                        }
                    }
        });
        // Keeps only the first result item, matching the single subject sent.
        _token = res.Item[0];

        // Queues the re-render on the component's dispatcher after the awaits.
        await InvokeAsync(StateHasChanged);
    }
}
