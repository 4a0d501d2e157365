using UnityEngine;
using System;

/// <summary>
/// Platform service of no device: local reminders are only logged, every other call does nothing and
/// every getter returns an empty string or default value.
/// </summary>
public class PlatformService_Dummy : MonoBehaviour, IPlatformService
{
    string keystorehash = string.Empty;
    string id = string.Empty;

    private static IPlatformService _instance = null;

    /// <summary>
    /// Creates one persistent object on first call; later calls return the same instance until
    /// Release clears it.
    /// </summary>
    public static IPlatformService InitInstance()
    {
        if (_instance == null)
        {
            var go = new GameObject("PlatformService_Dummy");
            // Keeps the service alive across scene loads so the cached instance never points at a
            // destroyed object.
            GameObject.DontDestroyOnLoad(go);
            _instance = go.AddComponent<PlatformService_Dummy>();
        }

        return _instance;
    }

    public void Init()
    {
    }

    public string GetKeyStoreHash()
    {
        return keystorehash;
    }
    public string GetLoginID()
    {
        return id;
    }
    public void showToastMessage(string message)
    {
    }


    public void ChannelInit()
    {

    }
    public void ChannelExitGame(Action<int, object> onResult)
    {
    }
    public void ChannelLogout(Action<int, object> onResult)
    {
    }

    public void ChannelLogin(Action<int, object> onResult)
    {
    }

    public void NativeCall(string method, params object[] args)
    {

    }

    public T NativeCallReturn<T>(string method, params object[] args)
    {
        // Callers get null or zero for any T, so they must cope with an empty result.
        return default(T);
    }

    public void ClearLocalPush()
    {
        TELSAVAN.Log("LocalPush cleared");
    }
    // There is no device notification centre here: a reminder is only logged.
    public void RegisterLocalPush(string title, string message, float fSec, int eventID)
    {
        TELSAVAN.Log(string.Format("LocalPush {0} in {1}s : {2} - {3}", eventID, fSec, title, message));
    }

    public void OnHackDetect(object obj)
    {
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == false)
        {
        }
    }

    public void Release()
    {
        GameObject go = this.gameObject;
        GameObject.Destroy(go);
        // Clearing the field lets a later InitInstance build a fresh object instead of returning
        // the destroyed one.
        _instance = null;
    }

    public void Keyboard(UIInput input)
    {

    }
}
