/*
 * Bridges the game to the Android activity through Unity's Java interop, as one component kept
 * alive across scenes. InitInstance creates it, and Init must run next: it captures the current
 * activity, which every later native call goes through. Init also stores a Base64 SHA-1 digest of
 * the app's signing certificate and, on first run only, asks the native side to add a shortcut.
 * Keyboard and FromJava form a round trip: the target input is stored, the native keyboard is
 * shown, and the text sent back is written into that input and submitted.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;

public class PlatformService_Android : MonoBehaviour, IPlatformService
{
    public AndroidJavaObject activity;

    private static IPlatformService _instance;
    private UIInput m_Target;
    public string keystorehash = string.Empty;
    
    public static string _androidID = string.Empty;
    
    /// <summary>
    /// Returns the one shared instance. The first call creates a GameObject that survives scene
    /// loads, and later calls return that same object until Release clears the static.
    /// </summary>
    public static IPlatformService InitInstance()
	{
        if (_instance == null)
        {
            GameObject obj = new GameObject("PlatformService_Android");
            DontDestroyOnLoad(obj);
            _instance = obj.AddComponent<PlatformService_Android>();
        }

        return _instance;
	}

    public void Init()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        activity = jc.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject pm = activity.Call<AndroidJavaObject>("getPackageManager");
        System.String packageName = activity.Call<System.String>("getPackageName");
        int GET_SIGNATURES = 64; // AndroidJavaObject:: PackageManager.GET_SIGNATURES;
        AndroidJavaObject package_info = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_SIGNATURES);
        AndroidJavaObject[] signatures = package_info.Get<AndroidJavaObject[]>("signatures");

        // Each signature's hash overwrites keystorehash, so with several signatures only the last
        // one's digest remains; with none, the field stays empty.
        for (int i = 0; i < signatures.Length; i++)
        {
            byte[] signature = (byte[])signatures[i].Call<byte[]>("toByteArray");
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] hash = sha.ComputeHash(signature);
            keystorehash = Convert.ToBase64String(hash);
        }

        NativeCall("SetLog", true);

        // The stored flag limits the shortcut request to the first Init after install, or after
        // preferences are cleared.
        bool isadd = ExtendPlayerPrefs.GetBool("addShortcut");
        if (isadd == false)
        {   // 바로가기 해주기... 한번만...
            NativeCall("addShortcut", "Spirit Master");
            ExtendPlayerPrefs.SetBool("addShortcut", true);
        }
    }

    public string GetKeyStoreHash()
    {
        return keystorehash;
    }
    
    /// <summary>
    /// Exceptions from the Java side are logged and swallowed, so a missing or failing native
    /// method does not interrupt the caller.
    /// </summary>
    public void NativeCall(string method, params object[] args)
    {
        try
        {
            activity.Call(method, args);
        }
        catch (Exception ex)
        {
            TELSAVAN.Log("Exception : " + ex.Message);
        }
    }

    public T NativeCallReturn<T>(string method, params object[] args)
    {
        try
        {
            return activity.Call<T>(method, args);
        }
        catch (Exception ex)
        {
            TELSAVAN.Log("Exception : " + ex.Message);
        }

        // Reached only when the Java call threw, giving null for reference types or 0 for an int.
        return default(T);
    }

    public void ClearLocalPush()
    {
        TELSAVAN.Log("ClearPush");
        AndroidNotificationManager.instance.CancelAllLocalNotifications();
    }

    public void RegisterLocalPush(string title, string message, float fSec, int eventid)
    {
        TELSAVAN.Log("Push : " + title + " /// " + message + " /// " + fSec);
        // The delay is cast to whole seconds, so 2.9f schedules the notification after 2 seconds.
        AndroidNotificationManager.instance.ScheduleLocalNotification(title, message, (int)fSec);
    }

    public void OnHackDetect(object obj)
    {
        Application.Quit();
    }

    public static string GetAndroid_ID()
    {
        // The ID is read from Settings.Secure once and cached in the static field; an empty result
        // is looked up again on the next call.
        if (string.IsNullOrEmpty(_androidID))
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
            _androidID = secure.CallStatic<string>("getString", contentResolver, "android_id");
        }

        TELSAVAN.Log("androidID : " + _androidID);
        return _androidID;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
        }
    }

    public void Release()
    {
        GameObject obj = this.gameObject;
        Destroy(obj);
        // Clearing the static lets a later InitInstance build a fresh object instead of returning
        // the destroyed one.
        _instance = null;
    }

    public void Keyboard(UIInput input)
    {
        m_Target = input;
        NativeCall("ShowKeyboard");
    }

    /// <summary>
    /// Receives the typed text from the Java side and applies it to the input stored by the last
    /// Keyboard call. If Keyboard was never called, the text is logged as an error and dropped.
    /// </summary>
    public void FromJava(string message)
    {
        if (m_Target == null)
        {
            TELSAVAN.LogError("m_Target==null");
            return;
        }

        m_Target.value = message;
        m_Target.Submit();
        TELSAVAN.Log(message);
    }
}
