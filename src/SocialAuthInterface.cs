using System;

/// <summary>
/// A sign-in channel (Facebook, Google Play, Game Center, Naver). Results reach the callback as
/// (code, data): 0 signed in, then GetLoginID gives the account id.
/// </summary>
public interface SocialAuthInterface
{
	void Init(Action onInitComplete = null, Action onHideUnity = null);
	bool isInitialized();
	string GetLoginID();
	void ChannelLogin(Action<int, object> onResult);
}
