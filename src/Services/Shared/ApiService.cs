using System.Text.Json;
using ParkingGIS.Data.Authentication;
using RestSharp;

namespace SharedModels.Services
{
    /// <summary>
    /// Sends a request through the app's RestClient, with the stored token as a bearer token when
    /// there is one, and hands back the raw response.
    /// </summary>
    public abstract class ApiService
    {
        protected static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
        protected readonly RestClient _restClient;

        protected ApiService(RestClient restClient)
        {
            _restClient = restClient;
        }

        protected async Task<RestResponse> SendAsync(string endpoint, Method method, object body = null)
        {
            var request = new RestRequest(endpoint, method);
            var token = await AthStorage.GetTokenAsync();
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", $"Bearer {token}");
            }
            if (body != null)
            {
                request.AddStringBody(JsonSerializer.Serialize(body, JsonOptions), DataFormat.Json);
            }
            return await _restClient.ExecuteAsync(request);
        }
    }
}
