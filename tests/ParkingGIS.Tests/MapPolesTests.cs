using Bunit;

namespace ParkingGIS.Tests
{
    public class MapPolesTests : AppTest
    {
        public MapPolesTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task PolesPageDrawsBorderAndSeededPolesWithTheirSignPictures()
        {
            await LoginAs("admin", "admin123");

            var app = RenderAt("/map/0/-1/-1");

            app.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["leafletMap.scaleMarkers"]), TimeSpan.FromSeconds(15));
            Assert.Single(JSInterop.Invocations["leafletMap.init"]);
            Assert.Single(JSInterop.Invocations["leafletMap.createExistingPolygon"]);
            Assert.Equal(3, JSInterop.Invocations["leafletMap.addPoles"].Count);
        }
    }
}
