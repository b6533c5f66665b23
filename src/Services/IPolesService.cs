/*
 * Declares asynchronous operations on Pole records plus sign history, each returning the raw
 * RestSharp response.
 */
using System;
using System.Threading.Tasks;
using Common.Models;
using RestSharp;

namespace ParkingGIS.Services;

public interface IPolesService
{

    public Task<RestResponse> GetAllPoles(Guid areaId);

    public Task<RestResponse> GetPoleById(Guid id);

    public Task<RestResponse> CreatePole(Pole pole);

    public Task<RestResponse> UpdatePole(Pole pole);

    public Task<RestResponse> DeletePole(Guid id);

    public Task<RestResponse> GetSignsHistory(Guid signID);

    /// <summary>
    /// A general request that sends any object to the given endpoint using the chosen RestSharp
    /// method.
    /// </summary>
    public Task<RestResponse> CommonCommand(string endpoint, object property, Method method);

}
