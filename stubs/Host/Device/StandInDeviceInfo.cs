// Stand-in for the device's description (Microsoft.Maui.Devices.IDeviceInfo): a Windows desktop,
// the device the app ships for.
using Microsoft.Maui.Devices;

namespace ParkingGIS.Host.Device;

internal sealed class StandInDeviceInfo : IDeviceInfo
{
    public string Model => "ParkingGIS stand-in";
    public string Manufacturer => "ParkingGIS";
    public string Name => Environment.MachineName;
    public string VersionString => Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}
