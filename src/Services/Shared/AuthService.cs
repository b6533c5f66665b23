using System.Text.Json;
using ParkingGIS.Data.Authentication;
using RestSharp;

namespace SharedModels.Services
{
    public class AuthService : ApiService, IAuthService
    {
        public AuthService(RestClient restClient) : base(restClient)
        {
        }

        /// <summary>
        /// A 200 answer carries the token, which is stored; any other answer is handed back with
        /// the error message, or the body when there is none.
        /// </summary>
        public async Task<(HttpStatusCode statusCode, string message)> LoginAsync(LoginModel model)
        {
            var response = await SendAsync("api/Auth/login", Method.Post, model);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var token = JsonDocument.Parse(response.Content!).RootElement.GetProperty("token").GetString();
                await AthStorage.SaveTokenAsync(token!);
                return (HttpStatusCode.OK, string.Empty);
            }
            return (response.StatusCode, response.ErrorMessage ?? response.Content ?? string.Empty);
        }

        public Task LogoutAsync()
        {
            AthStorage.RemoveToken();
            return Task.CompletedTask;
        }
    }
}
