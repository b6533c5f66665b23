// Stand-in for the device's location service (Microsoft.Maui.Devices.Sensors.IGeolocation): the
// fix is PARKINGGIS_LOCATION ("lat,lng", invariant culture), else none (null). No listening.
using System.Globalization;
using Microsoft.Maui.Devices.Sensors;

namespace ParkingGIS.Host.Device;

internal sealed class StandInGeolocation : IGeolocation
{
    public bool IsListeningForeground => false;

    public bool IsEnabled => true;

    /// <summary>
    /// Handlers added here are dropped, so LocationChanged never fires, whereas MAUI's
    /// implementation raises it while foreground listening runs.
    /// </summary>
    public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }

    public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }

    public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Current());

    public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Current());

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

    public void StopListeningForeground()
    {
    }

    private static Location? Current()
    {
        var text = Environment.GetEnvironmentVariable("PARKINGGIS_LOCATION");
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        var parts = text.Split(',');
        if (parts.Length == 2
            && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
        {
            return new Location(lat, lng);
        }
        return null;
    }
}
