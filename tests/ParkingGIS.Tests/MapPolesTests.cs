/*
 * Tests for the map's poles page, rendered at different routes and checked through the leaflet
 * calls it records and through the poles read back from the server. OpenMap renders a route, and
 * its last three segments pick the mode: "/map/0/-1/-1" is the plain poles page, "/map/0/2/-1"
 * adds a condition filter, and "/map/-1/-1/-1" places a new stand. Each leafletMap.addPoles call
 * carries the pole id, its condition, latitude, longitude and a list of six sign slots. The tests
 * compare each slot's picture with the SVG that Svg reads from the local catalogue database.
 */
using Bunit;
using Common.Models;
using Microsoft.AspNetCore.Components.Web;
using ParkingGIS.Components;
using ParkingGIS.Components.Pages;
using ParkingGIS.Services;
using SQLite;

namespace ParkingGIS.Tests
{
    public class MapPolesTests : AppTest
    {
        /// <summary>
        /// Area that NewPole gives to new poles and that CreateStand is expected to store;
        /// ServiceTests uses the same value.
        /// </summary>
        private static readonly Guid Area = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001");

        public MapPolesTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task PolesPageDrawsBorderAndSeededPolesWithTheirSignPictures()
        {
            // A fresh seed is needed because the counts below (three poles, eight border points)
            // would change if another test's poles were still on the shared server.
            Server.Restart();

            await OpenMap("/map/0/-1/-1");

            // The page must register its .NET helper exactly once; a second registration fails
            // Assert.Single.
            Assert.Single(JSInterop.Invocations["leafletMap.setDotNetHelper"]);
            Assert.Equal(new object[] { "map", 38.607216, 23.833982, 7, "RoadMap" }, Assert.Single(JSInterop.Invocations["leafletMap.init"]).Arguments);
            // The area border goes out as one array of [latitude, longitude] pairs in the first
            // argument.
            var border = (double[][])Assert.Single(JSInterop.Invocations["leafletMap.createExistingPolygon"]).Arguments[0];
            Assert.Equal(8, border.Length);
            Assert.Equal(new[] { 37.9650, 23.7000 }, border[0]);
            Assert.Equal(new[] { 37.9550, 23.7250 }, border[1]);
            // Poles are keyed by the string form of their id, so each later lookup needs exactly
            // one addPoles call per pole; a duplicate id would make ToDictionary throw.
            var poles = JSInterop.Invocations["leafletMap.addPoles"].ToDictionary(i => i.Arguments[0].ToString());
            Assert.Equal(3, poles.Count);
            // Pole 4 is in the seed data, but the page must not draw it.
            Assert.DoesNotContain("b0000000-0000-0000-0000-000000000004", poles.Keys);
            var first = Rows(poles["b0000000-0000-0000-0000-000000000001"].Arguments);
            // The six slots follow sign positions 1 to 6; an empty slot has "" for its picture, as
            // slots 3 to 6 do here.
            Assert.Equal(new[] { Svg("PRO3"), Svg("PRO2"), "", "", "", "" }, first.Select(r => r.Svg));
            Assert.Equal(new[] { "c0000000-0000-0000-0000-000000000011", "c0000000-0000-0000-0000-000000000012", "" }, first.Take(3).Select(r => r.Id));
            var second = poles["b0000000-0000-0000-0000-000000000002"].Arguments;
            // Arguments 1 to 3 are the condition, latitude and longitude, so Skip(1).Take(3)
            // leaves out the id and the slot list.
            Assert.Equal(new object[] { 1, 37.9841, 23.7280 }, second.Skip(1).Take(3));
            Assert.Equal(new[] { Svg("M1"), Svg("W3"), "", Svg("PRI2"), "", "" }, Rows(second).Select(r => r.Svg));
            // Index 5 is position 6, the last slot.
            Assert.Equal(Svg("PRI1"), Rows(poles["b0000000-0000-0000-0000-000000000003"].Arguments)[5].Svg);
        }

