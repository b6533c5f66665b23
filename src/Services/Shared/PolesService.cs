/*
 * Sends the pole calls of the REST API through ApiService.SendAsync: reads go straight out, while
 * create, update and delete pass through CommonCommand. When a command with a body gets no HTTP
 * answer, CommonCommand writes the endpoint, the body as JSON and the method name as a row in the
 * SQLite database at ConnectivityMonitor.DatabasePath. It then sets ThereUnSendCommands on the
 * ConnectivityMonitor instance it was given, so queued rows and that flag are the state this
 * service shares with the monitor.
 */
using System.Text.Json;
using Common.Models;
using ParkingGIS.Models;
using RestSharp;
using SQLite;

namespace SharedModels.Services
{
    public class PolesService : ApiService, IPolesService
    {
        private readonly ConnectivityMonitor _connectivityMonitor;

        public PolesService(RestClient restClient, ConnectivityMonitor connectivityMonitor) : base(restClient)
        {
            _connectivityMonitor = connectivityMonitor;
        }

        public Task<RestResponse> GetAllPoles(Guid areaId) => SendAsync($"api/Poles/area/{areaId}", Method.Get);

        public Task<RestResponse> GetPoleById(Guid id) => SendAsync($"api/Poles/{id}", Method.Get);

        public Task<RestResponse> CreatePole(Pole pole) => CommonCommand("api/Poles", pole, Method.Post);

        public Task<RestResponse> UpdatePole(Pole pole) => CommonCommand("api/Poles", pole, Method.Patch);

        /// <summary>
        /// DeletePole passes a null body, and CommonCommand stores only commands that have a body,
        /// so a delete that gets no answer is handed back with status 0 and is not written to the
        /// table.
        /// </summary>
        public Task<RestResponse> DeletePole(Guid id) => CommonCommand($"api/Poles/{id}", null, Method.Delete);

        public Task<RestResponse> GetSignsHistory(Guid signID) => SendAsync($"api/Poles/signs/{signID}/history", Method.Get);

        /// <summary>
        /// A command with a body that gets no HTTP answer at all (status 0) is kept in the
        /// unsend_commands table, and ConnectivityMonitor sends it again once the internet is back.
        /// </summary>
        public async Task<RestResponse> CommonCommand(string endpoint, object property, Method method)
        {
            var response = await SendAsync(endpoint, method, property);
            // Status 0 means no HTTP answer came back at all; an answer such as 404 or 500 has a
            // status and is returned without being stored.
            if (response.StatusCode == 0 && property != null)
            {
                var database = new SQLiteAsyncConnection(ConnectivityMonitor.DatabasePath, storeDateTimeAsTicks: true);
                await database.InsertAsync(new UnsendCommand
                {
                    Endpoint = endpoint,
                    Body = JsonSerializer.Serialize(property, JsonOptions),
                    Method = method.ToString()
                });
                // The flag is set only after InsertAsync has finished, so it is never raised for a
                // row not yet written; if the insert throws, the exception reaches the caller and
                // the flag is left as it was.
                _connectivityMonitor.ThereUnSendCommands = true;
            }
            // The caller gets the same status-0 response whether or not the command was stored,
            // and nothing in it says the command was queued.
            return response;
        }
    }
}
