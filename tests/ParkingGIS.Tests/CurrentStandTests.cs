/*
 * Drives the CurrentStand page, where signs picked from the catalogue fill the numbered slots of a
 * pole and «Τοποθέτηση» places it. A slot shows its sign in its style as the base64 of the sign's
 * SVG text, and Picture rebuilds that string for comparison. Opened without an id, placing goes to
 * /map/-1/-1/-1 and hands the map script six rows and a post condition. Opened on a pole saved
 * first through IPolesService, placing the edits updates the server and goes to /map/-2/-1/-1.
 * Open signs in and initialises the catalogue before rendering, so the sign buttons have signs to
 * show.
 */
using System.Text;
using Bunit;
using Common.Models;
using Microsoft.AspNetCore.Components;
using ParkingGIS.Components;
using ParkingGIS.Data.Authentication;
using ParkingGIS.Services;

namespace ParkingGIS.Tests
{
    public class CurrentStandTests : AppTest
    {
        public CurrentStandTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task SignsPickedInTwoCategoriesFillTheSlotsInOrder()
        {
            var app = await Open("/CurrentStand");

            await Pick(app, "Ρ-1");
            await Category(app, "Υποχρεωτικές");
            // Ρ-1 is the PRI1 sign and Ρ-51 is the M2 sign; picks from different categories take
            // the next free slot in turn.
            await Pick(app, "Ρ-51");

            Assert.Contains(await Picture("PRI1"), Slot(app, 0));
            Assert.Contains(await Picture("M2"), Slot(app, 1));
            Assert.DoesNotContain("base64", Slot(app, 2));
        }

        [Fact]
        public async Task PlacingANewPoleHandsTheSixRowsAndThePostConditionToTheMap()
        {
            var app = await Open("/CurrentStand");
            await Pick(app, "Ρ-1");
            await app.Find(".main-Divs-Condition").ClickAsync();
            // The post condition chosen here, Μέτρια, reaches the map as 1, the call's second
            // argument.
            await ChooseCondition(app, "Μέτρια");

            await app.Find("button[title='Τοποθέτηση']").ClickAsync();

            Assert.EndsWith("/map/-1/-1/-1", Service<NavigationManager>().Uri);
            var call = Assert.Single(JSInterop.Invocations["leafletMap.setCreateSignToTrue"]);
            var rows = Assert.IsType<List<PayloadRow>>(call.Arguments[0]);
            Assert.Equal(6, rows.Count);
            // A filled row carries its sign's condition as the string 0, and the unused rows carry
            // an empty string.
            Assert.Equal(("PRI1", await Sign("PRI1"), "0"), (rows[0].Id, rows[0].Svg, rows[0].Condition));
            Assert.All(rows.Skip(1), r => Assert.True(string.IsNullOrEmpty(r.Id) && string.IsNullOrEmpty(r.Svg) && r.Condition == ""));
            Assert.Equal(1, call.Arguments[1]);
        }

        [Fact]
        public async Task PlacingWithNoSignShowsTheNoticeAndSavesNothing()
        {
            var app = await Open("/CurrentStand");

            app.Find("button[title='Τοποθέτηση']").Click();

            app.WaitForAssertion(() => Assert.Contains("Πρέπει να επιλέξετε τουλάχιστον μία πινακίδα", app.Markup), Wait);
            Assert.Empty(JSInterop.Invocations["leafletMap.setCreateSignToTrue"]);
            Assert.EndsWith("/CurrentStand", Service<NavigationManager>().Uri);
        }

        [Fact]
        public async Task EditingLoadsThePoleSignsIntoTheirSlotsAndSendsAChangedSignCondition()
        {
            // Positions count from 1: PRO3 at position 1 goes to slot 0 and M1 at position 3 to
            // slot 2, which leaves slot 1 empty.
            var id = await CreatePole(0, ("PRO3", 1), ("M1", 3));
            var app = await Open($"/CurrentStand/{id}");

            var m1 = await Picture("M1");
            // The test waits on slot 2 before checking the others, because the pole's signs appear
            // only after they load.
            app.WaitForAssertion(() => Assert.Contains(m1, Slot(app, 2)), Wait);
            Assert.Contains(await Picture("PRO3"), Slot(app, 0));
            Assert.DoesNotContain("base64", Slot(app, 1));
            // The third condition button belongs to slot 2, so only M1's condition changes.
            await app.FindAll(".standCondition")[2].ClickAsync();
            await ChooseCondition(app, "Χρήζει συντήρησης");
            var pole = await Place(app, id);

            // Χρήζει συντήρησης is saved as 2 and the untouched PRO3 keeps 0; sorting by position
            // makes the check independent of the order the server returns.
            Assert.Equal(new[] { (1, "PRO3", 0), (3, "M1", 2) }, pole.Signs.Select(s => (s.Position, s.SignCode, s.Condition)).OrderBy(s => s.Position));
        }

