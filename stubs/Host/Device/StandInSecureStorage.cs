// Stand-in for the device's secure storage (Microsoft.Maui.Storage.ISecureStorage): a plain JSON
// file, securestorage.json, in the app-data folder. Not secret: it stands in for a local device.
using Microsoft.Maui.Storage;

namespace ParkingGIS.Host.Device;

internal sealed class StandInSecureStorage : ISecureStorage
{
    private readonly JsonFileStore<Dictionary<string, string>> store = new("securestorage.json");

    public Task<string?> GetAsync(string key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        return Task.FromResult(store.Read(d => d.TryGetValue(key, out var value) ? value : null));
    }

    public Task SetAsync(string key, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(value);
        store.Change(d =>
        {
            d[key] = value;
            return (true, 0);
        });
        return Task.CompletedTask;
    }

    public bool Remove(string key) => store.Change(d =>
    {
        var removed = d.Remove(key);
        return (removed, removed);
    });

    public void RemoveAll() => store.Change(d =>
    {
        var any = d.Count > 0;
        d.Clear();
        return (any, 0);
    });
}
