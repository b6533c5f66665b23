/*
 * Tests that call the app's REST services directly against the live server: the pole and line
 * round trips, line lookups by an end point, the municipality border, the app version, and
 * rejection without a token. Read checks for an OK status and then deserializes the body. The last
 * test stops the server so that a pole save is queued on the device, and then checks that the
 * queued command is replayed exactly once after a reconnect with a valid session.
 */
using System.Net;
using System.Reflection;
using System.Text.Json;
using Common.Models;
using Microsoft.Maui.Networking;
using ParkingGIS.Data.Authentication;
using ParkingGIS.Services;
using RestSharp;
using SQLite;

namespace ParkingGIS.Tests
{
    public class ServiceTests : AppTest
    {
        private static readonly Guid Area = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001");

        public ServiceTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Fails the test on any status other than OK before parsing. Without options, it uses the
        /// shared Web serializer settings.
        /// </summary>
        private static async Task<T> Read<T>(Task<RestResponse> call, JsonSerializerOptions options = null)
        {
            var response = await call;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonSerializer.Deserialize<T>(response.Content!, options ?? Web);
        }

        [Fact]
        public async Task PoleIsCreatedReadMovedEditedAndDeletedOnTheServer()
        {
            await LoginAs("admin", "admin123");
            var poles = Service<IPolesService>();
            var id = Guid.NewGuid();

            // The signs get no ids here; the ids read back below are assigned on the server.
            await Read<Pole>(poles.CreatePole(new Pole
            {
                Id = id, Latitude = 37.971, Longitude = 23.731, AreaCodeId = Area,
                Signs = { new Sign { SignCode = "M1", Position = 1 }, new Sign { SignCode = "W3", Position = 2, Condition = 1 } }
            }));
            // The list covers the whole area, including poles from other tests, so the pole is
            // picked out by id.
            var pole = (await Read<List<Pole>>(poles.GetAllPoles(Area))).Single(p => p.Id == id);
            Assert.Equal("admin", pole.CreatedBy);
            Assert.Equal(new[] { "M1", "W3" }, pole.Signs.Select(s => s.SignCode));
            // M1's id is kept so the next update can be checked to preserve it.
            var m1 = pole.Signs[0].Id;

            // A body with coordinates is a move: the signs stay.
            await Read<Pole>(poles.UpdatePole(new Pole { Id = id, Latitude = 37.972, Longitude = 23.732 }));
            pole = await Read<Pole>(poles.GetPoleById(id));
            Assert.Equal((37.972, 23.732), (pole.Latitude, pole.Longitude));
            Assert.Equal(2, pole.Signs.Count);

            // Without coordinates the signs are replaced; M1 at the same place keeps its Id.
            await Read<Pole>(poles.UpdatePole(new Pole
            {
                Id = id, Condition = 1,
                Signs = { new Sign { SignCode = "M1", Position = 1, Condition = 2 }, new Sign { SignCode = "PRO2", Position = 3 } }
            }));
            pole = await Read<Pole>(poles.GetPoleById(id));
            // Latitude keeps the moved value, because this update carried no coordinates.
            Assert.Equal((37.972, 1), (pole.Latitude, pole.Condition));
            // M1 keeps its id and takes condition 2. PRO2 is new, so it gets a fresh id and the
            // default condition 0.
            Assert.Equal(new[] { ("M1", m1, 2), ("PRO2", pole.Signs[1].Id, 0) }, pole.Signs.Select(s => (s.SignCode, s.Id, s.Condition)));
            Assert.NotEqual(Guid.Empty, pole.Signs[1].Id);
            var history = await Read<List<LinesHistory>>(poles.GetSignsHistory(m1));
            // M1's history has two entries: condition 0 from the create and condition 2 from the
            // change, both by "admin".
            Assert.Equal(new[] { (0, "admin"), (2, "admin") }, history.Select(h => (h.Condition, h.ModifiedBy)));

            Assert.Equal(HttpStatusCode.OK, (await poles.DeletePole(id)).StatusCode);
            pole = await Read<Pole>(poles.GetPoleById(id));
            // A deleted pole can still be read: the pole and each of its signs are set to
            // condition -2.
            Assert.All(pole.Signs.Select(s => s.Condition).Append(pole.Condition), c => Assert.Equal(-2, c));
        }

