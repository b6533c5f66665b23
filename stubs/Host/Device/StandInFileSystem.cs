// Stand-in for the device's file system (Microsoft.Maui.Storage.IFileSystem): app data in
// PARKINGGIS_DATA (else a ParkingGIS folder in local application data), package files from the
// app's output folder.
using Microsoft.Maui.Storage;

namespace ParkingGIS.Host.Device;

internal sealed class StandInFileSystem : IFileSystem
{
    /// <summary>The app-data folder as the setting says now, created if missing.</summary>
    internal static string DataDirectory
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("PARKINGGIS_DATA");
            if (string.IsNullOrWhiteSpace(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ParkingGIS");
            }
            dir = Path.GetFullPath(dir);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public string AppDataDirectory => DataDirectory;

    public string CacheDirectory
    {
        get
        {
            var dir = Path.Combine(DataDirectory, "cache");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        var path = PackagePath(filename);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"The app package has no file '{filename}'.", path);
        }
        return Task.FromResult<Stream>(File.OpenRead(path));
    }

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));

    private static string PackagePath(string filename)
    {
        ArgumentException.ThrowIfNullOrEmpty(filename);
        var relative = filename.Replace('\\', '/').TrimStart('/');
        return Path.Combine(AppContext.BaseDirectory, relative);
    }
}
