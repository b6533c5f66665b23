/*
 * Wraps each line endpoint in a single SendAsync call and returns the raw RestResponse, leaving
 * status checks and JSON parsing to the caller. Create and update both send the whole Line as JSON
 * to the same address, by POST and by PATCH.
 */
using Common.Models;
using RestSharp;

namespace SharedModels.Services
{
    public class LineService : ApiService, ILineService
    {
        public LineService(RestClient restClient) : base(restClient)
        {
        }

        /// <summary>
        /// The id goes into the area path, so this asks for the lines of one area.
        /// </summary>
        public Task<RestResponse> GetAllLines(Guid id) => SendAsync($"api/Lines/area/{id}", Method.Get);

        public Task<RestResponse> GetLineById(Guid id) => SendAsync($"api/Lines/{id}", Method.Get);

        /// <summary>
        /// front "1" asks for a line starting at the point, "0" for one ending there.
        /// </summary>
        public Task<RestResponse> GetLineByLatLng(double lat, double lng, string front) =>
            SendAsync(FormattableString.Invariant($"api/Lines/point?lat={lat}&lng={lng}&front={front}"), Method.Get);

        public Task<RestResponse> CreateLine(Line Line) => SendAsync("api/Lines", Method.Post, Line);

        public Task<RestResponse> UpdateLine(Line Line) => SendAsync("api/Lines", Method.Patch, Line);

        public Task<RestResponse> DeleteLine(Guid id) => SendAsync($"api/Lines/{id}", Method.Delete);

        public Task<RestResponse> GetLinesHistory(Guid lineId) => SendAsync($"api/Lines/{lineId}/history", Method.Get);
    }
}
