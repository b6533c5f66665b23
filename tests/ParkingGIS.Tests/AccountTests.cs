using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using ParkingGIS.Components;
using Microsoft.Extensions.DependencyInjection;
using ParkingGIS.Data.Authentication;
using RestSharp;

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
        public async Task SeededUserLogsInToTheMapWithATokenStoredAndOneRequest()
        {
            var logins = new LoginCounter();
            Services.AddSingleton(new RestClient(new RestClientOptions(Environment.GetEnvironmentVariable("PARKINGGIS_API"))
            {
                ConfigureMessageHandler = handler => { logins.InnerHandler = handler; return logins; }
            }));
            var app = RenderAt("/login");
            app.Find("#user").Change("user");
            app.Find("#pass").Change("user123");

            // A click on the submit button, as the browser sends it: the button's click, then the form's submit.
            app.Find("button").Click();
            app.Find("form").Submit();

            // A full reload at the map, so that the app starts again signed in.
            var navigation = Service<BunitNavigationManager>();
            app.WaitForAssertion(() => Assert.Contains(navigation.History, h => h.Uri == "/map/0/-1/-1" && h.Options.ForceLoad), TimeSpan.FromSeconds(10));
            Assert.False(string.IsNullOrEmpty(await AthStorage.GetTokenAsync()));
            Assert.Equal(1, logins.Count);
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

        /// <summary>
        /// Counts the login requests that reach the server.
        /// </summary>
        private sealed class LoginCounter : DelegatingHandler
        {
            public int Count;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.RequestUri!.AbsolutePath.EndsWith("/api/Auth/login"))
                {
                    Interlocked.Increment(ref Count);
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
