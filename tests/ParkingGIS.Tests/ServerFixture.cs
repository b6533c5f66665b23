using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ParkingGIS.Host.Device;

namespace ParkingGIS.Tests
{
    /// <summary>
    /// One stub server on a free loopback port and one stand-in device (its own data folder) for
    /// the whole run; the settings point the app at them.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Replaced on each Start, so Stop and Dispose act on the most recent process.
        /// </summary>
        private Process server;
        /// <summary>
        /// The port is only known to be free when FreePort checks it; it is not reserved after
        /// that.
        /// </summary>
        public int Port { get; } = FreePort();
        /// <summary>
        /// Deleted, with its contents, in Dispose.
        /// </summary>
        public string DataFolder { get; } = Directory.CreateTempSubdirectory("parkinggis-tests-").FullName;

        public ServerFixture()
        {
            Environment.SetEnvironmentVariable("PARKINGGIS_API", $"http://127.0.0.1:{Port}/");
            Environment.SetEnvironmentVariable("PARKINGGIS_DATA", DataFolder);
            Environment.SetEnvironmentVariable("PARKINGGIS_LOCATION", "37.9838,23.7275");
            DeviceStandIns.Install();
            Start();
        }

        /// <summary>
        /// Starts the server with its seed data, and waits until it answers.
        /// </summary>
        public void Start()
        {
            var dll = Path.Combine(AppContext.BaseDirectory, "server", "Server.dll");
            // Runs the Server.dll copied next to the test binaries, bound to the loopback address
            // on the chosen port.
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{Port}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            // Redirected output is read in the background, so the child does not stall when a pipe
            // buffer fills.
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Polls for up to 30 seconds. The server counts as up only when the catalogue file
            // download returns a success status.
            var until = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < until)
            {
                try
                {
                    using var client = new HttpClient();
                    if (client.GetAsync($"http://127.0.0.1:{Port}/download/SignsData209261.db").Result.IsSuccessStatusCode)
                    {
                        DeviceStandIns.RefreshConnectivity();
                        return;
                    }
                }
                catch (Exception)
                {
                    // The pause happens only after an exception. A non-success reply loops again
                    // at once.
                    Thread.Sleep(200);
                }
            }
            throw new TimeoutException("The stub server did not start.");
        }

        public void Stop()
        {
            // Kills the whole process tree and waits for it to exit, so the connectivity refresh
            // sees the server gone.
            server.Kill(true);
            server.WaitForExit();
            DeviceStandIns.RefreshConnectivity();
        }

        /// <summary>
        /// A fresh server with only the seed data.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        public void Dispose()
        {
            // Dispose does not wait for exit before deleting the data folder recursively.
            server.Kill(true);
            Directory.Delete(DataFolder, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose a free port, which is read back before the
            // listener is released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Test classes in the "app" collection share one ServerFixture instance.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture>
    {
    }
}
