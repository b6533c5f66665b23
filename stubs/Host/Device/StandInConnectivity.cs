// Stand-in for the device's network state (Microsoft.Maui.Networking.IConnectivity): Internet
// while the PARKINGGIS_API server accepts a TCP connection, else None.
using System.Net.Sockets;
using Microsoft.Maui.Networking;

namespace ParkingGIS.Host.Device;

internal sealed class StandInConnectivity : IConnectivity
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan CheckEvery = TimeSpan.FromSeconds(2);

    private readonly object gate = new();
    private readonly SemaphoreSlim checking = new(1, 1);
    private Timer? timer;
    private NetworkAccess access = NetworkAccess.Unknown;
    // The PARKINGGIS_API value the current answer is for; a changed setting is checked at once.
    private string? checkedApi;
    private bool everChecked;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public NetworkAccess NetworkAccess
    {
        get
        {
            lock (gate)
            {
                if (everChecked && checkedApi == Api)
                {
                    return access;
                }
            }
            // Unlike MAUI, which reads the operating system's network state, this getter may probe
            // the server over TCP and block for up to 3 s before answering.
            return Refresh();
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles => Profiles(NetworkAccess);

    public void Start()
    {
        timer ??= new Timer(_ => { try { Refresh(); } catch { } }, null, CheckEvery, CheckEvery);
    }

    /// <summary>Checks the server now; raises ConnectivityChanged when the answer changed.</summary>
    public NetworkAccess Refresh()
    {
        checking.Wait();
        NetworkAccess now;
        bool changed;
        try
        {
            var api = Api;
            now = Probe(api);
            lock (gate)
            {
                changed = everChecked && now != access;
                access = now;
                checkedApi = api;
                everChecked = true;
            }
        }
        finally
        {
            checking.Release();
        }
        if (changed)
        {
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(now, Profiles(now)));
        }
        return now;
    }

    /// <summary>
    /// The profile is always Ethernet when the server is reachable, and there is none otherwise,
    /// whatever adapters the machine really has.
    /// </summary>
    private static ConnectionProfile[] Profiles(NetworkAccess access) =>
        access == NetworkAccess.Internet ? new[] { ConnectionProfile.Ethernet } : Array.Empty<ConnectionProfile>();

    private static string? Api => Environment.GetEnvironmentVariable("PARKINGGIS_API");

    private static NetworkAccess Probe(string? api)
    {
        // Unset means the app's built-in address, which is not reachable from here: no probe.
        if (string.IsNullOrWhiteSpace(api) || !Uri.TryCreate(api, UriKind.Absolute, out var uri) || uri.Port <= 0)
        {
            return NetworkAccess.None;
        }
        try
        {
            using var cts = new CancellationTokenSource(ConnectTimeout);
            using var client = new TcpClient();
            client.ConnectAsync(uri.DnsSafeHost, uri.Port, cts.Token).AsTask().GetAwaiter().GetResult();
            return client.Connected ? NetworkAccess.Internet : NetworkAccess.None;
        }
        catch (Exception)
        {
            return NetworkAccess.None;
        }
    }
}
