// Stand-in for the device MAUI runs on: puts the Linux stand-ins below in place of
// Microsoft.Maui.Essentials' platform implementations, which on plain net10.0 throw for every call.
using System.Reflection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;

namespace ParkingGIS.Host.Device;

/// <summary>
/// Installs the device stand-ins (connectivity, file system, secure storage, preferences, device
/// info, geolocation) through the Essentials package's internal static setters. The host calls
/// <see cref="Install"/> before anything else runs; tests call it too.
/// </summary>
public static class DeviceStandIns
{
    private static readonly object Gate = new();
    private static StandInConnectivity? connectivity;

    /// <summary>
    /// Puts the stand-ins in place. Safe to call more than once: later calls do nothing. Settings
    /// (PARKINGGIS_API, PARKINGGIS_DATA, PARKINGGIS_LOCATION) are read when used, not here.
    /// </summary>
    public static void Install()
    {
        lock (Gate)
        {
            if (connectivity != null)
            {
                return;
            }
            var created = new StandInConnectivity();
            Set(typeof(Microsoft.Maui.Storage.FileSystem), "SetCurrent", new StandInFileSystem());
            Set(typeof(Microsoft.Maui.Storage.SecureStorage), "SetDefault", new StandInSecureStorage());
            Set(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", new StandInPreferences());
            Set(typeof(DeviceInfo), "SetCurrent", new StandInDeviceInfo());
            Set(typeof(Geolocation), "SetDefault", new StandInGeolocation());
            Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", created);
            created.Start();
            connectivity = created;
        }
    }

    /// <summary>
    /// Checks the server now instead of waiting for the 2 s timer, raising ConnectivityChanged if
    /// the answer changed, and returns the access now reported. Installs the stand-ins if needed.
    /// </summary>
    public static Microsoft.Maui.Networking.NetworkAccess RefreshConnectivity()
    {
        Install();
        return connectivity!.Refresh();
    }

    private static void Set(Type owner, string method, object implementation)
    {
        var setter = owner.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(owner.FullName, method);
        setter.Invoke(null, new[] { implementation });
    }
}
