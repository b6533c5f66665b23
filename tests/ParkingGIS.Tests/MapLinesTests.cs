/*
 * Tests the map's lines layer, opened at /map/1/-1/-1, where the third part of the address filters
 * by condition, and the line dialogs. NewLine saves lines first through ILineService, all with the
 * same ends and area. Each test then calls the Map component's methods directly and checks the
 * recorded createSavedLine and createLine calls or the line the server holds. A deleted line has
 * condition -2, and each drawn line gives two createSavedLine calls, one for each end.
 */
using Bunit;
using Common.Models;
using Microsoft.AspNetCore.Components.Web;
using ParkingGIS.Components;
using ParkingGIS.Components.Pages;
using ParkingGIS.Services;

namespace ParkingGIS.Tests
{
    public class MapLinesTests : AppTest
    {

        public MapLinesTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task LinesPageDrawsEachLineFromStartToEnd()
        {
            await LoginAs("admin", "admin123");
            var kept = await NewLine(1);
            var deleted = await NewLine(-2);

            await OpenMap("/map/1/-1/-1", "scalePolylines");

            // Each call carries the id, one end's point, and then the line's values with the
            // condition last; the start comes first.
            var calls = Drawn().Where(a => a[0].Equals(kept)).Select(a => a.Skip(1)).ToList();
            Assert.Equal(2, calls.Count);
            Assert.Equal(new object[] { 37.9800, 23.7300, 1, "#0000ff", 1 }, calls[0]);
            Assert.Equal(new object[] { 37.9810, 23.7310, 1, "#0000ff", 1 }, calls[1]);
            Assert.DoesNotContain(Drawn(), a => a[0].Equals(deleted));
        }

        [Fact]
        public async Task LineFilterKeepsOnlyThatCondition()
        {
            await LoginAs("admin", "admin123");
            var fair = await NewLine(1);
            var poor = await NewLine(2);

            await OpenMap("/map/1/-1/2", "scalePolylines");

            // Every line drawn, not just the two saved here, has condition 2 at index 5.
            Assert.All(Drawn(), a => Assert.Equal(2, a[5]));
            Assert.Equal(2, Drawn().Count(a => a[0].Equals(poor)));
            Assert.DoesNotContain(Drawn(), a => a[0].Equals(fair));
        }

        [Fact]
        public async Task NewLineDialogStartsDrawingWithTheChosenValues()
        {
            await LoginAs("admin", "admin123");
            // Address 2 opens the new-line dialog at once, so there is no layer draw to wait for,
            // only the dialog title.
            var app = RenderAt("/map/2/-1/-1");
            app.WaitForAssertion(() => Assert.Equal("Δημιουργία Νέας Γραμμής", app.Find(".modal-title").TextContent), TimeSpan.FromSeconds(15));

            await Choose(app, "2", "#0000ff", "3", "1");
            // The click also runs on the renderer, because the page may still be re-rendering
            // after the selects change.
            await app.InvokeAsync(() => app.Find(".modal-body button").ClickAsync(new MouseEventArgs()));

            var started = Assert.Single(JSInterop.Invocations["leafletMap.setCreateLineToTrue"]).Arguments;
            Assert.IsType<Guid>(started[0]);
            // Choose takes type, colour, property and condition, but the map gets type, colour,
            // condition and property, so the 1 comes before the 3.
            Assert.Equal(new object[] { 2, "#0000ff", 1, 3 }, started.Skip(1));
            Assert.Contains("Τοποθετήστε τα δύο σημεία αρχής και τέλους", app.Markup);
        }

