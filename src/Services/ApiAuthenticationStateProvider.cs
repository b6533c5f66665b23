using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using ParkingGIS.Data.Authentication;

namespace ParkingGIS.Services
{
    /// <summary>
    /// The signed-in user is the one whose JWT AthStorage holds; without a token the user is
    /// anonymous. The token's "name" and "role" claims are the identity's name and roles.
    /// </summary>
    public class ApiAuthenticationStateProvider : AuthenticationStateProvider
    {
        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await AthStorage.GetTokenAsync();
            if (string.IsNullOrEmpty(token))
            {
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            }
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
            var identity = new ClaimsIdentity(jwt.Claims, "jwt", "name", "role");
            return new AuthenticationState(new ClaimsPrincipal(identity));
        }
    }
}
