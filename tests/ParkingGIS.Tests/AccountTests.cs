using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using ParkingGIS.Components;
using ParkingGIS.Data.Authentication;

namespace ParkingGIS.Tests
{
    public class AccountTests : AppTest
    {
        public AccountTests(ServerFixture server) : base(server)
        {
        }

        private IRenderedComponent<Routes> SubmitLogin(string username, string password)
        {
            var app = RenderAt("/login");
            app.Find("#user").Change(username);
            app.Find("#pass").Change(password);
            app.Find("form").Submit();
            return app;
        }

        [Fact]
        public async Task SeededUserLogsInToTheMapWithATokenStored()
        {
            var app = SubmitLogin("user", "user123");

            // A full reload at the map, so that the app starts again signed in.
            var navigation = Service<BunitNavigationManager>();
            app.WaitForAssertion(() => Assert.Contains(navigation.History, h => h.Uri == "/map/0/-1/-1" && h.Options.ForceLoad), TimeSpan.FromSeconds(10));
            Assert.False(string.IsNullOrEmpty(await AthStorage.GetTokenAsync()));
        }

        [Fact]
        public async Task WrongPasswordOrEmptyFieldShowsItsMessageAndStoresNoToken()
        {
            var app = SubmitLogin("admin", "wrong");
            app.WaitForAssertion(() => Assert.Contains("Λάθος όνομα χρήστη ή κωδικός.", app.Markup), TimeSpan.FromSeconds(10));
            Assert.Null(await AthStorage.GetTokenAsync());

            // The user clicks Login with the password field emptied: nothing is sent.
            app.Find("#user").Change("admin");
            app.Find("#pass").Change("");
            app.Find("button").Click();

            Assert.Contains("Παρακαλώ εισάγετε όνομα χρήστη και κωδικό.", app.Markup);
            Assert.DoesNotContain("Λάθος όνομα χρήστη ή κωδικός.", app.Markup);
            Assert.Null(await AthStorage.GetTokenAsync());
            Assert.EndsWith("/login", Service<NavigationManager>().Uri);
        }

        [Fact]
        public async Task LogoutRemovesTheTokenAndShowsLogin()
        {
            await LoginAs("admin", "admin123");

            var app = RenderAt("/logout");

            var navigation = Service<NavigationManager>();
            app.WaitForAssertion(() => Assert.EndsWith("/login", navigation.Uri), TimeSpan.FromSeconds(10));
            Assert.Null(await AthStorage.GetTokenAsync());
        }
    }
}
