/*
 * Sets up and runs one crusade battle. Awake initializes global settings and networking, then
 * starts InitScene, which runs synchronously up to its single yield: it builds the dungeon panels,
 * copies both teams from CrusadeManager into MyEntryInfo and EnEntryInfo, prepares the player
 * actors and hands both teams to a CrusadeBattle component. SetEntryData must run first, because
 * StartCrusade, BattleStart and SetCrusadeStat all loop over the entry lists it fills. When the
 * battle reports its end, stats are either computed or rolled back. The result and both teams'
 * stat JSON are then sent to the server. On success, the "Crusade" level loads behind a black fade
 * and EndCrusade tears down the rival actors.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;


public class CrusaderBattleScene : MonoBehaviour
{
	/// <summary>
	/// Player team entry. EnEntryInfo holds the rival team. Both are filled once by SetEntryData
	/// and read by every later start, stat and end loop.
	/// </summary>
	private BattleEntryInfo MyEntryInfo = new BattleEntryInfo();
	private BattleEntryInfo EnEntryInfo = new BattleEntryInfo();	

	private DungeonPanel pnlDungeon;
	private DungeonParty pnlDungeonParty;
			
	private Transform m_BattleField;
	private CrusadeBattle m_CrusadeBattle;

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened battle scene.
	/// </summary>
	public static CrusaderBattleScene instance;

	private void Awake()
	{
		instance = this;
		GameSetting.Init();
		AutoResolution.ResolutionView();
		NGUIScene.ResetNGUI();
		ClientNet.InitNet();

		// StartCoroutine runs InitScene up to its yield immediately, so all setup finishes inside
		// Awake and only the final log waits a frame.
		StartCoroutine(InitScene());
		AnalyticsManager.Get().SendView("CrusaderBattleScene", string.Empty);
	}

	private void OnDestroy()
	{
		Label_HITPool.Clear();
		PlayerControlManager.Resume();
	}
	
	private IEnumerator WaitForAssetDownload()
	{
		while (true)
		{
			if (ResourceDB.IsLoadedAssets)
			{
				StartCoroutine(InitScene());
				break;
			}
			yield return null;
		}
	}

	private IEnumerator InitScene()
	{
		// The component exists only so Reset can run on it; Destroy removes it at the end of the
		// frame.
		BackgroundEffect bgEffect = gameObject.AddComponent<BackgroundEffect>();
		bgEffect.Reset();
		Destroy(bgEffect);

		AudioLive.PlayBgMusic("bgm_PVP", 0f, 0f);

		pnlDungeon = DungeonPanel.Create();
		pnlDungeon.gameObject.SetActive(true);
		pnlDungeonParty = DungeonParty.Create();
		pnlDungeonParty.gameObject.SetActive(true);


		NGUIScene.ResetNGUI();
		GameObject go = GameObject.Find("Battle");
		if (go)
			AssetBundleManager.RefreshShader(go);

		PopBattlePause.On_ExitFunc = null;

		// Must precede StartCrusade and BattleStart; both iterate MyEntryInfo.Members, which is
		// empty until this call fills it.
		SetEntryData();
		StartCrusade();
		
		BattleStart();

		Transform t = NGUIScene.GetUIRoot().transform.Find("NameLabels");
		if (t)
			t.gameObject.SetActive(false);

		yield return null;
		TELSAVAN.Log("CRUSADEBATTLE ENTER!!!");
	}

	private void ActivateMembers(CActor[] members)
	{
		if (members == null) return;
		for (int i = 0; i < members.Length; i++)
		{
			if (members[i] != null)
				members[i].SetActive(true);
		}
	}

	private void SetEntryData()
	{
		CrusadeManager crusade = CrusadeManager.instance;

		CActor[] mem;
		CrusadeBattleTeaminfo party = CrusadeManager.MyBattleTeamInfo;
		CrusadeBattleTeaminfo super = CrusadeManager.RivalBattleTeamInfo;

		mem = party.group;

		// Copies the group array into a new list that references the same actors and keeps null
		// slots, so the player list keeps its positions and later loops skip the nulls.
		MyEntryInfo.Members = mem.Select(m => m).ToList();
		MyEntryInfo.Formation = party.formation;
		ActivateMembers(mem);
		// The party panel gets the raw array, including any null slots.
		pnlDungeonParty.InitData(mem);

		mem = super.group;
		// Rival members that are null or have Cru_HP of -1 are left out of the battle;
		// ActivateMembers below runs only over the members that take part.
		EnEntryInfo.Members = mem.Where(m => (m != null && m.Cru_HP != -1)).ToList();
		EnEntryInfo.Formation = super.formation;
		ActivateMembers(EnEntryInfo.Members.ToArray());
		// Leader skill stats are computed from the filtered rival list only.
		PopParty.UpdateLeaderSkillStat(EnEntryInfo.Members);
	}

	private void BattleStart()
	{
		m_CrusadeBattle = gameObject.AddComponent<CrusadeBattle>();
		// Registered before PrepareBattle so the battle can report its end to On_BattleEnd.
		m_CrusadeBattle.onBattleEndDelegator = On_BattleEnd;

		BattleManager.IsBattle = false;
		BattleManager.IsPlayerTurn = false;

		// Requires an object at path "Battle/Battle" in the loaded scene.
		m_BattleField = GameObject.Find("Battle/Battle").transform;
		m_CrusadeBattle.PrepareBattle(m_BattleField, MyEntryInfo, EnEntryInfo);

		// Runs after PrepareBattle, over both teams.
		SetCrusadeStat();

		PlayerControlManager.StartBattle();
	}

	/// <summary>
	/// Timeout while paused means the player left through the pause menu: stats are rolled back and
	/// a loss is sent without computing them. A real timeout zeroes the player HP, computes stats
	/// and sends a loss. Otherwise stats are computed and isWin is sent as given.
	/// </summary>
	private void On_BattleEnd(bool isWin)
	{
		if (BattleGroup.BattleTimeOut == true && DungeonPanel.IsBattlePause == true)	// 타임아웃인줄 알고, 이후 일시정지 - 나가기 이벤트
		{
			PauseExit_RollbackStat();
			CrusadeBattleEnd(false);
			return;
		}
		else if (BattleGroup.BattleTimeOut == true && DungeonPanel.IsBattlePause == false) // 실제 타임 아웃
		{
			TimeOutLose_MemberAllDie();
			CalcCrusadeStat();
			CrusadeBattleEnd(false);
			return;
		}
		
		CalcCrusadeStat();
		CrusadeBattleEnd(isWin);
	}

	private void CrusadeBattleEnd(bool r)
	{
		int crusadeId = (int)CrusadeManager.CruStage.CrusadeId;

		// bool.ToString sends "True" or "False".
		string result = r.ToString();
		string myTeam = CrusadeManager.MyBattleStatInfoToJsonString();
		string rivalTeam = CrusadeManager.RivalBattleStatInfoToJsonString();

		ClientNet.webServer.REQ_CrusadeEnd(crusadeId, result, myTeam, rivalTeam, ((rcode, data) =>
		{
			// Only a zero rcode continues; any other code leaves the scene as it is.
			if (rcode == 0)
			{
				QuestManager.updateSomeQuestFromSrv(data);
				QuestManager.updateQuestEvent("CrusadeClear", 1, "", null);

				// 보상 획득 메서드 호출
				CrusadeManager.Res_GetReward(r, data);

				QuestManager.updateSomeQuestFromSrv(data);

				StartCoroutine(On_CloseToPrevScene());
			}
		}));
	}

	private IEnumerator On_CloseToPrevScene()
	{
		// On_EndScene is passed as the callback that runs once the fade and level load complete.
		AutoFade.LoadLevelAdditive("Crusade", Color.black, On_EndScene);
		yield return null;
	}

	private void On_EndScene()
	{
		BattleManager.IsBattle = false;
		EndCrusade();
	}
	
	public void StartCrusade() /// 배틀 씬에 진입했을 때 호출하는 본함수
	{
		// VIP buffs are applied before each non-null player member is reset and prepared.
		PlayerHeros.SetVipBuffs();

		for (int i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].ResetDummys();
				MyEntryInfo.Members[i].DungeonPrepare();
			}
		}
	}
	
	public void EndCrusade()
	{
		// Rival actors stop their coroutines and are destroyed after a 4-second delay; their slots
		// are nulled, so a repeat call skips them.
		for (int i = 0; i < EnEntryInfo.Members.Count; i++)
		{
			if (EnEntryInfo.Members[i] != null)
			{
				EnEntryInfo.Members[i].StopAllCoroutines();
				Destroy(EnEntryInfo.Members[i].gameObject, 4.0f);
				EnEntryInfo.Members[i] = null;
			}
		}
		
		// Player actors are kept and only returned to their field stance.
		for (int i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].DungeonFinish();
				MyEntryInfo.Members[i].FieldStand();
			}
		}
	}

	private void CalcCrusadeStat() /// 배틀종료시 캐릭터의 데미지를 더하던, 회복량을 더하던 스텟을 계산하는 본함수
	{
		// Runs for the player team, then the rival team, skipping null slots in each.
		for (int i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].CalcCrusadeStat();
			}
		}

		for (int i = 0; i < EnEntryInfo.Members.Count; i++)
		{
			if (EnEntryInfo.Members[i] != null)
			{				
				EnEntryInfo.Members[i].CalcCrusadeStat();
			}
		}

	}
	
	private void SetCrusadeStat()
	{
		for (int i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].SetCrusadeStat();
			}
		}
		
		for (int i = 0; i < EnEntryInfo.Members.Count; i++)
		{
			if (EnEntryInfo.Members[i] != null)
			{
				EnEntryInfo.Members[i].SetCrusadeStat();
			}
		}
	}

	/// <summary>
	/// Restores each actor's crusade stats through Rollback_CruStat instead of computing them, so
	/// an exit from the pause menu records no damage or healing.
	/// </summary>
	private void PauseExit_RollbackStat()
	{
		for (int i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].Rollback_CruStat();
			}
		}
		
		for (int i = 0; i < EnEntryInfo.Members.Count; i++)
		{
			if (EnEntryInfo.Members[i] != null)
			{
				EnEntryInfo.Members[i].Rollback_CruStat();
			}
		}
	}

	/// <summary>
	/// Only player HP is zeroed, so the following CalcCrusadeStat sees every player member dead
	/// while the rival members keep their HP.
	/// </summary>
	private void TimeOutLose_MemberAllDie()
	{
		for (int i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].Status.HP = 0;
			}
		}
	}
}
