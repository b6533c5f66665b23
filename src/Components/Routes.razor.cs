/*
 * Builds the root tree, with authentication state cascading to a Router over this assembly. A
 * matched route renders through AuthorizeRouteView, with MainLayout as the default layout. A
 * page's authorization requirements then decide whether the page shows or RedirectToLogin renders
 * in its place. An address that matches no route shows a Greek not-found notice.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using ParkingGIS.Components.Account;
using ParkingGIS.Components.Layout;

namespace ParkingGIS.Components
{
    /// <summary>
    /// The root component. Pages that need a signed-in user send anyone else to the login page.
    /// </summary>
    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(stateBuilder =>
            {
                stateBuilder.OpenComponent<Router>(2);
                stateBuilder.AddComponentParameter(3, "AppAssembly", typeof(Routes).Assembly);
                // Found is a template over RouteData: each match produces a fragment that builds
                // the AuthorizeRouteView for that route.
                stateBuilder.AddComponentParameter(4, "Found", (RenderFragment<RouteData>)(routeData => routeBuilder =>
                {
                    routeBuilder.OpenComponent<AuthorizeRouteView>(5);
                    routeBuilder.AddComponentParameter(6, "RouteData", routeData);
                    routeBuilder.AddComponentParameter(7, "DefaultLayout", typeof(MainLayout));
                    // Renders RedirectToLogin whenever the user fails the page's authorization;
                    // the state argument is not used.
                    routeBuilder.AddComponentParameter(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(state => redirectBuilder =>
                    {
                        redirectBuilder.OpenComponent<RedirectToLogin>(9);
                        redirectBuilder.CloseComponent();
                    }));
                    routeBuilder.CloseComponent();
                }));
                stateBuilder.AddComponentParameter(10, "NotFound", (RenderFragment)(notFoundBuilder =>
                    notFoundBuilder.AddMarkupContent(11, "<p class=\"text-white p-4\" role=\"alert\">Η σελίδα δεν βρέθηκε.</p>")));
                stateBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
