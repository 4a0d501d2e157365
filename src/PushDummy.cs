using UnityEngine;

/// <summary>
/// No-op push service: registration and callbacks do nothing and the token is always empty.
/// </summary>
public class PushDummy : MonoBehaviour, PushServiceInterface
{

    private static PushServiceInterface _instance = null;

    /// <summary>
    /// Creates one persistent object on first call and returns the cached instance afterwards.
    /// </summary>
    public static PushServiceInterface InitInstance()
    {
        if (_instance == null)
        {
            var go = new GameObject("PushDummy");
            GameObject.DontDestroyOnLoad(go);
            _instance = go.AddComponent<PushDummy>();
        }

        return _instance;
    }
    // Use this for initialization
    void Start()
    {

    }

    public void InitPush()
    {
    }

    public void setPushAlias()
    {

    }

    /// <summary>
    /// 	Set the alias against which push notifications will be sent.
    /// </summary>
    public void setAlias(string alias)
    {
    }

    /// <summary>
    /// Returns the push notification token.
    /// </summary>
    public string getPushToken()
    {
        // An empty token means no device token is available from this service.
        return string.Empty;
    }

    /// <summary>
    /// Registers for push notifications.
    /// </summary>
    public void registerForPushNotifications()
    {
    }

    /// <summary>
    /// Unregisters for push notifications.
    /// </summary>
    public void unregisterForPushNotifications()
    {
    }

    public void onRegisteredForPushNotifications(string token)
    {
    }

    public void onFailedToRegisteredForPushNotifications(string error)
    {
    }

    public void onPushNotificationsReceived(string payload)
    {
    }
}
