// Stands in for the Android/iOS native plug-ins (notifications, toasts, cloud messaging, Google Play
// and Game Center sign-in, their singleton and event-dispatcher base): plain objects with no device
// behind them. Sign-in and push registration report failure, scheduling a notification fails.
using System;
using System.Collections.Generic;
using UnionAssets.FLE;

namespace UnionAssets.FLE
{
	public class CEvent
	{
		public string name;
		public object data;
		public CEvent(string name, object data) { this.name = name; this.data = data; }
	}

	// Listeners by event name, with or without the event argument.
	public class EventDispatcher
	{
		readonly Dictionary<string, List<Delegate>> listeners = new Dictionary<string, List<Delegate>>();

		public void addEventListener(string eventName, Action handler) { Add(eventName, handler); }
		public void addEventListener(string eventName, Action<CEvent> handler) { Add(eventName, handler); }
		public void removeEventListener(string eventName, Action handler) { Remove(eventName, handler); }
		public void removeEventListener(string eventName, Action<CEvent> handler) { Remove(eventName, handler); }

		void Add(string n, Delegate d)
		{
			if (!listeners.TryGetValue(n, out var l)) listeners[n] = l = new List<Delegate>();
			l.Add(d);
		}
		void Remove(string n, Delegate d) { if (listeners.TryGetValue(n, out var l)) l.Remove(d); }

		public void dispatch(string eventName, object data = null)
		{
			if (!listeners.TryGetValue(eventName, out var l)) return;
			var e = new CEvent(eventName, data);
			foreach (var d in l.ToArray())
			{
				if (d is Action a) a();
				else ((Action<CEvent>)d)(e);
			}
		}
	}
}

public class SA_Singleton<T> : EventDispatcher where T : SA_Singleton<T>, new()
{
	static T _instance;
	public static T instance { get { return _instance ?? (_instance = new T()); } }
	public static bool HasInstance { get { return _instance != null; } }
}

public enum GPConnectionState { STATE_UNCONFIGURED, STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED }
public enum GP_ConnectionResultCode { SUCCESS, CANCELED, SIGN_IN_FAILED }

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code;
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	public static GPConnectionState state = GPConnectionState.STATE_DISCONNECTED;

	// No Play services here: the attempt ends at once with a failed result.
	public void connect()
	{
		state = GPConnectionState.STATE_DISCONNECTED;
		dispatch("connection_result_received", new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SIGN_IN_FAILED });
	}

	public void disconnect()
	{
		state = GPConnectionState.STATE_DISCONNECTED;
		dispatch("player_disconnected");
	}
}

public class GooglePlayerTemplate
{
	public string playerId = string.Empty;
	public string name = string.Empty;
	public bool hasIconImage;
	public string iconImageUrl = string.Empty;
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	// Nobody signs in, so the player stays empty.
	public GooglePlayerTemplate player = new GooglePlayerTemplate();
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	public string registrationId = string.Empty;
	public string lastMessage = string.Empty;

	/// <summary>
	/// Both calls do nothing here, so no push service is ever set up.
	/// </summary>
	public void InitPushNotifications() { }
	public void InitParsePushNotifications() { }
	public void RgisterDevice() { dispatch("cloud_message_service_registration_failed"); }
	/// <summary>
	/// The event comes without any message, and lastMessage stays empty. The plug-in loads the last
	/// received push message.
	/// </summary>
	public void LoadLastMessage() { dispatch("cloud_message_loaded"); }
}

public class AndroidNativeSettings
{
	public static readonly AndroidNativeSettings Instance = new AndroidNativeSettings();
	public string GCM_SenderId = string.Empty;
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
	public event Action<int> OnNotificationIdLoaded;
	// There is no device to schedule on.
	public void ScheduleLocalNotification(string title, string message, int seconds) { }
	/// <summary>
	/// This does nothing here. The plug-in cancels the scheduled Android notifications.
	/// </summary>
	public void CancelAllLocalNotifications() { }
	// The app was not launched from a notification.
	public void LocadAppLaunchNotificationId() { if (OnNotificationIdLoaded != null) OnNotificationIdLoaded(0); }
}

public static class AndroidToast
{
	public const int LENGTH_LONG = 1;
	/// <summary>
	/// This only logs to the Unity console. The plug-in shows an Android toast.
	/// </summary>
	public static void ShowToastNotification(string text, int duration) { UnityEngine.Debug.Log("Toast: " + text); }
}

public class ISN_Result
{
	public bool IsSucceeded;
	public ISN_Result(bool succeeded) { IsSucceeded = succeeded; }
}

public class IOSNotificationController
{
	public static readonly IOSNotificationController Instance = new IOSNotificationController();
	public static event Action<ISN_Result> OnNotificationScheduleResult;
	/// <summary>
	/// This does nothing here. The plug-in cancels the app's scheduled local notifications.
	/// </summary>
	public void CancelAllLocalNotifications() { }
	internal static void Report(bool ok) { if (OnNotificationScheduleResult != null) OnNotificationScheduleResult(new ISN_Result(ok)); }
}

public class ISN_LocalNotification
{
	public DateTime Date;
	public string Message, Data;
	public bool UseSound;
	public int Badges;
	public ISN_LocalNotification(DateTime time, string message, bool useSound = true) { Date = time; Message = message; UseSound = useSound; }
	public void SetData(string data) { Data = data; }
	public void SetBadgesNumber(int badges) { Badges = badges; }
	// There is no device to schedule on.
	public void Schedule() { IOSNotificationController.Report(false); }
}

public static class IOSNativeUtility
{
	/// <summary>
	/// This does nothing here. The plug-in sets the badge number shown on the app icon.
	/// </summary>
	public static void SetApplicationBagesNumber(int count) { }
}

public static class IOSNativePopUpManager
{
	/// <summary>
	/// This only logs to the Unity console instead of showing a native alert.
	/// </summary>
	public static void showMessage(string title, string message) { UnityEngine.Debug.Log(title + ": " + message); }
}

public static class GameCenterManager
{
	public static event Action<ISN_Result> OnAuthFinished;
	// There is no Game Center: authentication fails.
	public static void Init() { if (OnAuthFinished != null) OnAuthFinished(new ISN_Result(false)); }
}
