/*
 * Declares one asynchronous call that takes a URL and returns a list of strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ParkingGIS.Services
{
    public interface IGetAllTheSignsService
    {
        public Task<List<string>> GetAllSigns(string url);
    }
}
