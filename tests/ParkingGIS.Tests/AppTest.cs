using System.Text.Json;
using Bunit;
using Common.Models;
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
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        protected static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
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

        /// <summary>
        /// Signs in as admin, renders the app at the address and waits until that opening has
        /// drawn its layer (the map script's drawnCall once more).
        /// </summary>
        protected async Task<IRenderedComponent<Routes>> OpenMap(string uri, string drawnCall = "scaleMarkers")
        {
            await LoginAs("admin", "admin123");
            int opened = JSInterop.Invocations["leafletMap." + drawnCall].Count;
            var app = RenderAt(uri);
            app.WaitForAssertion(() => Assert.Equal(opened + 1, JSInterop.Invocations["leafletMap." + drawnCall].Count), TimeSpan.FromSeconds(15));
            return app;
        }

        protected async Task<Pole> ServerPole(Guid id) =>
            JsonSerializer.Deserialize<Pole>((await Service<IPolesService>().GetPoleById(id)).Content, Web);

        protected async Task<Line> ServerLine(Guid id) =>
            JsonSerializer.Deserialize<Line>((await Service<ILineService>().GetLineById(id)).Content, Web);

        protected static double Haversine(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 6371008.8 * Math.Asin(Math.Sqrt(h));
        }
    }
}