        [Fact]
        public async Task PlateFilterKeepsThePicturesOfThatConditionOnly()
        {
            await LoginAs("admin", "admin123");
            // M1 goes to slot index 0 with condition 0, and PRI2 to index 3 (position 4) with
            // condition 2.
            var id = await NewPole(Sign("M1", 1, 0), Sign("PRI2", 4, 2));

            // With 2 as the filter, only signs in condition 2 keep their picture.
            await OpenMap("/map/0/2/-1");

            var rows = Rows(JSInterop.Invocations["leafletMap.addPoles"].Single(i => i.Arguments[0].Equals(id)).Arguments);
            // M1's picture is blanked because its condition is 0, while PRI2 keeps its picture at
            // index 3.
            Assert.Equal(new[] { "", "", "", Svg("PRI2"), "", "" }, rows.Select(r => r.Svg));
            // Conditions stay in every filled slot, including the one whose picture was blanked,
            // so "0" remains at index 0.
            Assert.Equal(new[] { "0", "", "", "2", "", "" }, rows.Select(r => r.Condition));
        }

        [Fact]
        public async Task PoleDialogOpensOnThePolesPageWithCreatorAndSignHistory()
        {
            await LoginAs("admin", "admin123");
            // The single sign has condition 2, and the history row below must show it.
            var id = await NewPole(Sign("PRI1", 6, 2));
            var app = await OpenMap("/map/0/-1/-1");

            // GetPoleInformation is called on the renderer's dispatcher because it changes the
            // component's state.
            await app.InvokeAsync(() => app.FindComponent<Map>().Instance.GetPoleInformation(id));

            Assert.Equal("Πληροφορίες στήλου", app.Find(".modal-title").TextContent);
            Assert.StartsWith("admin στις", app.Find(".modal-body td div").TextContent);
            // Clicking the current sign replaces the pole dialog with that sign's history.
            await app.Find(".current_sign_Div_small").ClickAsync(new MouseEventArgs());
            Assert.Equal("Ιστορικό Πινακίδας", app.Find(".modal-title").TextContent);
            // One history row is expected: the sign was created once and has not changed since.
            var row = Assert.Single(app.FindAll(".modal tbody tr"));
            Assert.Contains("admin", row.TextContent);
            Assert.Equal("Αποκαταστάθηκε", row.QuerySelector(".bg-danger").TextContent);
        }

        [Fact]
        public async Task CreateStandSavesThePoleWithItsSignsAtTheClickedPlace()
        {
            // In placing mode the page shows the placement prompt instead of the usual pole
            // behaviour.
            var app = await OpenMap("/map/-1/-1/-1");
            var map = app.FindComponent<Map>();
            Assert.Contains("Τοποθετήστε τον στήλο σας στο χάρτη.", app.Markup);
            await app.InvokeAsync(() => map.Instance.GetPoleInformation(Guid.Parse("b0000000-0000-0000-0000-000000000001")));
            // While a stand is being placed, asking for a pole's information opens no dialog.
            Assert.Empty(app.FindAll(".modal"));

            // The codes and conditions come as six parallel slot arrays. Only the filled slots,
            // indexes 0 and 2, should become signs, at positions 1 and 3, with "0" and "1" parsed
            // to conditions 0 and 1. The last argument is the pole's condition.
            await app.InvokeAsync(() => map.Instance.CreateStand(37.9811, 23.7311, new[] { "M2", "", "PRO1", "", "", "" }, new[] { "0", "", "1", "", "", "" }, 1));

            // A single new pole is drawn with addPole, not addPoles, and its first argument is the
            // id the page generated.
            var added = Assert.Single(JSInterop.Invocations["leafletMap.addPole"]).Arguments;
            Assert.Equal(new object[] { 1, 37.9811, 23.7311 }, added.Skip(1));
            var pole = await ServerPole((Guid)added[0]);
            // The saved pole must hold the clicked coordinates, condition 1, "admin" as its
            // creator and the seeded area.
            Assert.Equal((37.9811, 23.7311, 1, "admin", Area), (pole.Latitude, pole.Longitude, pole.Condition, pole.CreatedBy, pole.AreaCodeId));
            Assert.Equal(new[] { ("M2", 1, 0), ("PRO1", 3, 1) }, pole.Signs.OrderBy(s => s.Position).Select(s => (s.SignCode, s.Position, s.Condition)));
            // After the stand is placed, the prompt is gone.
            Assert.DoesNotContain("Τοποθετήστε τον στήλο", app.Markup);
        }

