using System;
using Microsoft.Maui.Networking;
using RestSharp;
using SQLite;
using ParkingGIS.Models;
using Microsoft.Maui.Storage;

public class ConnectivityMonitor
{
    /// <summary>
    /// The const DatabaseFilename is resolved at compile time, so this static path is valid even
    /// though the const is declared below it.
    /// </summary>
    public static readonly string DatabasePath =
    Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);

    private SQLiteAsyncConnection _database;
    /// <summary>
    /// A reconnect only replays stored commands while this is true. After one pass over a
    /// non-empty list the handler sets it to whether any command is still stored.
    /// </summary>
    public bool ThereUnSendCommands = false;//can change to check in DB for if there is unsend commands but this class is running for a whole session and it is easier to evaluate like this
    /// <summary>
    /// Taken while a replay runs, so a change that comes meanwhile leaves the stored commands to it.
    /// </summary>
    private readonly SemaphoreSlim _replaying = new SemaphoreSlim(1, 1);
    private readonly RestClient _restClient;
    private const string DatabaseFilename = "SignsData209261.db";

    public ConnectivityMonitor(RestClient restClient)
    {
        _restClient = restClient;
        // Register for connectivity change events
        Connectivity.Current.ConnectivityChanged += OnConnectivityChanged;

        // Initialize the SQLite connection
        _database = new SQLiteAsyncConnection(DatabasePath, storeDateTimeAsTicks: true);


    }

    /// <summary>
    /// This runs on every connectivity change, but only a change to full Internet access starts a
    /// replay.
    /// </summary>
    private async void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // Check if there is connectivity
        if (e.NetworkAccess == NetworkAccess.Internet)
        {
            //If offline was true then check again if connection is back and send the commands after getting the commands,
            //each command we are trying to do another try and if successful then we delete it from DataBase, or leave it for another try
            //After all of it we set ThereUnSendCommands to whether any command is still left to send,
            //bacause it is easier to check directly if we have anything by checking the ThereUnSendCommands status
            if (ThereUnSendCommands && _replaying.Wait(0))
            {

                // Retrieve the list of unsend commands
                var Commands = await GetAllUnsendCommands();

                if (Commands.Count > 0)//Checking if we found anything in the Database
                {
                    foreach (var command in Commands)//Going through each command
                    {
                        // A stored command is skipped and kept if its Method text is not a
                        // RestSharp Method name, or if its endpoint or body is empty.
                        if (Enum.TryParse(command.Method, out Method method)
                            && !string.IsNullOrEmpty(command.Endpoint) && !string.IsNullOrEmpty(command.Body))
                        {
                            // Each send is awaited before the next, so commands go out one at a
                            // time in stored order.
                            var response =  await CommonCommand(command.Endpoint, command.Body, method);
                            if (response.IsSuccessful)
                            {
                                await DeleteUnsendCommand(command.Id);
                            }
                        }
                    }
                    // When the stored list is empty, this line is not reached and the flag stays
                    // as it was. Commands that failed or were skipped keep it set for the next reconnect.
                    ThereUnSendCommands = (await GetAllUnsendCommands()).Count > 0;
                }
                _replaying.Release();
            }
        }
    }
    //Delets unsend command is successfull
    public async Task<int> DeleteUnsendCommand(int id)
    {
        //Checking if we actually connected to database by oppening the SQLiteAsyncConnection
        if (_database != null)
        {
            var unSendCommand = await _database.Table<UnsendCommand>().Where(s => s.Id == id).FirstOrDefaultAsync();
            return await _database.DeleteAsync(unSendCommand);
        }
        // Without a connection, zero rows are reported as deleted.
        return 0;
    }

    //Get all UnsentCommands from Database
    public async Task<List<UnsendCommand>> GetAllUnsendCommands()
    {
        if (_database != null)
        {
            return await _database.Table<UnsendCommand>().ToListAsync();
        }
        else
        {
            return new List<UnsendCommand>();
        }
    }

    //para: endpoint it is API endpoint, perfix not included
    //para: property mendatory when command is POST, otherwise null
    //return: RestResponse, from what we get if the commad was done correctly or not
    private async Task<RestResponse?> CommonCommand(string endpoint, string? property, Method method)
    {
        // The token is read on every send, so the most recently stored token is used. A missing or
        // empty token means no Authorization header.
        var token = await SecureStorage.GetAsync("auth_token");//Getting the token for autorize our requests
        var request = new RestRequest(endpoint, method);
        // Only POST and PATCH carry the body. Other methods are sent without it.
        if ((method == Method.Post || method == Method.Patch) && property != null)
        {
            request.AddStringBody(property, DataFormat.Json);
        }
        if (!string.IsNullOrEmpty(token))
        {
            request.AddHeader("Authorization", $"Bearer {token}");
        }
        var response = await _restClient.ExecuteAsync(request);
        return response;
    }

}
