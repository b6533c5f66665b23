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

        // The fields are filled and sent on the renderer's dispatcher, so that no render comes
        // between a Find and its event.
        private static Task Fill(IRenderedComponent<Routes> app, string username, string password, Action send) =>
            app.InvokeAsync(() =>
            {
                app.Find("#user").Change(username);
                app.Find("#pass").Change(password);
                send();
            });

        [Fact]
        public async Task SeededUserLogsInToTheMapWithATokenStoredAndOneRequest()
        {
            var logins = new LoginCounter();
            Services.AddSingleton(new RestClient(new RestClientOptions(Environment.GetEnvironmentVariable("PARKINGGIS_API"))
            {
                ConfigureMessageHandler = handler => { logins.InnerHandler = handler; return logins; }
            }));
            var app = RenderAt("/login");

            // A click on the submit button: bUnit, as the browser, raises the button's click, then the form's submit.
            await Fill(app, "user", "user123", () => app.Find("button").Click());

            // A full reload at the map, so that the app starts again signed in.
            var navigation = Service<BunitNavigationManager>();
            app.WaitForAssertion(() => Assert.Contains(navigation.History, h => h.Uri == "/map/0/-1/-1" && h.Options.ForceLoad), TimeSpan.FromSeconds(10));
            Assert.False(string.IsNullOrEmpty(await AthStorage.GetTokenAsync()));
            Assert.Equal(1, logins.Count);
        }

        [Fact]
        public async Task WrongPasswordOrEmptyFieldShowsItsMessageAndStoresNoToken()
        {
            var app = RenderAt("/login");
            await Fill(app, "admin", "wrong", () => app.Find("form").Submit());
            app.WaitForAssertion(() => Assert.Contains("Λάθος όνομα χρήστη ή κωδικός.", app.Markup), TimeSpan.FromSeconds(10));
            Assert.Null(await AthStorage.GetTokenAsync());

            // The user clicks Login with the password field emptied: nothing is sent.
            await Fill(app, "admin", "", () => app.Find("button").Click());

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
