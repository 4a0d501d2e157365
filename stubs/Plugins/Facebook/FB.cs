// Stands in for the Facebook SDK (FB, FBResult) and the Android plug-in's SPFacebook wrapper
// (FBAppRequestResult): there is no Facebook here, so nobody is ever logged in. Init calls back at
// once and Login reports a cancel.
using System;

public class FBResult
{
	public string Text;
	public string Error;
	public FBResult(string text, string error = null) { Text = text; Error = error; }
}

public static class FB
{
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get { return false; } }
	public static string AccessToken { get { return string.Empty; } }

	public static void Init(Action onInitComplete, Action<bool> onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope, Action<FBResult> callback)
	{
		if (callback != null) callback(new FBResult("{\"is_logged_in\":false,\"cancelled\":true}"));
	}

	public static void Logout() { }
}

public class FBAppRequestResult
{
	public FBResult Result;
}

// App requests need a logged-in user; none is, so no request completes.
#pragma warning disable CS0067
public class SPFacebook : SA_Singleton<SPFacebook>
{
	public event Action<FBAppRequestResult> OnAppRequestCompleteAction;

	public void AppRequest(string message, string[] to = null, string[] filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "")
	{
	}
}
