using UnityEngine;

/// <summary>
/// Contract for a platform push provider: token and alias handling, registration, and the callbacks
/// for register success, failure and received payloads.
/// </summary>
public interface PushServiceInterface {
	
	/// <summary>
    /// Returns the push notification token.
    /// </summary>
    string getPushToken();
	
	/// <summary>
    /// Set the alias against which push notifications will be sent.
    /// </summary>
    void setAlias(string alias);

	/// <summary>
    /// Registers for push notifications.
    /// </summary>
    void registerForPushNotifications();
	
	/// <summary>
    /// Unregisters for push notifications.
    /// </summary>
    void unregisterForPushNotifications();
	
	/// <summary>
	/// Called once registration succeeds, with the device token.
	/// </summary>
	void onRegisteredForPushNotifications(string token);

	void onFailedToRegisteredForPushNotifications(string error);

    void onPushNotificationsReceived(string payload);
	
	/// <summary>
	/// Setup entry points that implementations may leave empty.
	/// </summary>
	void InitPush();
	void setPushAlias();
}
