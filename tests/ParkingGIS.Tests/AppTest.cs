using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ParkingGIS.Components;
using ParkingGIS.Data.Authentication;
using ParkingGIS.Services;

namespace ParkingGIS.Tests
{
    /// <summary>
    /// The app's own services (MauiProgram.AddServices) against the stub server, with the map
    /// script's calls recorded by bUnit's JS interop. Each test starts signed out with no saved
    /// preferences.
    /// </summary>
    [Collection("app")]
    public abstract class AppTest : BunitContext
    {
        protected readonly ServerFixture Server;

        protected AppTest(ServerFixture server)
        {
            Server = server;
            AthStorage.RemoveToken();
            File.Delete(Path.Combine(server.DataFolder, "preferences.json"));
            // bUnit puts placeholders in place of the authorization services; the app's own are used.
            Services.RemoveAll<IAuthorizationService>();
            Services.RemoveAll<IAuthorizationPolicyProvider>();
            MauiProgram.AddServices(Services);
            JSInterop.Mode = JSRuntimeMode.Loose;
            JSInterop.Setup<int>("leafletMap.findScreenSize").SetResult(1280);
        }

        protected T Service<T>() => Services.GetRequiredService<T>();

        protected Task LoginAs(string username, string password) =>
            Service<IAuthService>().LoginAsync(new LoginModel { Username = username, Password = password });

        /// <summary>
        /// The app as it starts: Routes at the given address.
        /// </summary>
        protected IRenderedComponent<Routes> RenderAt(string uri)
        {
            Service<NavigationManager>().NavigateTo(uri);
            return Render<Routes>();
        }
    }
}
