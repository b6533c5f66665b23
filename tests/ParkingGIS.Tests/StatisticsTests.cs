using Bunit;
using Common.Models;
using ParkingGIS.Services;

namespace ParkingGIS.Tests
{
    public class StatisticsTests : AppTest
    {
        public StatisticsTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task StatisticsCountTheSeededAreaPerConditionLeavingOutDeletedItems()
        {
            Server.Restart();
            await LoginAs("admin", "admin123");
            // The map saves the user's area; the page reads it from there.
            var area = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001");
            Service<IKeepUserData>().SaveUserArea(area);
            // A deleted pole whose sign was left live: its sign is not counted either.
            await Service<IPolesService>().CreatePole(new Pole { AreaCodeId = area, Condition = -2, Signs = { new Sign { SignCode = "M1", Position = 1 } } });

            var app = RenderAt("/Statistics");

            // Poles 0,1,2 (the -2 one left out); their signs 0,0 / 1,0,2 / 2; lines 0,1,2.
            app.WaitForAssertion(() => Assert.Equal(new[] { "3", "6", "3" }, app.FindAll("p strong").Select(s => s.TextContent)), TimeSpan.FromSeconds(10));
            Assert.Equal(new[]
            {
                "Καλός: 1", "Φθαρμένος: 1", "Χρειάζεται επισκευή: 1",
                "Καλή: 3", "Φθαρμένη: 1", "Χρειάζεται επισκευή: 2",
                "Καλή: 1", "Φθαρμένη: 1", "Χρειάζεται επισκευή: 1"
            }, app.FindAll("div.flex-wrap > span").Select(s => s.TextContent));
        }
    }
}
