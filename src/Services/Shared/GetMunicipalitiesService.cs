/*
 * Asks the server for the municipalities linked to a user id and returns the raw response, with a
 * bearer token when one is stored.
 */
using RestSharp;

namespace SharedModels.Services
{
    public class GetMunicipalitiesService : ApiService, IGetMunicipalitiesService
    {
        public GetMunicipalitiesService(RestClient restClient) : base(restClient)
        {
        }

        public Task<RestResponse> GetMunicipalitiesForUser(Guid userId) => SendAsync($"api/Municipalities/user/{userId}", Method.Get);
    }
}
