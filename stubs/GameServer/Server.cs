// Stand-in for the game server: the web API (form POSTs answered with {"rcode":0,"data":{...}}), the patch
// files and the lobby socket, on loopback only, with one in-memory state per account.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server : IDisposable
{
    readonly HttpListener http = new HttpListener();
    readonly TcpListener lobby = new TcpListener(IPAddress.Loopback, 0);
    readonly string patchDir;
    readonly Dictionary<string, Func<Request, JsonNode>> routes = new();
    readonly object gate = new();
    public int Port { get; private set; }
    public int LobbyPort { get; private set; }
    public string WebURL => $"http://127.0.0.1:{Port}";
    public Action<string> Log = Console.WriteLine;

    public Server(int port, string patchDir)
    {
        Port = port;
        this.patchDir = patchDir;
        AddRoutes();
    }

    public void Start()
    {
        if (Port == 0) Port = FreePort();
        http.Prefixes.Add($"http://127.0.0.1:{Port}/");
        http.Start();
        lobby.Start();
        LobbyPort = ((IPEndPoint)lobby.LocalEndpoint).Port;
        new Thread(HttpLoop) { IsBackground = true }.Start();
        new Thread(LobbyLoop) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        try { http.Close(); } catch { }
        lobby.Stop();
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    /// <summary>One web request: its form fields and the account its session cookie names.</summary>
    public sealed class Request
    {
        public string Route;
        public Dictionary<string, string> Form = new();
        public Account Account;
        public string Session;
        public string this[string key] => Form.TryGetValue(key, out var v) ? v : "";
    }

    void HttpLoop()
    {
        while (http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = http.GetContext(); } catch { return; }
            ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
        }
    }

    void Serve(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath;
        byte[] body;
        int status = 200;
        try
        {
            if (path.StartsWith("/patch/")) body = PatchFile(path.Substring(7));
            else body = Encoding.UTF8.GetBytes(Api(ctx, path));
            if (body == null) status = 404;
        }
        catch (Exception e)
        {
            Log($"[server] {path} failed: {e.Message}");
            status = 500;
            body = null;
        }
        body ??= Array.Empty<byte>();
        // The caller may be gone, or the server stopped (the response then aborted), by the time the answer is written.
        try
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
        catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or IOException or InvalidOperationException) { }
    }

    string Api(HttpListenerContext ctx, string path)
    {
        var req = new Request { Route = path };
        using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            foreach (var pair in r.ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair[..eq]), v = eq < 0 ? "" : WebUtility.UrlDecode(pair[(eq + 1)..]);
                req.Form[k] = v;
            }
        req.Session = ctx.Request.Cookies["connect.sid"]?.Value;
        JsonNode reply;
        string text;
        lock (gate)
        {
            if (req.Session == null || !sessions.ContainsKey(req.Session))
            {
                req.Session = Guid.NewGuid().ToString("N");
                sessions[req.Session] = null;
                ctx.Response.AppendCookie(new Cookie("connect.sid", req.Session, "/"));
            }
            req.Account = sessions[req.Session];
            reply = routes.TryGetValue(path, out var handler) ? handler(req) : Error(404, "unknown route " + path);
            // Logged under the lock, so the log keeps the order in which the replies were made.
            text = reply.ToJsonString();
            Log($"[server] {path} -> {(text.Length > 200 ? text[..200] + "..." : text)}");
        }
        return text;
    }

    static JsonNode Ok(JsonNode data = null) => new JsonObject { ["rcode"] = 0, ["data"] = data ?? new JsonObject() };
    static JsonNode Error(int rcode, string message) => new JsonObject { ["rcode"] = rcode, ["message"] = message };

    /// <summary>The patch folder: BundleControlFile.txt as it is, and the game data file, which the
    /// client reads as Base64 of an LZF stream (client_game_data_v{n}.lzf) or as plain JSON (.json).</summary>
    byte[] PatchFile(string name)
    {
        if (name.StartsWith("client_game_data_v"))
        {
            string json = File.ReadAllText(Path.Combine(patchDir, "client_game_data.json"));
            if (name.EndsWith(".json")) return Encoding.UTF8.GetBytes(json);
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(LzfLiterals(Encoding.UTF8.GetBytes(json))));
        }
        string file = Path.Combine(patchDir, Path.GetFileName(name));
        return File.Exists(file) ? File.ReadAllBytes(file) : null;
    }

    /// <summary>An LZF stream made of literal runs only (a control byte n below 32 is followed by n+1 plain bytes).</summary>
    static byte[] LzfLiterals(byte[] data)
    {
        var o = new MemoryStream();
        for (int i = 0; i < data.Length; i += 32)
        {
            int n = Math.Min(32, data.Length - i);
            o.WriteByte((byte)(n - 1));
            o.Write(data, i, n);
        }
        return o.ToArray();
    }
}
