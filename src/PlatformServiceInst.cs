using System;
using UnityEngine;

/// <summary>
/// Static holder of the platform services: the device service (Android, iOS, or the dummy one
/// elsewhere), the store purchases, the sign-in channel chosen at login and the Facebook linker.
/// </summary>
public class PlatformServiceInst
{
	static IPlatformService service;
	static IAPInterface iap;
	static SocialAuthInterface social;
	static SocialAuthInterface facebookLinker;

	/// <summary>
	/// The first call creates and initialises the service of the running platform.
	/// </summary>
	public static IPlatformService Get()
	{
		if (service == null)
		{
			if (Application.platform == RuntimePlatform.Android)
				service = PlatformService_Android.InitInstance();
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
				service = PlatformService_IOS.InitInstance();
			else
				service = PlatformService_Dummy.InitInstance();
			service.Init();
		}
		return service;
	}

	public static void NativeCall(string method, params object[] args)
	{
		Get().NativeCall(method, args);
	}

	/// <summary>
	/// Called once the game data is loaded. No store is linked into this build, so purchases go
	/// to the dummy store, which answers every payment as failed.
	/// </summary>
	public static void InitIAP_Instance()
	{
		if (iap != null)
			return;
		iap = IAP_Dummy.InitInstance();
		iap.Init();
	}

	public static IAPInterface GetIAP()
	{
		if (iap == null)
			InitIAP_Instance();
		return iap;
	}

	/// <summary>
	/// Chooses the sign-in channel for the account type and starts its initialisation. The Google
	/// type is the platform's game service: Google Play on Android, Game Center on iOS, none
	/// elsewhere; the own accounts sign in with no channel.
	/// </summary>
	public static void InitSocialInstance(PLATFORM_ACCOUNT_TYPE type)
	{
		if (type == PLATFORM_ACCOUNT_TYPE.Facebook)
			social = SocialAuth_FB.InitInstance();
		else if (type == PLATFORM_ACCOUNT_TYPE.NSTORE)
			social = SocialAuth_NStore.InitInstance();
		else if (type == PLATFORM_ACCOUNT_TYPE.Google && Application.platform == RuntimePlatform.Android)
			social = SocialAuth_GooglePlay.InitInstance();
		else if (type == PLATFORM_ACCOUNT_TYPE.Google && Application.platform == RuntimePlatform.IPhonePlayer)
			social = SocialAuth_IOS_GameCenter.InitInstance();
		else
			social = SocialAuth_Dummy.InitInstance();
		social.Init();
	}

	public static SocialAuthInterface GetSocial()
	{
		return social;
	}

	/// <summary>
	/// The Facebook link of a signed-in player (friends, invitations); onInitComplete runs when the
	/// SDK is ready.
	/// </summary>
	public static void InitFacebookLinker(Action onInitComplete)
	{
		facebookLinker = SocialAuth_FB.InitInstance();
		facebookLinker.Init(onInitComplete);
	}

	/// <summary>
	/// Null until InitFacebookLinker has run.
	/// </summary>
	public static SocialAuthInterface GetFacebookLinker()
	{
		return facebookLinker;
	}
}