        [Fact]
        public async Task LineIsCreatedReadMovedChangedAndDeletedOnTheServer()
        {
            await LoginAs("admin", "admin123");
            var lines = Service<ILineService>();
            var id = Guid.NewGuid();

            await Read<Line>(lines.CreateLine(new Line
            {
                Id = id, StartLatitude = 37.961, StartLongitude = 23.721, EndLatitude = 37.962, EndLongitude = 23.722,
                LineType = 1, LineColor = "#0000ff", AreaCodeId = Area
            }));
            var line = (await Read<List<Line>>(lines.GetAllLines(Area))).Single(l => l.Id == id);
            Assert.Equal(("#0000ff", "admin"), (line.LineColor, line.CreatedBy));

            // A body with coordinates moves the line. The type and colour set at creation must
            // stay.
            await Read<Line>(lines.UpdateLine(new Line { Id = id, StartLatitude = 37.963, StartLongitude = 23.723, EndLatitude = 37.964, EndLongitude = 23.724 }));
            line = await Read<Line>(lines.GetLineById(id));
            Assert.Equal((37.963, 23.724, 1, "#0000ff"), (line.StartLatitude, line.EndLongitude, line.LineType, line.LineColor));

            // A body without coordinates changes the type, colour, property and condition, and
            // leaves the moved start point alone.
            await Read<Line>(lines.UpdateLine(new Line { Id = id, LineType = 2, LineColor = "#ffff00", LineProperty = 1, Condition = 1 }));
            line = await Read<Line>(lines.GetLineById(id));
            Assert.Equal((37.963, 2, "#ffff00", 1, 1), (line.StartLatitude, line.LineType, line.LineColor, line.LineProperty, line.Condition));
            var history = await Read<List<LinesHistory>>(lines.GetLinesHistory(id));
            // There are three history entries, one for the create, one for the move and one for
            // the change, and only the last has condition 1.
            Assert.Equal(new[] { 0, 0, 1 }, history.Select(h => h.Condition));

            Assert.Equal(HttpStatusCode.OK, (await lines.DeleteLine(id)).StatusCode);
            Assert.Equal(-2, (await Read<Line>(lines.GetLineById(id))).Condition);
        }

        [Fact]
        public async Task LookupsFindTheLineByEitherEndTheBorderAndTheVersionAndNeedAToken()
        {
            // A fresh seed is needed because the municipality query below expects exactly one
            // area.
            Server.Restart();
            await LoginAs("admin", "admin123");
            var lines = Service<ILineService>();
            var id = Guid.NewGuid();
            await Read<Line>(lines.CreateLine(new Line { Id = id, StartLatitude = 37.951, StartLongitude = 23.711, EndLatitude = 37.952, EndLongitude = 23.712, AreaCodeId = Area }));

            // The third argument selects the end to match. With "1", the start point 37.951/23.711
            // finds the line, and with "0" the end point 37.952/23.712 does.
            Assert.Equal(id, (await Read<Line>(lines.GetLineByLatLng(37.951, 23.711, "1"))).Id);
            Assert.Equal(id, (await Read<Line>(lines.GetLineByLatLng(37.952, 23.712, "0"))).Id);
            // The start point with "0" matches no line end, so the server answers NoContent with
            // an empty body.
            var none = await lines.GetLineByLatLng(37.951, 23.711, "0");
            Assert.Equal(HttpStatusCode.NoContent, none.StatusCode);
            Assert.True(string.IsNullOrEmpty(none.Content));

            // Copies the Web options and adds the WKT converter, so the border can be read as a
            // polygon.
            var options = new JsonSerializerOptions(Web);
            options.Converters.Add(new WktPolygonConverter());
            var area = (await Read<List<Municipality>>(Service<IGetMunicipalitiesService>().GetMunicipalitiesForUser(Guid.Parse("11111111-1111-1111-1111-111111111111")), options)).Single();
            Assert.Equal(Area, area.Id);
            Assert.Equal(8, area.BorderPoints.NumPoints);
            // Here X is the longitude and Y the latitude, the opposite order of the [latitude,
            // longitude] pairs sent to the map.
            Assert.Equal((23.7, 37.965), (area.BorderPoints.Coordinates[0].X, area.BorderPoints.Coordinates[0].Y));
            Assert.Equal(new[] { 1, 0, 0, 1 }, await Read<int[]>(Service<ISqliteDatabaseService>().GetVersionApp()));

            // Without a stored token, both the pole and the line endpoints answer Unauthorized.
            AthStorage.RemoveToken();
            Assert.Equal(HttpStatusCode.Unauthorized, (await Service<IPolesService>().GetAllPoles(Area)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await lines.GetLineById(id)).StatusCode);
        }

