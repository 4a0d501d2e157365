/*
 * Registers the device with Google Cloud Messaging and keeps the resulting token in the shared
 * PushServiceInst.push_device_token. Start sets the sender id and calls InitPush, which attaches
 * the failure, success and message listeners before starting the service and requesting
 * registration. Success copies the registration id into the shared token, and failure through the
 * GCM listener empties it. The interface's own failure callback writes "fail" instead, so readers
 * may see either an empty string or "fail" after a failed registration.
 */
using UnityEngine;

public class PushGoogle : MonoBehaviour , PushServiceInterface
{
    static PushServiceInterface _instance = null;

    public static PushServiceInterface InitInstance()
    {
        if (_instance == null)
        {
            GameObject obj = new GameObject("PushGoogle");
            DontDestroyOnLoad(obj);
            _instance = obj.AddComponent<PushGoogle>();
        }

        return _instance;
    }

    void Start()
    {
        // Set yout GCM Sender Id here
        AndroidNativeSettings.Instance.GCM_SenderId = "YOUR_GCM_SENDER_ID";
        InitPush();
    }

    void Toast()
    {
        AndroidToast.ShowToastNotification("Hello Toast", AndroidToast.LENGTH_LONG);
    }

    void LoadLaunchNotification()
    {
        // The handler is attached before the load call so the launch notification id reaches
        // OnNotificationIdLoaded.
        AndroidNotificationManager.instance.OnNotificationIdLoaded += OnNotificationIdLoaded;
        AndroidNotificationManager.instance.LocadAppLaunchNotificationId();
    }

    void Reg()
    {
        GoogleCloudMessageService.instance.RgisterDevice();
    }

    void LoadLastMessage()
    {
        GoogleCloudMessageService.instance.LoadLastMessage();
    }

    void OnRegFailed()
    {
        PushServiceInst.push_device_token = string.Empty;
        TELSAVAN.Log("Reg Failed : GCM Registration failed :(");
    }

    void OnNotificationIdLoaded(int notificationid)
    {
        TELSAVAN.Log("Loaded : App was launched with notification id: " + notificationid);
    }

    void OnRegstred()
    {
        PushServiceInst.push_device_token = GoogleCloudMessageService.instance.registrationId;
        TELSAVAN.Log("Registered : GCM REG ID: " + PushServiceInst.push_device_token);
    }

    void OnMessageLoaded()
    {
        TELSAVAN.Log("Message Loaded : Last GCM Message: " + GoogleCloudMessageService.instance.lastMessage);
    }
    
    public void InitPush()
    {
        // Listeners must be added before InitPushNotifications and Reg, or an early registration
        // result could fire with no handler attached.
        GoogleCloudMessageService.instance.addEventListener("cloud_message_service_registration_failed", OnRegFailed);
        GoogleCloudMessageService.instance.addEventListener("cloud_message_service_registration_recived", OnRegstred);
        GoogleCloudMessageService.instance.addEventListener("cloud_message_loaded", OnMessageLoaded);

        GoogleCloudMessageService.instance.InitPushNotifications();
        GoogleCloudMessageService.instance.InitParsePushNotifications();
        LoadLaunchNotification();
        Reg();
    }

    public void setPushAlias()
    {
    }

    public void setAlias(string alias)
    {
    }

    /// <summary>
    /// Returns whatever the last registration callback wrote to the shared field: a token, empty,
    /// or "fail".
    /// </summary>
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
        PushServiceInst.push_device_token = "fail";
    }

    public void onPushNotificationsReceived(string payload)
    {
        Debug.Log("onPushNotificationsReceived : " + payload);
    }
}

// End PushNotification for Google play (GMS)
