/*
 * Sends the user to the site root through client-side navigation as soon as the component
 * initializes, adding a history entry.
 */
using Microsoft.AspNetCore.Components;

namespace SytaZo.Client.Pages._0_DEV_TEST;

public class TestBase : ComponentBase
{

    [Inject] private NavigationManager _navigationManager { get; set; } = null!;


    protected override void OnInitialized()
    {
        _navigationManager.NavigateTo("/",false,false);
    }
}