        [Fact]
        public async Task PoleSavedWithoutServerIsKeptAndSentOnceWhenTheServerIsBack()
        {
            await LoginAs("admin", "admin123");
            // The catalogue file holds the unsend_commands table.
            SQLiteAsyncConnection.ResetPool();
            await Service<ISqliteDatabaseService>().Init();
            var poles = Service<IPolesService>();
            var monitor = Service<ConnectivityMonitor>();
            var id = Guid.NewGuid();
            var signId = Guid.NewGuid();
            // Only the commands whose body holds this pole's id count, so commands queued by other
            // tests are ignored.
            Func<Task<List<ParkingGIS.Models.UnsendCommand>>> kept = async () =>
                (await monitor.GetAllUnsendCommands()).FindAll(c => c.Body.Contains(id.ToString()));

            Server.Stop();
            try
            {
                var response = await poles.CreatePole(new Pole { Id = id, Latitude = 37.973, Longitude = 23.733, AreaCodeId = Area, Signs = { new Sign { Id = signId, SignCode = "M1", Position = 1 } } });
                // With the server stopped there is no response, so the status code is 0 and the
                // save goes into the queue as one Post to api/Poles.
                Assert.Equal(0, (int)response.StatusCode);
                Assert.Equal(("api/Poles", "Post"), (await kept()).Select(c => (c.Endpoint, c.Method)).Single());
                // The session ends before the server is back: that replay is refused, and the command stays.
                AthStorage.RemoveToken();
            }
            finally
            {
                // Restarting in finally keeps the shared server up even when an assertion above
                // fails.
                Server.Start();
            }
            // Two seconds give any replay time to run. It must not remove the command, because the
            // session has no token.
            await Task.Delay(2000);
            Assert.Single(await kept());

            // The next reconnect sends it, once, though a second change of network comes at the same time.
            await LoginAs("admin", "admin123");
            // The restart's own connectivity refresh and the reflected call below give two network
            // changes at almost the same time.
            Server.Restart();
            typeof(ConnectivityMonitor).GetMethod("OnConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(monitor, new object[] { null, new ConnectivityChangedEventArgs(NetworkAccess.Internet, new[] { ConnectionProfile.Ethernet }) });
            // Polls up to 100 times at 100 ms until the pole can be read and no matching command
            // is left.
            for (int i = 0; i < 100 && ((await poles.GetPoleById(id)).StatusCode != HttpStatusCode.OK || (await kept()).Count > 0); i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(37.973, (await Read<Pole>(poles.GetPoleById(id))).Latitude);
            Assert.Empty(await kept());
            // The extra wait lets any duplicate replay arrive. A single history entry for the sign
            // shows the command was sent only once.
            await Task.Delay(500);
            Assert.Single(await Read<List<LinesHistory>>(poles.GetSignsHistory(signId)));
        }
    }
}
