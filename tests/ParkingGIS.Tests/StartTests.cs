/*
 * Checks that rendering the root route with no stored token sends the navigation to the login
 * page.
 */
using Bunit;
using Microsoft.AspNetCore.Components;

namespace ParkingGIS.Tests
{
    public class StartTests : AppTest
    {
        public StartTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void WithoutTokenTheAppSendsTheUserToLogin()
        {
            RenderAt("/");

            var navigation = Service<NavigationManager>();
            Assert.EndsWith("/login", navigation.Uri);
        }
    }
}
