// Part of the device stand-ins: a small JSON file in the app-data folder, read on every call and
// written on every change, that holds the stand-in secure storage and preferences.
using System.Text.Json;

namespace ParkingGIS.Host.Device;

internal sealed class JsonFileStore<T> where T : class, new()
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string fileName;
    private readonly object gate = new();

    public JsonFileStore(string fileName)
    {
        this.fileName = fileName;
    }

    private string FilePath => Path.Combine(StandInFileSystem.DataDirectory, fileName);

    public TResult Read<TResult>(Func<T, TResult> read)
    {
        lock (gate)
        {
            return read(Load(FilePath));
        }
    }

    /// <summary>Runs <paramref name="change"/> on the stored data and saves it when it returns true.</summary>
    public TResult Change<TResult>(Func<T, (bool Changed, TResult Result)> change)
    {
        lock (gate)
        {
            var path = FilePath;
            var data = Load(path);
            var (changed, result) = change(data);
            if (changed)
            {
                var temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(data, Options));
                File.Move(temp, path, overwrite: true);
            }
            return result;
        }
    }

    private static T Load(string path)
    {
        if (!File.Exists(path))
        {
            return new T();
        }
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) ?? new T();
        }
        catch (JsonException)
        {
            // A damaged file reads as empty; the next change rewrites it.
            return new T();
        }
    }
}
