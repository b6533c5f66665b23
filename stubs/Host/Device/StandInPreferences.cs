// Stand-in for the device's preferences (Microsoft.Maui.Storage.IPreferences): a JSON file,
// preferences.json, in the app-data folder, one section per sharedName ("" when none). Values are
// kept as invariant text: string, bool, int, long, float, double, DateTime (as MAUI, its
// ToBinary value) and DateTimeOffset (round-trip text).
using System.Globalization;
using Microsoft.Maui.Storage;

namespace ParkingGIS.Host.Device;

internal sealed class StandInPreferences : IPreferences
{
    private readonly JsonFileStore<Dictionary<string, Dictionary<string, string>>> store = new("preferences.json");

    public bool ContainsKey(string key, string? sharedName = null) =>
        store.Read(d => d.TryGetValue(Section(sharedName), out var s) && s.ContainsKey(key));

    public void Remove(string key, string? sharedName = null) => store.Change(d =>
    {
        var removed = d.TryGetValue(Section(sharedName), out var s) && s.Remove(key);
        return (removed, 0);
    });

    public void Clear(string? sharedName = null) => store.Change(d => (d.Remove(Section(sharedName)), 0));

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (value is null)
        {
            // As MAUI: setting null removes the key.
            Remove(key, sharedName);
            return;
        }
        var text = ToText(value);
        store.Change(d =>
        {
            var section = Section(sharedName);
            if (!d.TryGetValue(section, out var s))
            {
                d[section] = s = new Dictionary<string, string>();
            }
            s[key] = text;
            return (true, 0);
        });
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        Check(typeof(T));
        var text = store.Read(d => d.TryGetValue(Section(sharedName), out var s) && s.TryGetValue(key, out var v) ? v : null);
        if (text is null)
        {
            return defaultValue;
        }
        try
        {
            return (T)FromText(text, typeof(T));
        }
        catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
        {
            return defaultValue;
        }
    }

    private static string Section(string? sharedName) => sharedName ?? string.Empty;

    private static void Check(Type type)
    {
        if (!(type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(long)
            || type == typeof(float) || type == typeof(double) || type == typeof(DateTime) || type == typeof(DateTimeOffset)))
        {
            throw new NotSupportedException($"Preferences do not hold values of type {type}.");
        }
    }

    private static string ToText(object value)
    {
        Check(value.GetType());
        var c = CultureInfo.InvariantCulture;
        return value switch
        {
            string s => s,
            bool b => b ? "true" : "false",
            int i => i.ToString(c),
            long l => l.ToString(c),
            float f => f.ToString("R", c),
            double d => d.ToString("R", c),
            DateTime t => t.ToBinary().ToString(c),
            DateTimeOffset o => o.ToString("O", c),
            _ => throw new NotSupportedException(),
        };
    }

    private static object FromText(string text, Type type)
    {
        var c = CultureInfo.InvariantCulture;
        if (type == typeof(string)) return text;
        if (type == typeof(bool)) return bool.Parse(text);
        if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, c);
        if (type == typeof(long)) return long.Parse(text, NumberStyles.Integer, c);
        if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, c);
        if (type == typeof(double)) return double.Parse(text, NumberStyles.Float, c);
        if (type == typeof(DateTime)) return DateTime.FromBinary(long.Parse(text, NumberStyles.Integer, c));
        return DateTimeOffset.Parse(text, c, DateTimeStyles.RoundtripKind);
    }
}
