/*
 * Options popup that copies the shared AudioLive settings and the push preference into sliders and
 * toggles, and writes changes back. Init schedules DelayInit a moment later. DelayInit fills the
 * widgets and only then sets _isInited, which every change handler checks first, so values written
 * during setup are not fed back. OnDestroy saves the audio and push values to ExtendPlayerPrefs.
 * It also handles account retirement through two confirmation boxes and a server call, the coupon
 * popup, logout, and Facebook login or friend invites.
 */
using UnityEngine;
using SimpleJson;

public class GameOptionLobby : MonoBehaviour
{
	public UISlider _bgmSlider;
	public UIProgressBar _bgmPrgs;
	public UISlider _sfxSlider;
	public UIProgressBar _sfxPrgs;
	public UIToggle _toggleSfx;
	public UIToggle _toggleBgm;
	public UIToggle _togglePushOn;
	public UIToggle _togglePushOff;
	public UILabel _lblFacebookBtn;
	public UILabel _version;

	/// <summary>
	/// Stays false until DelayInit has finished, so clicks or value changes that arrive earlier are
	/// ignored.
	/// </summary>
	private bool _isInited = false;
	
	private void Awake()
	{
	}
	
	// Use this for initialization
	void Start ()
	{
		// Player input stays blocked while the popup is open and is restored in OnDestroy.
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );

        // The button shows the plain login label unless the linker exists, is initialised and
        // reports a non-empty login ID.
        if(PlatformServiceInst.GetFacebookLinker() == null ||
		   !PlatformServiceInst.GetFacebookLinker().isInitialized()
		   || string.IsNullOrEmpty(PlatformServiceInst.GetFacebookLinker().GetLoginID()))
		{
			_lblFacebookBtn.text = "Facebook";
		}
		else
		{
			_lblFacebookBtn.text = "Facebook friends";
		}
	}
	
	// OnDestroy is called when the GameObject is destroyed.
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
		PlayerControlManager.ActivateJoystick(true);
		
		//save values
		ExtendPlayerPrefs.SetBool("bgm", AudioLive.muteBgm);
		ExtendPlayerPrefs.SetBool("sfx", AudioLive.muteSfx);
		ExtendPlayerPrefs.SetFloat("bgm_vol", AudioLive.bgmVolume);
		ExtendPlayerPrefs.SetFloat("sfx_vol", AudioLive.fxVolume);
		// The push setting is saved from the On toggle only.
		ExtendPlayerPrefs.SetBool("push", _togglePushOn.value );
	}
	
	public void Init(){
		//즉시실행이 안되네요.
		//값을 세팅해도 왜 인지 UI에 반영이 안된다.
		//이유는 알수 없음. 단 항상 일정 시간뒤에 적용함.
		//그래서 DelayInit 알려주신 대로 DC 하니 잘됨.
		DelayedCall.delayCall( base.gameObject, 0.01f, DelayInit );
	}
	
	private void DelayInit(){
        // A checked toggle means sound on, so each toggle is the inverse of its mute flag.
        _toggleBgm.value = !AudioLive.muteBgm;
        _toggleSfx.value = !AudioLive.muteSfx;
		
		// Slider and progress bar get the same volume so the bar fill matches the handle.
		_bgmPrgs.value = _bgmSlider.value = AudioLive.bgmVolume;
		_sfxPrgs.value = _sfxSlider.value = AudioLive.fxVolume;
		
		// Push defaults to on when nothing has been saved.
		bool push = ExtendPlayerPrefs.GetBool("push", true);
		_togglePushOn.value = push;
		_togglePushOff.value = !push;
		
		//즉시실행에 문제가 생기는 것을 우려해서 마지막에 적용.
		_isInited = true;

		//Build Number
		int buildControlVer = ExtendPlayerPrefs.GetInt("BundleControlBuild", 0);
		
		// Example: if ApkBuildNumber is 12 and no BundleControlBuild value was saved, the text
		// ends in "_12_0".
		var versionStr = string.Format("{0}_{1}_{2}", GameSetting.ApkBuildDate, GameSetting.ApkBuildNumber, buildControlVer);
		// When no version label is assigned, the text is skipped.
		if(_version)
		_version.text = LocalizeManager.Translate("{0} : {1}", "Build Number", versionStr );
	}
	
	public void OnClickClose()
	{
		// Clears the flag that LobbyOptionMain sets before opening this popup.
		if (DungeonPanel.IsOption)
		{
			DungeonPanel.IsOption = false;
		}
		
		Destroy(gameObject);
	}
	public void OnClickRetire()
	{
		// Retirement needs two OK presses: this box chains to a second warning, and only that
		// box's OK calls OnRetireOk.
		popMsgBox.Pop( LocalizeManager.Translate("탈퇴 경고"), popMsgBox.MT_OK_CANCEL
			, OneMoreAskRetire, null, null);
	}
	void OneMoreAskRetire(object data){
		popMsgBox.Pop( LocalizeManager.Translate("탈퇴 재경고"), popMsgBox.MT_OK_CANCEL
			, OnRetireOk, null, null);
	}
	void OnRetireOk(object data){
		// Without a user serial number there is no server account to retire, so the popup just
		// closes.
		if(string.IsNullOrEmpty( UserAccount.USN ) == false )
			ClientNet.webServer.REQ_UserRetire(PlayerHeros.Player.Status.CHARID, On_Retire );
		else OnClickClose();
	}
	
	void On_Retire(int rcode, JSONObject data){
		// On success the saved lobby position, account id and account type are cleared, so the
		// next launch has no auto login, and the OK button then quits the app.
		if(rcode == 0 ){
			PlayerHeros.LastLobbyPosition = Vector3.zero;
			ExtendPlayerPrefs.SetStringUTF8("account_id", string.Empty ); //anonymous login
			ExtendPlayerPrefs.SetString("account_type", string.Empty); //no auto login.
			
			popMsgBox.Pop(LocalizeManager.Translate("정상탈퇴"), popMsgBox.MT_OK,
				On_ApplicationQuit, null, null);
		}
		else if( rcode == 118 ){
			popMsgBox.Pop(LocalizeManager.Translate("길드탈퇴후가능"), "MT_OK", null, null, null );
		}
		else{
			popMsgBox.Pop( LocalizeManager.Translate("탈퇴불가능"), "MT_OK", null, null, null );
		}
	}
	void On_ApplicationQuit(object obj){
		OnClickClose();
		Application.Quit();
	}
	
	public void OnClickBgmToggle()
	{
		if(_isInited == false) return;
		// Mute is the inverse of the toggle, because a checked toggle means sound on.
		AudioLive.muteBgm = !_toggleBgm.value;
	}
	
	public void OnClickSfxToggle()
	{
		if(_isInited == false) return;
		AudioLive.muteSfx = !_toggleSfx.value;
	}
	
	public void OnBgmValueChange()
	{
		if(_isInited == false) return;
		
		_bgmPrgs.value = _bgmSlider.value ;
		AudioLive.bgmVolume = _bgmSlider.value;
	}
	
	public void OnSfxValueChange()
	{
		if(_isInited == false) return;
		
		_sfxPrgs.value = _sfxSlider.value ;
		AudioLive.fxVolume = _sfxSlider.value;
	}
	
	
	public void OnClickPushOn()
	{
		if(_isInited == false) return;
		// Both push buttons only recolour the labels; the value itself is saved in OnDestroy.
		UpdatePushTextColor();
	}
	public void OnClickPushOff()
	{
		if(_isInited == false) return;
		UpdatePushTextColor();
	}
	
	void UpdatePushTextColor()
	{	
		UILabel ON = UI_Utill.GetComponentRecursively<UILabel>(_togglePushOn.gameObject, false);
		UILabel OFF = UI_Utill.GetComponentRecursively<UILabel>(_togglePushOff.gameObject, false);
		// The selected side's label gets the first colour and the other side the second; the two
		// swap when the value flips.
		if(_togglePushOn.value) {
			ON.color = new Color(201.0f/255.0f, 231.0f/255.0f, 48.0f/255.0f);
			OFF.color = new Color(133.0f/255.0f, 96.0f/255.0f, 78.0f/255.0f);
		}
		else{
			OFF.color = new Color(201.0f/255.0f, 231.0f/255.0f, 48.0f/255.0f);
			ON.color = new Color(133.0f/255.0f, 96.0f/255.0f, 78.0f/255.0f);
		}
	}
	
	public void OnClickPush()
	{
		if(_isInited == false) return;
		PopPushOption.pop();
	}
	
	public void OnClickCoupon(){
		if( LevelLimitData.IsOpen("Coupon", true) == false )
			return;
		NGUIScene.AddChild("Prefabs/UI/Option/PopCoupon", true );
		OnClickClose();
	}
	
	public void OnClickLogout()
	{
		OnClickClose();
		UI_Utill.LogOut();
	}
	
	public void OnClickFacebook()
	{
		// When not logged in, the linker is initialised and a channel login starts. The analytics
		// event and the label change run right after that call, without waiting for its result
		// code.
		if (!FB.IsLoggedIn) {
			WaitPrgs.show(true, false);
		    PlatformServiceInst.InitFacebookLinker(() =>
		    	{
		    		PlatformServiceInst.GetFacebookLinker().ChannelLogin((rcode, data) =>
		    			{
							// The wait indicator shown above is hidden here whatever the result.
							WaitPrgs.hide();
							if (rcode == 0)
							{
							}
		    			});
		
					AnalyticsManager.Get().LogEvent("Connect with Facebook", false);
					_lblFacebookBtn.text = "Facebook friends";
		    	});
		}
		else
		{
			SA_Singleton<SPFacebook>.instance.AppRequest(LocalizeManager.Translate("facebook request msg"), null, null, null, null, string.Empty, string.Empty );
			// The handler is added after the request call and removes itself when it fires, so
			// each subscription is handled once.
			SA_Singleton<SPFacebook>.instance.OnAppRequestCompleteAction += OnAppRequestCompleteAction;
		}
	}
	
private static void OnAppRequestCompleteAction(FBAppRequestResult r)
{
	WaitPrgs.hide();
	
	SA_Singleton<SPFacebook>.instance.OnAppRequestCompleteAction -= OnAppRequestCompleteAction;
	
	// The result text is parsed as JSON, and its "to" array lists the invited recipients. At least
	// one recipient advances the "Facebook" quest event by 1.
	var jsonParse = fastJSON.JSON.Parse( r.Result.Text ) as fastJSON.JsonData;
	var toResult = jsonParse.GetArray("to");
	TELSAVAN.Log("Invite : " + toResult.Count );
	if(toResult.Count > 0 )
	QuestManager.updateQuestEvent("Facebook", 1, string.Empty, null );	
}
	
}
