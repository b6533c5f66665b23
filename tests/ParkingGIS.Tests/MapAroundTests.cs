/*
 * Tests the map page's own behaviour: switching between the poles and lines layers, keeping the
 * view and map type for the next opening, moving to the device position, and the new-version
 * banner. Each test opens the map through OpenMap. It then calls the Map component's methods on
 * the renderer's dispatcher and counts or reads the map script calls that bUnit recorded.
 */
using Bunit;
using ParkingGIS.Components;
using ParkingGIS.Components.Pages;
using ParkingGIS.Services;

namespace ParkingGIS.Tests
{
    public class MapAroundTests : AppTest
    {
        public MapAroundTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task LayerButtonSwitchesFromThePageAfterAPoleEditToLinesAndBack()
        {
            var map = Map(await OpenMap("/map/-2/-1/-1"));
            int poles = Count("addPoles");
            Assert.Equal(0, Count("createSavedLine"));

            // Each switch draws the other layer in full: lines, then poles again, then lines
            // again. After three switches the pole count and the line count have each doubled
            // once.
            await map.InvokeAsync(() => map.Instance.ChangeMarkers());
            int lines = Count("createSavedLine");
            Assert.True(lines > 0);
            Assert.Equal(poles, Count("addPoles"));

            await map.InvokeAsync(() => map.Instance.ChangeMarkers());
            Assert.Equal(2 * poles, Count("addPoles"));
            Assert.Equal(lines, Count("createSavedLine"));

            await map.InvokeAsync(() => map.Instance.ChangeMarkers());
            Assert.Equal(2 * lines, Count("createSavedLine"));
        }

        [Fact]
        public async Task MapViewIsReadBackByTheNextOpening()
        {
            var map = Map(await OpenMap("/map/0/-1/-1"));

            // MapInfo takes the zoom first; init gets it fourth, after the element id and the
            // position, with the map type last.
            await map.InvokeAsync(() => map.Instance.MapInfo(16, 37.9912, 23.7411));
            await DisposeComponentsAsync();
            await OpenMap("/map/0/-1/-1");

            Assert.Equal(new object[] { "map", 37.9912, 23.7411, 16, "RoadMap" }, JSInterop.Invocations["leafletMap.init"][^1].Arguments);
        }

        [Fact]
        public async Task MapTypeIsReadBackByTheNextInit()
        {
            var map = Map(await OpenMap("/map/0/-1/-1"));

            await map.InvokeAsync(() => map.Instance.ChangeMapType("Satellite"));
            await DisposeComponentsAsync();
            await OpenMap("/map/0/-1/-1");

            Assert.Equal("Satellite", JSInterop.Invocations["leafletMap.init"][^1].Arguments[4]);
        }

        [Fact]
        public async Task CurrentLocationMovesTheViewToTheDevicePosition()
        {
            var map = Map(await OpenMap("/map/0/-1/-1"));

            await map.InvokeAsync(() => map.Instance.GetCurrentLocation());

            // The view moves once, to the device position at zoom 19.
            Assert.Equal(new object[] { 37.9838, 23.7275, 19 }, Assert.Single(JSInterop.Invocations["leafletMap.setView"]).Arguments);
        }

        [Fact]
        public async Task BannerShowsOnlyWhenTheServerVersionIsNewer()
        {
            var app = await OpenMap("/map/0/-1/-1");
            Assert.Equal("Υπάρχει μία νέα έκδοση.1.0.0.1", app.Find(".newVersionMessage").TextContent);

            await Service<ISqliteDatabaseService>().SaveVersionApp(new[] { 1, 0, 0, 0 });
            try
            {
                await DisposeComponentsAsync();
                app = await OpenMap("/map/0/-1/-1");
                Assert.Empty(app.FindAll(".newVersionMessage"));
            }
            finally
            {
                await Service<ISqliteDatabaseService>().SaveVersionApp(new[] { 1, 0, 0, 1 });
            }
        }

        private static IRenderedComponent<Map> Map(IRenderedComponent<Routes> app) => app.FindComponent<Map>();

        private int Count(string call) => JSInterop.Invocations["leafletMap." + call].Count;
    }
}
