/*
 * Implements the same platform service for iOS as a single persistent component. Its native calls
 * do nothing, and its keystore hash is a fixed string. Local notifications are scheduled and
 * cancelled through the iOS notification controller.
 */
using UnityEngine;

public class PlatformService_IOS : MonoBehaviour, IPlatformService {

	private static IPlatformService _instance;
	string keystorehash = "IOS";
	string id = string.Empty;
	
	static bool IsInitialized = false;
	
	public static IPlatformService InitInstance()
	{
		if (_instance == null)
        {
			GameObject obj = new GameObject("PlatformService_IOS");
			DontDestroyOnLoad(obj);
			_instance = obj.AddComponent<PlatformService_IOS>();
		}
		
		return _instance;
	}
	
    public void Init() {
    }
	
	public string GetKeyStoreHash()
	{
		return keystorehash;
	}
	
	public string GetLoginID() {
		return id;
	}
	
	public void NativeCall(string method, params object[] args) {
	}
	
	public T NativeCallReturn<T>(string method, params object[] args) {
		return default(T);
	}
    
	public void ClearLocalPush()
	{
		// Resets the app badge to zero, undoing the badge of 1 that each scheduled notification
		// sets.
		IOSNotificationController.Instance.CancelAllLocalNotifications();
		IOSNativeUtility.SetApplicationBagesNumber(0);
	}
	
	public void RegisterLocalPush(string title,string message, float fSec, int eventID)
	{
		// The result handler is subscribed before scheduling so it sees this attempt. It
		// unsubscribes itself after the first result it receives.
		IOSNotificationController.OnNotificationScheduleResult += OnNotificationScheduleResult;
		// The fire time is the current time plus fSec, so 30f fires thirty seconds from now; the
		// title travels as the notification's data.
		ISN_LocalNotification notif =  new ISN_LocalNotification(System.DateTime.Now.AddSeconds(fSec), message, true);
		notif.SetData(title);
		notif.SetBadgesNumber(1);
		notif.Schedule();
	}
	
	void OnNotificationScheduleResult(ISN_Result res) 
	{
		IOSNotificationController.OnNotificationScheduleResult -= OnNotificationScheduleResult;
		
		if(!res.IsSucceeded) {
			TELSAVAN.LogWarning("Notification scheduling failed");
		}
	}
	
    public void OnHackDetect(object obj) {
    }
	
	public void Release() {
		GameObject obj = this.gameObject;
		Destroy(obj);
		_instance = null;
	}

	public void Keyboard(UIInput input)
    {
    }

}
