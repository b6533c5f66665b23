/*
 * Keeps a local SQLite copy of the road-sign database in step with a server and serves sign data
 * from it. Init must run first: it copies the packaged database if none is on disk, compares the
 * version stored in that file with the version the server reports, downloads a newer file when
 * online, and only then opens the shared _database connection that every reader depends on.
 * Readers return empty lists or strings while that connection is null. The remaining methods call
 * server version endpoints through the shared RestClient, sending the stored bearer token and
 * retrying once after a zero status.
 */
using ParkingGIS.Models;
using RestSharp;
using SQLite;
using System.Net.Http;


namespace ParkingGIS.Services
{
    public class SqliteDatabaseService : ISqliteDatabaseService
    {
        /// <summary>
        /// Null until Init opens it; every reader checks it and returns empty results instead of
        /// querying.
        /// </summary>
        public SQLiteAsyncConnection _database;
        private readonly RestClient _restClient;
        /// <summary>
        /// Used only for the raw database download, separate from the RestClient that makes the API
        /// calls.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// One name serves as the packaged asset, the local file name and the download path
        /// segment, so all three must stay in step.
        /// </summary>
        private const String DatabaseFilename = "SignsData209261.db";
        /// <summary>
        /// Static so the location is known without an instance; it points inside the app data
        /// directory.
        /// </summary>
        public static readonly string DatabasePath = Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
        public SqliteDatabaseService(RestClient restClient)
        {
            _restClient = restClient;
        }
        /// <summary>
        /// Returns an empty string on full success, or a message when the local version is -1, the
        /// server version is unavailable, or there is no internet; every path that does not return
        /// early opens the connection.
        /// </summary>
        public async Task<string> Init()
        {
            int dbInstalledVersion = 0;
            // First run or a deleted file: the database bundled in the app package is copied out
            // so the version query below has a file to read.
            if (!File.Exists(DatabasePath))
            {
                // un - installed app or loss from space - > unzip database packed in the app.
                using (var stream = await FileSystem.OpenAppPackageFileAsync(DatabaseFilename))
                {
                    using (var newStream = File.OpenWrite(DatabasePath))
                    {
                        await stream.CopyToAsync(newStream);
                    }
                }
            }

            using (var connection = new SQLiteConnection(DatabasePath, true))
            {
                // The version lives in the dbase_config row with Id 1; a short-lived synchronous
                // connection reads it and is disposed before the async one is opened.
                ConfigSqlLiteData tableData = connection.Table<ConfigSqlLiteData>().Where(s => s.Id == 1).FirstOrDefault();
                dbInstalledVersion = tableData.Version;
            }


            // Fetched before the connectivity check, so the request is attempted even offline; it
            // yields -1 when the request fails.
            int cloudVersion = await GetCloudDbVersion(); // get signs version on cloud
            // A local version of -1 ends Init here, before any connection is opened.
            if (dbInstalledVersion == -1)
            {
                return "Δεν βρέθηκε τοπική βάση ή δεν υπάρχει πρόσβαση.";
            }
            // network connectivity exists ?
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                // A local version of 0 skips the update check entirely, whatever the server
                // reports.
                if (dbInstalledVersion > 0)
                {
                    // Example: local 3 and server 5 downloads a new file; equal versions, or a
                    // server value of -1, keep the current file.
                    if (cloudVersion > dbInstalledVersion)
                    {
                        //the trick is to save locally after successful request and not automaticaly let it write a byte[]
                        byte[] bytes = await _httpClient.GetByteArrayAsync(new Uri(_restClient.Options.BaseUrl!, "download/" + DatabaseFilename));
                        string deviceOS = GetOsName();
                        // Every .db file in the app data directory is removed before the new bytes
                        // are written, so the download replaces old copies rather than sitting
                        // beside them.
                        await CleanOtherSql();
                        // The write happens only for the four platform names GetOsName can return
                        // besides Unknown.
                        if (deviceOS == "Windows" || deviceOS == "Android" || deviceOS == "iOS" || deviceOS == "macOS")
                        {
                            // This path equals DatabasePath, which the connection below then
                            // opens.
                            await File.WriteAllBytesAsync(Path.Combine(FileSystem.AppDataDirectory,
                            DatabaseFilename), bytes);
                        }
                    }
                }
                // Opened after any replacement so it reads the freshly written file.
                _database = new SQLiteAsyncConnection(DatabasePath, true);
                // A server version of -1 still opens the local file but reports a message instead
                // of the empty success string.
                return cloudVersion == -1 ? "Δεν βρέθηκε βάση στο δίκτυο." : string.Empty;
            }
            else
            {
                // Offline the local file is used as it is and a message reports the missing
                // connection.
                _database = new SQLiteAsyncConnection(DatabasePath, true);
                return "Δεν υπάρχει σύνδεση με το internet.";
            }
        }
        /// <summary>
        /// Maps the MAUI platform to a fixed name; any platform besides the four listed gives
        /// Unknown.
        /// </summary>
        private string GetOsName()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android) return "Android";
            else if (DeviceInfo.Platform == DevicePlatform.iOS) return "iOS";
            else if (DeviceInfo.Platform == DevicePlatform.WinUI) return "Windows";
            else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst) return "macOS";
            else return "Unknown";
        }
        /// <summary>
        /// Deletes every file matching *.db in the app data directory, including the database Init
        /// writes and reopens afterwards.
        /// </summary>
        private async Task CleanOtherSql()
        {
            var folder = FileSystem.AppDataDirectory;
            if (Directory.Exists(folder))
            {
                var files = Directory.EnumerateFiles(folder, "*.db");
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error deleting file {file}: {ex.Message}");
                        // The first failed delete logs and returns, leaving the remaining files in
                        // place.
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Merges the four sign tables in priority, prohibitory, mandatory, warning order, keeping
        /// only rows whose Common flag equals 1.
        /// </summary>
        public async Task<List<CommonSignsModel>> GetAllCommonSignsAsync()
        {
            if (_database is not null)
            {
                List<CommonSignsModel> allCommonSigns = new List<CommonSignsModel>();

                allCommonSigns.AddRange((await GetPrioritySignsAsync()).Where(k => k.Common == 1).ToList());
                allCommonSigns.AddRange((await GetProhibitorySignsAsync()).Where(k => k.Common == 1).ToList());
                allCommonSigns.AddRange((await GetMandatorySignsAsync()).Where(k => k.Common == 1).ToList());
                allCommonSigns.AddRange((await GetWarningSignsAsync()).Where(k => k.Common == 1).ToList());

                return allCommonSigns;
            }
            return new List<CommonSignsModel>();
        }
        /// <summary>
        /// Reads the whole mandatory_signs table and copies each row into the shared
        /// CommonSignsModel shape; Condition is not copied and stays 0.
        /// </summary>
        public async Task<List<CommonSignsModel>> GetMandatorySignsAsync()
        {
            if (_database is not null)
            {
                var dbSigns = await _database.Table<MandatorySignsModel>().ToListAsync();
                var commonList = dbSigns.Select(sign => new CommonSignsModel
                {
                    Id = sign.Id,
                    Number = sign.Number,
                    Diagram_SVG = sign.Diagram_SVG,
                    Common = sign.Common
                }).ToList();  // marks for mandatory signs
                return commonList;
            }
            return new List<CommonSignsModel>();
        }
        /// <summary>
        /// Same mapping as the mandatory reader, over warning_signs.
        /// </summary>
        public async Task<List<CommonSignsModel>> GetWarningSignsAsync()
        {
            if (_database is not null)
            {
                var dbSigns = await _database.Table<WarningSignsModel>().ToListAsync();
                var commonList = dbSigns.Select(sign => new CommonSignsModel
                {
                    Id = sign.Id,
                    Number = sign.Number,
                    Diagram_SVG = sign.Diagram_SVG,
                    Common = sign.Common
                }).ToList(); // marks for warning signs
                return commonList;
            }
            return new List<CommonSignsModel>();
        }
        /// <summary>
        /// Same mapping, over priority_signs.
        /// </summary>
        public async Task<List<CommonSignsModel>> GetPrioritySignsAsync()
        {
            if (_database is not null)
            {
                var dbSigns = await _database.Table<PrioritySignsModel>().ToListAsync();
                var commonList = dbSigns.Select(sign => new CommonSignsModel
                {
                    Id = sign.Id,
                    Number = sign.Number,
                    Diagram_SVG = sign.Diagram_SVG,
                    Common = sign.Common
                }).ToList();  // marks for priority signs
                return commonList;
            }
            return new List<CommonSignsModel>();
        }
        /// <summary>
        /// Same mapping, over prohibitory_signs.
        /// </summary>
        public async Task<List<CommonSignsModel>> GetProhibitorySignsAsync()
        {
            if (_database is not null)
            {
                var dbSigns = await _database.Table<ProhibitorySignsModel>().ToListAsync();
                var commonList = dbSigns.Select(sign => new CommonSignsModel
                {
                    Id = sign.Id,
                    Number = sign.Number,
                    Diagram_SVG = sign.Diagram_SVG,
                    Common = sign.Common
                }).ToList(); // marks for prohibitory signs
                return commonList;
            }

            return new List<CommonSignsModel>();
        }
        /// <summary>
        /// Chooses the table from the id prefix and returns that sign's Diagram_SVG, or an empty
        /// string when the prefix is unknown, no row matches or Init has not run. Example: PRO12
        /// gives type P and typeForPri PRO, so prohibitory_signs is searched.
        /// </summary>
        public async Task<string> GetSignByIdAsync(string id)
        {
            // An empty id throws here, since the range needs at least one character.
            var type = id[..1];
            var typeForPri = string.Empty;

            if (type == "P")
            {
                // Ids starting with P need at least three characters; the three-letter prefix
                // separates prohibitory from priority.
                typeForPri = id[..3];
            }
            if (type == "M")
            {
                if (_database is not null)
                {
                    // The full table is loaded and filtered in memory; the first matching row
                    // wins.
                    return (await _database.Table<MandatorySignsModel>().ToListAsync()).Where(s => s.Id == id)
                        .Select(c => c.Diagram_SVG).FirstOrDefault() ?? string.Empty;

                }
                return string.Empty;
            }
            else if (type == "P" && typeForPri == "PRO")
            {
                if (_database is not null)
                {
                    return (await _database.Table<ProhibitorySignsModel>().ToListAsync()).Where(s => s.Id == id)
                        .Select(c => c.Diagram_SVG).FirstOrDefault() ?? string.Empty;
                }
                return string.Empty;
            }
            else if (type == "P" && typeForPri == "PRI")
            {
                if (_database is not null)
                {
                    return (await _database.Table<PrioritySignsModel>().ToListAsync()).Where(s => s.Id == id)
                        .Select(c => c.Diagram_SVG).FirstOrDefault() ?? string.Empty;
                }
                return string.Empty;
            }
            else if (type == "W")
            {
                if (_database is not null)
                {
                    return (await _database.Table<WarningSignsModel>().ToListAsync()).Where(s => s.Id == id)
                        .Select(c => c.Diagram_SVG).FirstOrDefault() ?? string.Empty;
                }
                return string.Empty;
            }
            else return string.Empty;
        }
        /// <summary>
        /// Returns the server's database version parsed from the plain response body, or -1 for any
        /// unsuccessful response.
        /// </summary>
        public async Task<int> GetCloudDbVersion()
        {
            // Reads the auth_token key from SecureStorage directly; a missing or empty token sends
            // the request without an Authorization header.
            var token = await SecureStorage.GetAsync("auth_token");
            var request = new RestRequest("api/ServerDbVersion/GetVersionDb", Method.Get);
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", "Bearer " + token);
            }
            var response = await _restClient.ExecuteAsync(request);
            // Status 0 means no HTTP response arrived; the request is retried once after two
            // seconds, and a second failure falls through to the checks below.
            if (response.StatusCode == 0) // Weak(unstable) or no internet connection
            {
                await Task.Delay(2000);
                response = await _restClient.ExecuteAsync(request);
            }
            if (response.IsSuccessful)
            {
                // Convert.ToInt32 returns 0 for a null body and throws for non-numeric text.
                return Convert.ToInt32(response.Content);
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Same token and single-retry pattern, but the raw response is returned for the caller to
        /// inspect.
        /// </summary>
        public async Task<RestResponse> GetVersionApp()
        {
            var token = await SecureStorage.GetAsync("auth_token");
            var request = new RestRequest("api/ServerDbVersion/GetVersionApp", Method.Get);
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", "Bearer " + token);
            }
            var response = await _restClient.ExecuteAsync(request);
            if (response.StatusCode == 0) // Weak(unstable) or no internet connection
            {
                await Task.Delay(2000);
                response = await _restClient.ExecuteAsync(request);
            }
            return response;
        }
        /// <summary>
        /// Sends the version numbers as a JSON array in a PATCH to the GetVersionApp route, with
        /// the same token and retry handling.
        /// </summary>
        public async Task<RestResponse> SaveVersionApp(int[] newVersion)
        {
            var token = await SecureStorage.GetAsync("auth_token");
            var request = new RestRequest("api/ServerDbVersion/GetVersionApp", Method.Patch);
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", "Bearer " + token);
            }
            request.AddJsonBody(newVersion);
            var response = await _restClient.ExecuteAsync(request);
            if (response.StatusCode == 0) // Weak(unstable) or no internet connection
            {
                await Task.Delay(2000);
                response = await _restClient.ExecuteAsync(request);
            }
            return response;
        }
    }
}
