/*
 * Declares asynchronous list, lookup, create, update, delete and history operations for Line
 * records; every method returns the raw RestSharp response, so status checks and content parsing
 * are left to callers.
 */
using System;
using System.Threading.Tasks;
using Common.Models;
using RestSharp;

namespace ParkingGIS.Services
{
    public interface ILineService
    {
        public Task<RestResponse> GetAllLines(Guid id);

        public Task<RestResponse> GetLineById(Guid id);

        public Task<RestResponse> GetLineByLatLng(double lat, double lng, string front);

        public Task<RestResponse> CreateLine(Line Line);

        public Task<RestResponse> UpdateLine(Line Line);

        public Task<RestResponse> DeleteLine(Guid id);

        public Task<RestResponse> GetLinesHistory(Guid lineId);

    }
}
