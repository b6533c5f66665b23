/*
 * Drives the CurrentLine page in three forms: with no id it starts a new line, with an id and 1 it
 * edits one, and with an id and 2 it sets the length. Lines are saved first through ILineService;
 * the test then checks what the page hands the map script or what the server holds. For the
 * arrows, Press renders the length form, waits in LoadedLength for the stored length, types 50 and
 * clicks an arrow. Grow also checks that no line continues the end, and AssertPointBeyond measures
 * the result with Haversine.
 */
using Bunit;
using Common.Models;
using ParkingGIS.Components;
using ParkingGIS.Services;

namespace ParkingGIS.Tests
{
    public class CurrentLineTests : AppTest
    {
        public CurrentLineTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task NewLineFormHandsItsChoicesToTheMap()
        {
            await LoginAs("admin", "admin123");
            var app = RenderAt("/CurrentLine");
            Assert.Equal(3, app.FindAll("select").Count);
            await app.FindAll("select")[0].ChangeAsync("2");
            await app.FindAll("select")[1].ChangeAsync("#0000ff");
            await app.FindAll("select")[2].ChangeAsync("3");

            await app.FindAll("button").First(b => b.TextContent == "Εισαγωγή").ClickAsync();

            var args = Assert.Single(JSInterop.Invocations["leafletMap.setCreateLineToTrue"]).Arguments;
            Assert.IsType<Guid>(args[0]);
            // After the new id come the type, the colour, a condition of 0 (this form has no
            // select for it) and then the property, so the third select's 3 comes last.
            Assert.Equal(new object[] { 2, "#0000ff", 0, 3 }, args.Skip(1));
        }

        [Fact]
        public async Task EditFormLoadsALineAndItsSaveReachesTheServer()
        {
            var line = await CreateLine(38.2, 23.9, 38.201, 23.901, l => { l.LineType = 1; l.LineColor = "#0000ff"; l.LineProperty = 2; l.Condition = 1; });
            var app = RenderAt($"/CurrentLine/{line.Id}/1");
            // The form shows type, colour and property; the condition of 1 is not shown, but the
            // save keeps it.
            app.WaitForAssertion(() => Assert.Equal(new[] { "1", "#0000ff", "2" }, app.FindAll("select").Select(s => s.GetAttribute("value"))), Wait);

            await app.FindAll("select")[1].ChangeAsync("#ff00ff");
            await app.FindAll("button").First(b => b.TextContent == "Επεξεργασία").ClickAsync();

            var saved = await ServerLine(line.Id);
            Assert.Equal((1, "#ff00ff", 2, 1), (saved.LineType, saved.LineColor, saved.LineProperty, saved.Condition));
        }

        [Fact]
        public async Task LengthFormShowsTheLengthMapMeasures()
        {
            var line = await CreateLine(38.0, 23.7, 38.009, 23.71);

            var app = RenderAt($"/CurrentLine/{line.Id}/2");

            // From 38.0, 23.7 to 38.009, 23.71 is about 1001 m north and 876 m east, so about 1330
            // m in all.
            Assert.Equal("1330", LoadedLength(app));
        }

        [Fact]
        public async Task RightArrowHandsEditLineThePointLineLengthPastTheEnd()
        {
            var line = await CreateLine(38.3, 23.95, 38.301, 23.951);

            var args = await Grow(line, 1);

            // EditLine gets the line id as a string, then the new point, then the end being moved.
            Assert.Equal(new object[] { line.Id.ToString(), line.EndLatitude, line.EndLongitude }, new[] { args[0], args[3], args[4] });
            AssertPointBeyond((double)args[1], (double)args[2], line.EndLatitude, line.EndLongitude, line.StartLatitude, line.StartLongitude);
        }

