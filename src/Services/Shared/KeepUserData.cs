using System.Text.Json;
using Common.Data.Models;

namespace SharedModels.Services
{
    /// <summary>
    /// Keeps the last map view and the user's area in the app's preferences.
    /// </summary>
    public class KeepUserData : IKeepUserData
    {
        private const string LocationKey = "UserLocation";
        private const string AreaKey = "UserArea";
        private readonly IPreferences _preferences;

        public KeepUserData(IPreferences preferences)
        {
            _preferences = preferences;
        }

        public void SaveUserLocation(GeolocationResult Result)
        {
            _preferences.Set(LocationKey, JsonSerializer.Serialize(Result));
        }

        /// <summary>
        /// With nothing saved the location is 0, 0, which the map takes as "no saved view".
        /// </summary>
        public Task<GeolocationResult> GetUserDataAsync()
        {
            var json = _preferences.Get(LocationKey, string.Empty);
            return Task.FromResult(string.IsNullOrEmpty(json)
                ? new GeolocationResult { Latitude = 0, Longitude = 0 }
                : JsonSerializer.Deserialize<GeolocationResult>(json)!);
        }

        public void SaveUserArea(Guid userArea)
        {
            _preferences.Set(AreaKey, userArea.ToString());
        }

        public Task<Guid> GetUserArea()
        {
            return Task.FromResult(Guid.TryParse(_preferences.Get(AreaKey, string.Empty), out var area) ? area : Guid.Empty);
        }
    }
}