        [Fact]
        public async Task AnEditedPoleKeepsItsPostCondition()
        {
            var id = await CreatePole(2, ("PRO3", 1));
            var app = await Open($"/CurrentStand/{id}");
            app.WaitForAssertion(() => Assert.Contains("base64", Slot(app, 0)), Wait);

            // Placing without opening the post condition dialog must leave the stored 2 in place.
            var pole = await Place(app, id);

            Assert.Equal(2, pole.Condition);
        }

        [Fact]
        public async Task AFailedUpdateStaysOnTheEditWithItsMessage()
        {
            var id = await CreatePole(0, ("PRO3", 1));
            var app = await Open($"/CurrentStand/{id}");
            app.WaitForAssertion(() => Assert.Contains("base64", Slot(app, 0)), Wait);
            // The session has ended meanwhile: the server answers 401.
            AthStorage.RemoveToken();

            await app.Find("button[title='Τοποθέτηση']").ClickAsync();

            // The message includes the failure's status name, and the address stays on the edit.
            Assert.Contains("Παρουσιάστηκε πρόβλημα Unauthorized", app.Markup);
            Assert.EndsWith($"/CurrentStand/{id}", Service<NavigationManager>().Uri);
        }

        [Fact]
        public async Task SignsClearedByDeleteAllStayClearedWhenPlaced()
        {
            var id = await CreatePole(0, ("PRO3", 1), ("PRO2", 2));
            var app = await Open($"/CurrentStand/{id}");
            app.WaitForAssertion(() => Assert.Contains("base64", Slot(app, 1)), Wait);

            await app.Find("button[title='Διαγραφή όλων των πινακίδων']").ClickAsync();
            await Pick(app, "Ρ-1");
            await app.Find("button[title='Τοποθέτηση']").ClickAsync();

            // After Delete All the page places the pole as it would a new one, and only PRI1 fills
            // a row; the cleared PRO3 and PRO2 do not come back.
            Assert.EndsWith("/map/-1/-1/-1", Service<NavigationManager>().Uri);
            var call = Assert.Single(JSInterop.Invocations["leafletMap.setCreateSignToTrue"]);
            var rows = Assert.IsType<List<PayloadRow>>(call.Arguments[0]);
            // A null Id counts as empty here.
            Assert.Equal(new[] { "PRI1", "", "", "", "", "" }, rows.Select(r => r.Id ?? ""));
        }

        private async Task<IRenderedComponent<Routes>> Open(string uri)
        {
            await LoginAs("admin", "admin123");
            await Service<ISqliteDatabaseService>().Init();
            return RenderAt(uri);
        }

        /// <summary>
        /// The sign buttons appear only once the catalogue is read, so the test waits for the
        /// button, found by its title, which is the sign's number.
        /// </summary>
        private static Task Pick(IRenderedComponent<Routes> app, string number) =>
            app.WaitForElement($"button.sign-button[title='{number}']", Wait).ClickAsync();

        private static Task Category(IRenderedComponent<Routes> app, string name) =>
            app.FindAll("button").First(b => b.TextContent.Contains(name)).ClickAsync();

        /// <summary>
        /// Condition choices are matched by their exact text among the dialog's buttons.
        /// </summary>
        private static Task ChooseCondition(IRenderedComponent<Routes> app, string name) =>
            app.FindAll(".modal button").First(b => b.TextContent == name).ClickAsync();

        private static string Slot(IRenderedComponent<Routes> app, int index) =>
            app.FindAll(".current_sign_Div")[index].GetAttribute("style");

        private Task<string> Sign(string code) => Service<ISqliteDatabaseService>().GetSignByIdAsync(code);

        private async Task<string> Picture(string code) => Convert.ToBase64String(Encoding.UTF8.GetBytes(await Sign(code)));

        /// <summary>
        /// The pole is saved at a fixed place, with the given post condition and each sign's code
        /// and position.
        /// </summary>
        private async Task<Guid> CreatePole(int condition, params (string Code, int Position)[] signs)
        {
            await LoginAs("admin", "admin123");
            var pole = new Pole
            {
                Id = Guid.NewGuid(), Latitude = 37.97, Longitude = 23.72, Condition = condition,
                Signs = signs.Select(s => new Sign { SignCode = s.Code, Position = s.Position }).ToList()
            };
            Assert.True((await Service<IPolesService>().CreatePole(pole)).IsSuccessful);
            return pole.Id;
        }

        /// <summary>
        /// «Τοποθέτηση» on an edited pole, then the pole as the server holds it.
        /// </summary>
        private async Task<Pole> Place(IRenderedComponent<Routes> app, Guid id)
        {
            await app.Find("button[title='Τοποθέτηση']").ClickAsync();
            // After an edit the map opens at -2, not at -1 as after a new pole.
            Assert.EndsWith("/map/-2/-1/-1", Service<NavigationManager>().Uri);
            return await ServerPole(id);
        }
    }
}
