/*
 * Declares storage of a geolocation result and an area identifier; the two saves are synchronous,
 * while the two reads are asynchronous.
 */
using System;
using System.Threading.Tasks;
using Common.Data.Models;
using Microsoft.Maui.Devices.Sensors;

namespace ParkingGIS.Services
{
    public interface IKeepUserData
    {
        void SaveUserLocation(GeolocationResult Result);

        Task<GeolocationResult> GetUserDataAsync();

        void SaveUserArea(Guid userArea);

        Task<Guid> GetUserArea();

    }
}
