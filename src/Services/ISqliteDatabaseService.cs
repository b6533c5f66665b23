/*
 * Declares an init call, sign queries by category, a single sign lookup and version calls; the
 * sign queries return typed lists or strings, while the app-version calls return raw RestSharp
 * responses.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ParkingGIS.Models;
using RestSharp;

namespace ParkingGIS.Services
{
    public interface ISqliteDatabaseService
    {
        public Task<string> Init();

        public Task<List<CommonSignsModel>> GetAllCommonSignsAsync();

        public Task<List<CommonSignsModel>> GetMandatorySignsAsync();

        public Task<List<CommonSignsModel>> GetProhibitorySignsAsync();

        public Task<List<CommonSignsModel>> GetPrioritySignsAsync();

        public Task<List<CommonSignsModel>> GetWarningSignsAsync();

        public Task<string> GetSignByIdAsync(string id);

        public Task<int> GetCloudDbVersion();

        public Task<RestResponse> GetVersionApp();

        /// <summary>
        /// The new version is passed as an int array, while GetCloudDbVersion returns a single int.
        /// </summary>
        public Task<RestResponse> SaveVersionApp(int[] newVersion);
    }
}
