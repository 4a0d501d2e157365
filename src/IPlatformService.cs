/// <summary>
/// The device's own services: signing key hash, calls into the native plug-in and local
/// notifications. PlatformServiceInst.Get gives the one for the running platform.
/// </summary>
public interface IPlatformService
{
	void Init();
	string GetKeyStoreHash();
	void NativeCall(string method, params object[] args);
	void ClearLocalPush();
	/// <summary>Shows title/message fSec seconds from now; eventID identifies (and replaces) the notice.</summary>
	void RegisterLocalPush(string title, string message, float fSec, int eventID);
}