        [Fact]
        public async Task CreateLinesSavesTheDrawnLine()
        {
            var app = await OpenMap("/map/1/-1/-1", "scalePolylines");
            var id = Guid.NewGuid();

            // The arguments are the id, the start, the end, then type, colour, property and
            // condition; no area is passed.
            await app.InvokeAsync(() => Map(app).CreateLines(id, 37.9801, 23.7301, 37.9811, 23.7311, 2, "#009933", 3, 1));

            var line = await ServerLine(id);
            Assert.Equal((37.9801, 23.7301, 37.9811, 23.7311), (line.StartLatitude, line.StartLongitude, line.EndLatitude, line.EndLongitude));
            Assert.Equal((2, "#009933", 3, 1, "admin"), (line.LineType, line.LineColor, line.LineProperty, line.Condition, line.CreatedBy));
            // The saved area id is not among the call's arguments, yet it matches the one NewLine
            // gives its lines.
            Assert.Equal(Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001"), line.AreaCodeId);
            Assert.Equal(2, Drawn().Count(a => a[0].Equals(id)));
        }

        [Fact]
        public async Task UpdateLinesLengthSavesTheNewEndsOfBothLines()
        {
            await LoginAs("admin", "admin123");
            var first = await NewLine(0);
            var second = await NewLine(1);
            var app = await OpenMap("/map/1/-1/-1", "scalePolylines");

            // Both lines get new ends in one call, and the first line's end meets the second
            // line's start at 37.9815, 23.7315.
            await app.InvokeAsync(() => Map(app).UpdateLinesLength(first, 37.9802, 23.7302, 37.9815, 23.7315, second, 37.9815, 23.7315, 37.9820, 23.7320));

            var a = await ServerLine(first);
            var b = await ServerLine(second);
            Assert.Equal((37.9802, 23.7302, 37.9815, 23.7315, 0), (a.StartLatitude, a.StartLongitude, a.EndLatitude, a.EndLongitude, a.Condition));
            // Only the ends change: each line keeps its condition.
            Assert.Equal((37.9815, 23.7315, 37.9820, 23.7320, 1), (b.StartLatitude, b.StartLongitude, b.EndLatitude, b.EndLongitude, b.Condition));
        }

        [Fact]
        public async Task EditDialogSavesTheChosenValues()
        {
            await LoginAs("admin", "admin123");
            var id = await NewLine(0);
            var app = await OpenMap("/map/1/-1/-1", "scalePolylines");

            // Selecting the line first makes its action buttons appear.
            await app.InvokeAsync(() => Map(app).GetLineInformation(id.ToString()));
            await app.Find("button[title='Επεξεργασία Στοιχείων']").ClickAsync(new MouseEventArgs());
            Assert.Equal("Επεξεργασία Γραμμής", app.Find(".modal-title").TextContent);
            await Choose(app, "2", "#996633", "3", "1");
            await app.Find(".modal-body button").ClickAsync(new MouseEventArgs());

            var line = await ServerLine(id);
            Assert.Equal((2, "#996633", 3, 1, "admin"), (line.LineType, line.LineColor, line.LineProperty, line.Condition, line.ModifiedBy));
            // After the save, the dialog switches to its success title.
            Assert.Equal("Επιτυχία", app.Find(".modal-title").TextContent);
        }

        [Fact]
        public async Task DeleteLineMarksItDeleted()
        {
            await LoginAs("admin", "admin123");
            var id = await NewLine(0);
            var app = await OpenMap("/map/1/-1/-1", "scalePolylines");

            await app.InvokeAsync(() => Map(app).DeleteLine(id));

            // Deleting keeps the line on the server and sets its condition to -2.
            Assert.Equal(-2, (await ServerLine(id)).Condition);
        }

        [Fact]
        public async Task LineHistoryListsEachChangeWithItsConditionColour()
        {
            await LoginAs("admin", "admin123");
            var id = await NewLine(2);
            // Updating only the colour and the condition adds a second change to the history.
            await Service<ILineService>().UpdateLine(new Line { Id = id, LineColor = "#0000ff", Condition = 0 });
            var app = await OpenMap("/map/1/-1/-1", "scalePolylines");

            await app.InvokeAsync(() => Map(app).GetLineInformation(id.ToString()));
            await app.Find("button[title='Ιστορικό γραμμής']").ClickAsync(new MouseEventArgs());

            Assert.Equal("Ιστορικό διαγράμμισης", app.Find(".modal-title").TextContent);
            var rows = app.FindAll(".modal tbody tr");
            Assert.Equal(2, rows.Count);
            Assert.All(rows, r => Assert.Contains("admin", r.TextContent));
            // Rows run oldest first: condition 2 shows as Χρήζει συντήρησης on a danger badge, and
            // 0 as Καλή on a success badge.
            Assert.Equal("Χρήζει συντήρησης", rows[0].QuerySelector(".bg-danger")?.TextContent);
            Assert.Equal("Καλή", rows[1].QuerySelector(".bg-success")?.TextContent);
        }

        [Fact]
        public async Task ExtendLineAnswersThePointPastTheEndOrBeforeTheStart()
        {
            await LoginAs("admin", "admin123");
            var id = await NewLine(0);
            var app = await OpenMap("/map/1/-1/-1", "scalePolylines");
            // The line runs about 111 m north and 88 m east, so its length is about 141.6 m.
            double length = Haversine(37.9800, 23.7300, 37.9810, 23.7310);

            // Passing the end point extends past the end, and passing the start point extends
            // before the start, each by 20 m.
            await app.InvokeAsync(() => Map(app).ExtendLine(id.ToString(), 20, 37.9810, 23.7310));
            await app.InvokeAsync(() => Map(app).ExtendLine(id.ToString(), 20, 37.9800, 23.7300));

            // Each ExtendLine makes one createLine call, with the new point first.
            var points = JSInterop.Invocations["leafletMap.createLine"].Select(i => ((double)i.Arguments[0], (double)i.Arguments[1])).ToList();
            Assert.Equal(2, points.Count);
            var (pastLat, pastLng) = points[0];
            Assert.Equal(20, Haversine(37.9810, 23.7310, pastLat, pastLng), 0.3);
            // Past the end, the point lies 20 m from the end and about 161.6 m from the start,
            // within 0.3 m.
            Assert.Equal(length + 20, Haversine(37.9800, 23.7300, pastLat, pastLng), 0.3);
            var (beforeLat, beforeLng) = points[1];
            Assert.Equal(20, Haversine(37.9800, 23.7300, beforeLat, beforeLng), 0.3);
            Assert.Equal(length + 20, Haversine(37.9810, 23.7310, beforeLat, beforeLng), 0.3);
        }

        /// <summary>
        /// Returns the component instance, so a test can call its methods directly.
        /// </summary>
        private static Map Map(IRenderedComponent<Routes> app) => app.FindComponent<Map>().Instance;

        private List<IReadOnlyList<object>> Drawn() =>
            JSInterop.Invocations["leafletMap.createSavedLine"].Select(i => i.Arguments).ToList();

        /// <summary>
        /// Picks type, colour, property and condition in the open dialog's selects (found and
        /// changed in one step on the renderer, since the page may still be re-rendering).
        /// </summary>
        private static async Task Choose(IRenderedComponent<Routes> app, params string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                await app.InvokeAsync(() => app.FindAll(".modal select")[i].ChangeAsync(values[i]));
            }
        }

        /// <summary>
        /// NewLine needs a signed-in session, so each test signs in before calling it.
        /// </summary>
        private async Task<Guid> NewLine(int condition)
        {
            var line = new Line
            {
                Id = Guid.NewGuid(), StartLatitude = 37.9800, StartLongitude = 23.7300, EndLatitude = 37.9810, EndLongitude = 23.7310,
                LineType = 1, LineColor = "#0000ff", LineProperty = 1, Condition = condition, AreaCodeId = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001")
            };
            Assert.True((await Service<ILineService>().CreateLine(line)).IsSuccessful);
            return line.Id;
        }
    }
}
