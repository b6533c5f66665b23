/*
 * Declares asynchronous login, returning an HTTP status and a message, and logout.
 */
using System.Net;
using System.Threading.Tasks;

namespace ParkingGIS.Services;
public interface IAuthService
{
    Task<(HttpStatusCode statusCode, string message)> LoginAsync(LoginModel model);
    Task LogoutAsync();
}
