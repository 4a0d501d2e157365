/*
 * Provides a SocialAuthInterface whose methods do nothing: it reports itself initialized, returns
 * an empty login ID and never invokes the result callbacks.
 */
using UnityEngine;
using System;

public class SocialAuth_Dummy : MonoBehaviour, SocialAuthInterface
{
    private static SocialAuthInterface _instance = null;	

    /// <summary>
    /// Creates the object lazily on the first call and keeps it across scene loads; later calls
    /// return the same instance.
    /// </summary>
    public static SocialAuthInterface InitInstance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("SocialAuth_Dummy");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<SocialAuth_Dummy>();
        }
        return _instance;
    }
	

	public void Init(Action onInitComplete = null, Action onHideUnity = null){

	}
	public bool isInitialized(){
		return true;
	}
    public string GetLoginID()
    {
        return string.Empty;
    }

    public void ChannelExitGame(Action<int, object> onResult)
    {
    }

    public void ChannelLogout(Action<int, object> onResult)
    {
    }

    private Action<int, object> onLoginResultCallback = null;
    public void ChannelLogin(Action<int, object> onResult)
    {
    }

    /// <summary>
    /// Destroys the object and clears _instance, so the next InitInstance builds a new one.
    /// </summary>
    public void Release()
    {
        GameObject go = gameObject;
        if (go != null)
        {
            Destroy(go); 
        }
        _instance = null;

    }
}
