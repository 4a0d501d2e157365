/*
 * Implements SocialAuthInterface through a persistent MonoBehaviour that drives the
 * GooglePlayConnection and GooglePlayManager singletons. Init subscribes to the connection's
 * player_connected, player_disconnected and connection_result_received events, and OnDestroy
 * removes them while the connection singleton exists. ChannelLogin and ChannelLogout store the
 * caller's callback and may start a connect or disconnect. The answer arrives later through
 * OnPlayerConnected or OnPlayerDisconnected, both reporting code 0, and a successful login passes
 * the player's playerId.
 */
using UnityEngine;
using UnionAssets.FLE;
using System;

public class SocialAuth_GooglePlay : MonoBehaviour, SocialAuthInterface
{
    string id;
    /// <summary>
    /// Each field holds only the latest caller's callback, so a second request made before the
    /// event arrives replaces the first.
    /// </summary>
    Action<int, object> onLogoutResultCallback;
    Action<int, object> onLoginResultCallback;

    #region Instanse
    static SocialAuthInterface _instance = null;
    public static SocialAuthInterface InitInstance()
    {
        if (_instance == null)
        {
            GameObject obj = new GameObject("SocialAuth_GooglePlay");
            DontDestroyOnLoad(obj);
            _instance = obj.AddComponent<SocialAuth_GooglePlay>();
        }

        return _instance;
    }
    #endregion

    void OnDestroy()
    {
        // HasInstance guards the removal, so nothing is done when no connection singleton exists.
        if (SA_Singleton<GooglePlayConnection>.HasInstance)
        {
            SA_Singleton<GooglePlayConnection>.instance.removeEventListener("player_connected", OnPlayerConnected);
            SA_Singleton<GooglePlayConnection>.instance.removeEventListener("player_disconnected", OnPlayerDisconnected);
            SA_Singleton<GooglePlayConnection>.instance.removeEventListener("connection_result_received", OnConnectionResult);
        }
    }

    public void Init(Action onInitComplete = null, Action onHideUnity = null)
    {
        SA_Singleton<GooglePlayConnection>.instance.addEventListener("player_connected", OnPlayerConnected);
        SA_Singleton<GooglePlayConnection>.instance.addEventListener("player_disconnected", OnPlayerDisconnected);
        SA_Singleton<GooglePlayConnection>.instance.addEventListener("connection_result_received", OnConnectionResult);
        // A player who is already connected is handled at once rather than waiting for a
        // player_connected event.
        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            OnPlayerConnected();
        }
    }

    void OnPlayerDisconnected()
    {
        // Every disconnect event reports 0 to the last logout callback. The callback is not
        // cleared, so later disconnects call it again.
        if (onLogoutResultCallback != null)
            onLogoutResultCallback(0, null);
    }

    private void OnPlayerConnected()
    {
        TELSAVAN.Log("Google-play : " + SA_Singleton<GooglePlayManager>.instance.player.playerId);
        TELSAVAN.Log("Google-play : " + SA_Singleton<GooglePlayManager>.instance.player.name);

        if (SA_Singleton<GooglePlayManager>.instance.player.hasIconImage)
        {
            TELSAVAN.Log("Google-play : " + SA_Singleton<GooglePlayManager>.instance.player.iconImageUrl);
        }

        // The login callback is cleared after one call, so a later player_connected event with no
        // new ChannelLogin reports nothing.
        if (onLoginResultCallback != null)
        {
            onLoginResultCallback(0, SA_Singleton<GooglePlayManager>.instance.player.playerId);
            onLoginResultCallback = null;
        }
    }

    private void OnConnectionResult(CEvent e)
    {
        // The result code is logged for every connection result event.
        GooglePlayConnectionResult result = e.data as GooglePlayConnectionResult;
        TELSAVAN.Log("OnConnectionResult : " + result.code.ToString());
        if (result.code == GP_ConnectionResultCode.CANCELED)
        {
            //Login Canceled
        }
    }

    public bool isInitialized()
    {
        return true;
    }

    public string GetLoginID()
    {
        if (SA_Singleton<GooglePlayManager>.instance != null)
            return SA_Singleton<GooglePlayManager>.instance.player.playerId;

        return string.Empty;
    }

    public void ChannelExitGame(Action<int, object> onResult)
    {
    }

    public void ChannelLogout(Action<int, object> onResult)
    {
        onLogoutResultCallback = onResult;
        // A disconnect is requested only when connected. Otherwise the callback stays stored until
        // some later player_disconnected event calls it.
        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            SA_Singleton<GooglePlayConnection>.instance.disconnect();
        }
    }

    public void ChannelLogin(Action<int, object> onResult)
    {
        onLoginResultCallback = onResult;
        // A new connect is started only when idle. When already connected the result is reported
        // at once; while connecting the stored callback waits for the next connected event.
        if (GooglePlayConnection.state != GPConnectionState.STATE_CONNECTING
             && GooglePlayConnection.state != GPConnectionState.STATE_CONNECTED)
        {
            SA_Singleton<GooglePlayConnection>.instance.connect();
        }
        else if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            // This path reports the existing playerId synchronously, before ChannelLogin returns.
            OnPlayerConnected();
        }
    }

    public void Release()
    {
        GameObject obj = gameObject;
        Destroy(obj);
        // Clearing the static field lets InitInstance create a new object after this one is
        // destroyed.
        _instance = null;
    }
}
