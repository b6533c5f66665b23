/*
 * Signs the user out when the page opens: OnInitializedAsync awaits the auth service's logout and
 * then does a full page load of /login, so the heading shows only until that navigation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ParkingGIS.Services;

namespace ParkingGIS.Components.Account
{
    [Route("/logout")]
    public class LogOut : ComponentBase
    {
        [Inject] private IAuthService AuthService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>LogOut</h3>");
        }

        protected override async Task OnInitializedAsync()
        {
            await AuthService.LogoutAsync();
            Navigation.NavigateTo("/login", true);
        }
    }
}