        [Fact]
        public async Task RightArrowOnALineThatAnotherContinuesGoesLineLengthPastTheOther()
        {
            var line = await CreateLine(38.5, 23.97, 38.501, 23.971);
            var next = await CreateLine(38.501, 23.971, 38.502, 23.973);

            // Press is used here instead of Grow, because Grow requires that no line continues
            // this end.
            await Press(line, 1);

            var args = JSInterop.Invocations["leafletMap.EditLine"].Last().Arguments;
            Assert.Equal(line.Id.ToString(), args[0]);
            // Because next continues the line, the 50 m are measured past next's end, away from
            // next's start.
            AssertPointBeyond((double)args[1], (double)args[2], next.EndLatitude, next.EndLongitude, next.StartLatitude, next.StartLongitude);
        }

        [Fact]
        public async Task LeftArrowHandsEditLineThePointLineLengthBeforeTheStart()
        {
            var line = await CreateLine(38.4, 23.96, 38.401, 23.961);

            var args = await Grow(line, 0);

            Assert.Equal(new object[] { line.Id.ToString(), line.StartLatitude, line.StartLongitude }, new[] { args[0], args[3], args[4] });
            AssertPointBeyond((double)args[1], (double)args[2], line.StartLatitude, line.StartLongitude, line.EndLatitude, line.EndLongitude);
        }

        private async Task<Line> CreateLine(double lat1, double lng1, double lat2, double lng2, Action<Line> set = null)
        {
            await LoginAs("admin", "admin123");
            var line = new Line { Id = Guid.NewGuid(), StartLatitude = lat1, StartLongitude = lng1, EndLatitude = lat2, EndLongitude = lng2, LineColor = "#ff0000" };
            set?.Invoke(line);
            Assert.True((await Service<ILineService>().CreateLine(line)).IsSuccessful);
            return line;
        }

        /// <summary>
        /// Press on a line that no other continues, and the arguments it hands leafletMap.EditLine.
        /// </summary>
        private async Task<object[]> Grow(Line line, int arrow)
        {
            // The server answers 204, with no content, to a lookup at this line's end.
            Assert.Equal(204, (int)(await Service<ILineService>().GetLineByLatLng(line.EndLatitude, line.EndLongitude, "1")).StatusCode);
            await Press(line, arrow);

            return Assert.Single(JSInterop.Invocations["leafletMap.EditLine"]).Arguments.ToArray();
        }

        /// <summary>
        /// The length form with LineLength set to 50 and one arrow (0 left, 1 right) pressed.
        /// </summary>
        private async Task Press(Line line, int arrow)
        {
            var app = RenderAt($"/CurrentLine/{line.Id}/2");
            // Waiting for the stored length first stops it from arriving after the typed 50 and
            // replacing it.
            LoadedLength(app);
            await app.Find("input").ChangeAsync("50");

            // The two px-4 buttons are the arrows, with left first.
            await app.FindAll("button.px-4")[arrow].ClickAsync();
        }

        /// <summary>
        /// The length the form shows once the line is loaded (it starts at 1).
        /// </summary>
        private static string LoadedLength(IRenderedComponent<Routes> app)
        {
            // The form counts as loaded once the value is no longer 1, so a line whose shown
            // length is 1 would never pass this wait.
            app.WaitForAssertion(() => Assert.NotEqual("1", app.Find("input").GetAttribute("value")), Wait);
            return app.Find("input").GetAttribute("value");
        }

        /// <summary>
        /// The new point lies 50 m from the moved end, on the side away from the other end.
        /// </summary>
        private static void AssertPointBeyond(double lat, double lng, double endLat, double endLng, double otherLat, double otherLng)
        {
            // For the line from 38.3, 23.95 to 38.301, 23.951 the length is about 141 m. The point
            // must then lie 49.5 to 50.5 m from the end and within 1% of 191 m from the other end,
            // which places it past the end rather than to one side.
            double length = Haversine(endLat, endLng, otherLat, otherLng);
            Assert.InRange(Haversine(lat, lng, endLat, endLng), 49.5, 50.5);
            Assert.InRange(Haversine(lat, lng, otherLat, otherLng), (length + 50) * 0.99, (length + 50) * 1.01);
        }
    }
}
