using UnityEngine;

/// <summary>
/// The two connections of the game, made once and kept across scenes on one object: webServer for
/// the web API (form POSTs to GameSetting.ConnectWebURL) and webSocket for the lobby/chat socket,
/// which LobbyScene connects after login.
/// </summary>
public class ClientNet
{
	public static WebServer webServer;
	public static WebSocket webSocket;

	public static bool IsInternetReachability
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	/// <summary>
	/// Each scene calls this on waking; only the first call creates the connections.
	/// </summary>
	public static void InitNet()
	{
		if (webServer != null && webSocket != null)
			return;

		GameObject go = new GameObject("ClientNet");
		Object.DontDestroyOnLoad(go);
		webServer = go.AddComponent<WebServer>();
		webServer.baseURL = GameSetting.ConnectWebURL;
		webSocket = go.AddComponent<WebSocket>();
	}
}
