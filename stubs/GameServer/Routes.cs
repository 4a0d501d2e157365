// Stand-in for the game server: the routes the game calls, answered from the request and the in-memory state.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed class Account
{
    public string Id, Password, Usn, AuthToken, Platform;
    public List<JsonObject> Chars = new();
    public JsonObject Selected;
}

public sealed partial class Server
{
    readonly Dictionary<string, Account> sessions = new();
    readonly Dictionary<string, Account> accounts = new();
    int nextUsn = 1000, nextChar = 1;
    public int ClientDataNumber = 1;

    void AddRoutes()
    {
        routes["/select_server"] = r => Ok(new JsonObject { ["server"] = WebURL });
        routes["/get_version_list"] = r => Ok(new JsonObject
        {
            ["BundleNumber"] = 1,
            ["ClientNumber"] = ClientDataNumber,
            ["PatchURL"] = WebURL + "/patch/",
            ["Channel"] = "1",
            ["MoveSyncRate"] = 1,
        });
        routes["/client_Log"] = r => Ok();
    }
}
