/*
 * Declares one asynchronous call that returns a raw RestSharp response for a user identifier.
 */
using System;
using System.Threading.Tasks;
using RestSharp;

namespace ParkingGIS.Services
{
    public interface IGetMunicipalitiesService
    {
        public Task<RestResponse> GetMunicipalitiesForUser(Guid userId);
    }
}