        [Fact]
        public async Task MovedPoleKeepsItsSigns()
        {
            await LoginAs("admin", "admin123");
            var id = await NewPole(Sign("W3", 2, 1));
            // The sign's server-side id is kept so the test can check that the move does not
            // replace the sign.
            var signId = (await ServerPole(id)).Signs.Single().Id;
            var app = await OpenMap("/map/0/-1/-1");

            // SetNewMarkerLocation takes the pole id and the new latitude and longitude.
            await app.InvokeAsync(() => app.FindComponent<Map>().Instance.SetNewMarkerLocation(id, 37.9822, 23.7333));

            var pole = await ServerPole(id);
            Assert.Equal((37.9822, 23.7333, "admin"), (pole.Latitude, pole.Longitude, pole.ModifiedBy));
            // The same sign id, code, position and condition show that the move kept the sign as
            // it was.
            Assert.Equal((signId, "W3", 2, 1), pole.Signs.Select(s => (s.Id, s.SignCode, s.Position, s.Condition)).Single());
        }

        [Fact]
        public async Task RemovedPoleIsHiddenAndThePolesRedrawn()
        {
            await LoginAs("admin", "admin123");
            var id = await NewPole(Sign("M1", 1, 0));
            var app = await OpenMap("/map/0/-1/-1");
            // Number of addPoles calls from the first drawing; anything after this count belongs
            // to the redraw.
            int drawn = JSInterop.Invocations["leafletMap.addPoles"].Count;

            await app.InvokeAsync(() => app.FindComponent<Map>().Instance.RemovePole(id));

            // Removing a pole marks it with condition -2 instead of deleting it, so it can still
            // be read back.
            Assert.Equal(-2, (await ServerPole(id)).Condition);
            var redrawn = JSInterop.Invocations["leafletMap.addPoles"].Skip(drawn).Select(i => i.Arguments[0]).ToList();
            // The redraw must still include a seeded pole, to show that the page drew the poles
            // again and did not only clear them.
            Assert.Contains(Guid.Parse("b0000000-0000-0000-0000-000000000001"), redrawn.Cast<Guid>());
            Assert.DoesNotContain(id, redrawn.Cast<Guid>());
        }

        private static Sign Sign(string code, int position, int condition) =>
            new Sign { SignCode = code, Position = position, Condition = condition };

        /// <summary>
        /// Creates a pole through the service at fixed coordinates in Area, fails the test unless
        /// the call succeeds, and returns the id so callers can find the pole among the addPoles
        /// calls.
        /// </summary>
        private async Task<Guid> NewPole(params Sign[] signs)
        {
            var id = Guid.NewGuid();
            var pole = new Pole { Id = id, Latitude = 37.9805, Longitude = 23.7305, AreaCodeId = Area, Signs = signs.ToList() };
            Assert.True((await Service<IPolesService>().CreatePole(pole)).IsSuccessful);
            return id;
        }

        /// <summary>
        /// The fifth addPoles argument, index 4, is the list of six slot rows, each with an Svg, an
        /// Id and a Condition.
        /// </summary>
        private static List<PayloadRow> Rows(IReadOnlyList<object> addPolesArguments) => (List<PayloadRow>)addPolesArguments[4];

        /// <summary>
        /// The picture of a sign as the local catalogue file holds it.
        /// </summary>
        private string Svg(string code)
        {
            // The catalogue table is chosen by the code's prefix: "PRO" gives prohibitory, "PRI"
            // gives priority, "M" gives mandatory, and anything else, such as "W3", gives warning.
            var table = code.StartsWith("PRO") ? "prohibitory_signs" : code.StartsWith("PRI") ? "priority_signs" : code.StartsWith('M') ? "mandatory_signs" : "warning_signs";
            using var db = new SQLiteConnection(Path.Combine(Server.DataFolder, "SignsData209261.db"));
            // The code is bound as a parameter, while the table name comes only from the four
            // fixed names above. A missing row returns null, which fails IsType.
            return Assert.IsType<string>(db.ExecuteScalar<string>($"SELECT Diagram_SVG FROM {table} WHERE Id = ?", code));
        }
    }
}
