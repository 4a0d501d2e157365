/*
 * Runs the arena lobby screen. Awake sets up settings, networking and resolution, ties the back
 * key to OnBtnTown and starts a chain of server requests. Arena info comes first, and its reply
 * may open a win reward popup and a daily rank reward popup. An opponent search follows, and its
 * reply fills the arena point label and shows the arena panel. The buttons open rank, rule,
 * history and party popups, and leaving for the lobby is blocked until a defence team is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ArenaScene : Scene
{
    public static ArenaScene instance;

    public ArenaPanel m_ArenaPanel;

    public GameObject m_Title;
    public GameObject m_Buttons;
    public GameObject m_CloseButton;
    public GameObject m_Dimmed;
    public UILabel m_ArenaCoin;

    private bool[] m_isFirstReq = new bool[2];

    private void Awake()
    {
        // Removes the PVP entry from the lobby's button effect list, if it is present, when the
        // arena is entered.
        if (LobbyMain._btnEfftsList.Contains("PVP"))
        {
            LobbyMain._btnEfftsList.Remove("PVP");
        }
        instance = this;

        GameSetting.Init();

		ClientNet.InitNet();

        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

        InitScene();
        AnalyticsManager.Get().SendView("ArenaScene");
    }

    void OnDestroy()
    {
        instance = null;

        StopAllCoroutines();

        // Unsubscribes the same handler that Awake subscribed, so the back key stops calling into
        // this scene once it is gone.
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

        AudioLive.UnloadClips();
    }

    IEnumerator WaitForAssetDownload()
    {
        while(true)
        {
            if(ResourceDB.IsLoadedAssets)
            {
                InitScene();
                break;
            }
            yield return null;
        }
    }

    void InitScene()
    {
        AudioLive.PlayBgMusic("bgm_PVP");

        // The manager is cleared before the request chain starts, and OnBtnTown clears it again on
        // the way out.
        MonoSingleton<ArenaManager>.instance.Clear();

        MonoSingleton<ArenaManager>.instance.Req_ArenaInfo(Res_ArenaInfo);
    }

    private void Res_ArenaInfo() {
	  if(MonoSingleton<ArenaManager>.instance.WinRewardData != null)
	  {
		  GameObject winRewardPopup = NGUIScene.AddChild("Prefabs/Arena/PopArenaVictory", false);
          winRewardPopup.GetComponent<PopArenaVictory> ().SetData (MonoSingleton<ArenaManager>.instance.WinRewardData);
		  // The win reward is set to null after its popup opens, so it shows once; TodayReward
		  // below is not cleared here.
		  MonoSingleton<ArenaManager>.instance.WinRewardData = null;
	  }

	  if(MonoSingleton<ArenaManager>.instance.TodayReward != null)
	  {
		  GameObject popRewardPopup = NGUIScene.AddChild("Prefabs/Arena/PopArenaRankReward", false);
          popRewardPopup.GetComponent<PopArenaRankReward> ().SetData (MonoSingleton<ArenaManager>.instance.TodayReward);
	  }

      // The search starts only after the info reply is handled, so any reward popups are already
      // open when the panel appears.
      MonoSingleton<ArenaManager>.instance.Req_ArenaSearch(Res_ArenaSearch);
  }

    void Res_ArenaSearch()
    {
		SetBankData();
		CreateArenaPanel();
    }
	
	public void SetBankData()
	{
		m_ArenaCoin.text = MonoSingleton<ArenaManager>.instance.arena_point.ToString();
	}


	public void EndButtonAlphaAnimation()
	{
	}

    void CreateArenaPanel()
    {
        m_ArenaPanel.gameObject.SetActive(true);
        m_ArenaPanel.GetComponent<TweenAlpha>().PlayForward();
		
		m_ArenaPanel.Init();
    }

    public void OnBtnTown()
    {
		// With no defence members the player gets a message and stays in the arena, and the
		// manager is not cleared.
		if(MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.GetMemberCount() == 0)
		{
			popMsgBox.Pop(LocalizeManager.Translate("방어진형을 편성하셔야 합니다."), "MT_OK", null);
            return;
		}

		MonoSingleton<ArenaManager>.instance.Clear();
        AutoFade.LoadLevelAdditive("Lobby", Color.black);

        if (ChatObject.IsOpened)
        {
            ChatObject.CloseChat();
        }
    }

	/// <summary>
	/// 진형 변경 모드.
	/// <para>비활성화 할 때 타이틀, 컨텐츠, 버튼(안내,기록,정보), 닫기버튼, Dimmed.</para>
	/// </summary>
	/// <param name="isTeamSetting">If set to <c>true</c> is team setting.</param>
	public void SwitchTeamSettingMode(bool isTeamSetting)
	{
		// Passing true hides all five objects for team setting; false shows them again.
		m_Title.gameObject.SetActive (!isTeamSetting);
		m_ArenaPanel.gameObject.SetActive (!isTeamSetting);
		m_Buttons.SetActive (!isTeamSetting);
		m_CloseButton.SetActive (!isTeamSetting);
		m_Dimmed.SetActive (!isTeamSetting);
	}

	public void OnBtnDefenceFormation()
	{
		// The static group type is set before the party popup opens, since the popup call takes no
		// other value that says which team to edit.
		PopArenaParty.ArenaGroupType = PopArenaParty.GroupType.Defence;

		PopParty.OpenPartyInfo(true);
	}

	// 랭킹.
	public void OnBtnRanking()
	{
		NGUIScene.AddChild("Prefabs/Arena/PopArenaRank", false);
	}
	
	// 안내.
	public void OnBtnRule()
	{
		NGUIScene.AddChild("Prefabs/Arena/PopArenaRule", false);
	}
	
	// 기록.
	public void OnBtnRecord()
	{
		NGUIScene.AddChild("Prefabs/Arena/PopArenaHistory", false);
	}
	
	// 상점.
	public void OnBtnShop()
	{
	}
}
