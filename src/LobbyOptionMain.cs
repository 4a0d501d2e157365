using UnityEngine;
using System;

public class LobbyOptionMain : MonoBehaviour {
	
	public UIButton _btnExitDungeon;
	public UIButton _btnChannel;
	
	private string _type;
	
	void Start()
	{
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
	}
		
	// OnDestroy is called when the GameObject is destroyed.
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
		PlayerControlManager.ActivateJoystick(true);
	}
	
	public void OnClickClose()
	{
		DungeonPanel.IsOption = false;
		Destroy(gameObject);
	}
	
	public void OnClickChannel()
	{
		ChannelListPop.pop();
		OnClickClose();
	}
	
	public void OnBtnAchievement(){
		if( UserAccount.AccountType == PLATFORM_ACCOUNT_TYPE.Google){
#if UNITY_ANDROID
			Social.ShowAchievementsUI();
#endif
		}
		else
			popMsgBox.Pop( LocalizeManager.Translate("need_google"), "MT_OK", null, null, null);
	}
	
	public void OnClickGameOption()
	{
		OnClickClose();
		DungeonPanel.IsOption = true;
		
		if (_type == "lobby")
		{
			GameObject go = NGUIScene.AddChild("Prefabs/UI/Option/GameOptionLobby", false);
			GameOptionLobby goc = go.GetComponent<GameOptionLobby>();
			goc.Init();
		}
		else
		{
			GameObject go = NGUIScene.AddChild("Prefabs/UI/Option/GameOptionDungeon", false);
			GameOptionLobby goc = go.GetComponent<GameOptionLobby>();
			goc.Init();
		}
	}
	
	public void OnClickExitDungeon()
	{
		var pop = popMsgBox.Pop(LocalizeManager.Translate("\n[20FEF1]던전 나가기[-]\n[ffffff]던전에서 나가면 지금까지 획득한[-]\n[ff0000]골드, 아이템, 코어[-][ffffff] 등이 모두 사라집니다.\n\n 던전에서 나가시겠습니까?[-]"), popMsgBox.MT_OK_CANCEL
			, OnExitOk, null, null);
		
		pop.SetOkButtonLabel(LocalizeManager.Translate("나가기"));
		pop.SetCancelButtonLabel(LocalizeManager.Translate("계속진행"));
	}
	
	private void OnExitOk(object data){
		if(WorldmapScene.ms_strDungeonType == "World")
		{
			int iPatchNum = WorldMapData.GetData(DungeonScene.ms_DungeonGroupID).PatchNum;
		}
		else if(WorldmapScene.ms_strDungeonType == "Daily")
		{
		}
		
		MonoSingleton<PlayerHeros>.instance.adventure.transform.DetachChildren();
		
		PlayerHeros.EndBattle(RefuelHP.Full, false);
		PlayerHeros.EndDungeon();
		PlayerControlManager.EndControl();
		
		AutoFade.LoadLevelAdditive("Worldmap", Color.black, null);

		this.gameObject.SetActive(false);
		DungeonPanel.IsOption = false;
	}
	
	private void OnDungeonExit()
	{
		OnClickClose();
	}
	
	public void SetType(string type)
	{
		_type = type;
		if (_type == "lobby")
		{
			_btnExitDungeon.gameObject.SetActive(false);
			_btnChannel.gameObject.SetActive(true);
		}
		else
		{			
			_btnExitDungeon.gameObject.SetActive(true);
			_btnChannel.gameObject.SetActive(false);
			if(TutorialManager.IsPrgsTutorial(-1) )//튜토리얼 중일 때
			{
				_btnExitDungeon.isEnabled = false;
				_btnExitDungeon.GetComponent<UISprite>().GrayScale( true );
				_btnExitDungeon.GetComponentInChildren<UILabel>().color = Color.gray;
			}
		}
	}

}
