/*
 * Implements the push service interface with registration methods that do nothing. It only records
 * tokens handed to its callbacks in PushServiceInst.push_device_token and logs received payloads.
 */
using UnityEngine;

public class PushJ : MonoBehaviour , PushServiceInterface
{
    static PushServiceInterface _instance = null;

    public static PushServiceInterface InitInstance()
    {
        if (_instance == null)
        {
            GameObject obj = new GameObject("PushJ");
            DontDestroyOnLoad(obj);
            _instance = obj.AddComponent<PushJ>();
        }

        return _instance;
    }

    void Start()
    {
        // getPushToken returns the same shared field, so this assignment leaves the token as it
        // was.
        PushServiceInst.push_device_token = getPushToken();
        setPushAlias();
    }

    public void InitPush()
    {
    }

    public void setPushAlias()
    {
    }

    public void setAlias(string alias)
    {
    }

    public string getPushToken()
    {
        return PushServiceInst.push_device_token;
    }

    public void registerForPushNotifications()
    {
    }

    public void unregisterForPushNotifications()
    {
    }

    public void onRegisteredForPushNotifications(string token)
    {
        PushServiceInst.push_device_token = token;
    }

    public void onFailedToRegisteredForPushNotifications(string error)
    {
        // Failure stores the string "fail" rather than an empty value, so callers can tell a
        // failed registration from one not yet attempted.
        PushServiceInst.push_device_token = "fail";
    }

    public void onPushNotificationsReceived(string payload)
    {
        Debug.Log("onPushNotificationsReceived : " + payload);
    }
}
