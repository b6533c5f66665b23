/*
 * Renders nothing and, as soon as it is initialised, sends the browser to /login with a full page
 * load.
 */
using Microsoft.AspNetCore.Components;


namespace ParkingGIS.Components.Account
{
    public class RedirectToLogin : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; }

        protected override void OnInitialized()
        {
            NavigationManager.NavigateTo("/login", true);
        }
    }
}
