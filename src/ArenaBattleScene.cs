/*
 * Runs one arena fight scene. Awake sets up settings, resolution, UI and networking, then starts
 * InitScene, which builds the dungeon panels and copies the player's attack team and the selected
 * rival team out of ArenaManager. InitScene then prepares the player's actors and hands both
 * entries to an ArenaBattle component. When that component reports the end, the result goes to the
 * server. Only after a successful reply is the Arena scene loaded with a fade, after which the
 * player's actors are taken out of dungeon mode.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class ArenaBattleScene : MonoBehaviour
{
    DungeonPanel pnlDungeon;
    DungeonParty pnlDungeonParty;
    Transform m_BattleField;
    ArenaBattle m_ArenaBattle;
    public static ArenaBattleScene instance;

    /// <summary>
    /// Team entries are filled by SetEntryData and then read by StartArena, BattleStart and
    /// EndArena, so they stay empty until InitScene runs.
    /// </summary>
    BattleEntryInfo MyEntryInfo = new BattleEntryInfo();
    BattleEntryInfo EnEntryInfo = new BattleEntryInfo();

    void Awake()
    {
        instance = this;

        // 게임 세팅 및 초기화.
        GameSetting.Init();
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        ClientNet.InitNet();
        StartCoroutine(InitScene());
        AnalyticsManager.Get().SendView("ArenaBattleScene");
    }

    void OnDestroy()
    {
        Label_HITPool.Clear();
        PlayerControlManager.Resume(); // 배틀에서 나가도 컨트롤매니저 suspendCount가 0이 되도록(우선 광고보고 보상 정리)
    }

    IEnumerator WaitForAssetDownload()
    {
        while(true)
        {
            if(ResourceDB.IsLoadedAssets)
            {
                StartCoroutine(InitScene());
                break;
            }
            yield return null;
        }
    }

	IEnumerator InitScene()
	{
		// 화면 BG효과 제거.

        BackgroundEffect bgEffect = gameObject.AddComponent<BackgroundEffect>();
        bgEffect.Reset();
        Destroy(bgEffect);

        AudioLive.PlayBgMusic("bgm_InfiniteBattle_Intro", "bgm_InfiniteBattle");

        pnlDungeon = DungeonPanel.Create();
        pnlDungeon.gameObject.SetActive(true);

        // The party panel has to exist before SetEntryData, which passes the player's actors to
        // its InitData.
        pnlDungeonParty = DungeonParty.Create();
        pnlDungeonParty.gameObject.SetActive(true);

        NGUIScene.ResetNGUI();

        // Apply Shader.
        GameObject go = GameObject.Find("Battle");

        if (go)
        {
            AssetBundleManager.RefreshShader(go);
        }

        // 팝업 나가기 콜벡 제거.
        PopBattlePause.On_ExitFunc = null;

        // Must run before StartArena and BattleStart: both read MyEntryInfo, and BattleStart
        // passes both entries to the battle.
        SetEntryData();

        StartArena();
        BattleStart();

        Transform tr = NGUIScene.GetUIRoot().transform.Find("NameLabels");
        if (tr)
        {
            tr.gameObject.SetActive(false);
        }

        yield return null; // wait for next frame, till pvp stage is loaded

        TELSAVAN.Log("ARENABATTLE ENTER!!!");
    }

    private void SetEntryData()
    {
        var mgr = MonoSingleton<ArenaManager>.instance;

        CActor[] _actor;
        var MyAttackTeamInfo = mgr.MyAttackTeamInfo;
        // The rival is picked by SelectIndex, which must be a valid index into RivalTeamInfos.
        var EnemyInfo = mgr.RivalTeamInfos[mgr.SelectIndex];

        _actor = MyAttackTeamInfo.group;
        // Select copies the array into a new list, but the list holds the same actor objects, so
        // StartArena and EndArena change the team's actors themselves.
        MyEntryInfo.Members = _actor.Select(m => m).ToList();
        MyEntryInfo.Formation = MyAttackTeamInfo.formation;

        pnlDungeonParty.InitData(_actor);

        _actor = EnemyInfo.group;
        EnEntryInfo.Members = _actor.Select(m => m).ToList();
        EnEntryInfo.Formation = EnemyInfo.formation;

        PopParty.UpdateLeaderSkillStat(EnEntryInfo.Members);
    }

    private void BattleStart()
    {
        m_ArenaBattle = gameObject.AddComponent<ArenaBattle>();
        // Battle end is routed back here through this delegate, which is set before PrepareBattle.
        m_ArenaBattle.onBattleEndDelegator = On_BattleEnd;

        BattleManager.IsBattle = false;
        BattleManager.IsPlayerTurn = false;

        m_BattleField = GameObject.Find("Battle/Battle").transform;
        m_ArenaBattle.PrepareBattle(m_BattleField, MyEntryInfo, EnEntryInfo);

        PlayerControlManager.StartBattle();
    }

    private void On_BattleEnd(bool isWin)
    {
        // Nothing follows a non-zero rcode: quests are not updated and the scene is not left.
        ClientNet.webServer.REQ_ArenaEnd(isWin, delegate (int rcode, JSONObject data)
        {
            if (rcode == 0)
            {
                QuestManager.updateSomeQuestFromSrv(data);

                QuestManager.updateQuestEvent("ArenaClear");

                // A loss still counts toward the ArenaClear quest event, but only a win is passed
                // on to ArenaManager.
                if (isWin)
                {
                    MonoSingleton<ArenaManager>.instance.Res_ArenaEnd(rcode, data);
                }

                StartCoroutine(On_CloseToPrevScene());
            }
        });
    }

    private void On_BattleEnd()
    {
        On_BattleEnd(false);
    }

    private IEnumerator On_CloseToPrevScene()
    {
        // On_EndScene is the callback given to the fade load, so the actors are finished only when
        // the Arena scene load reaches it.
        AutoFade.LoadLevelAdditive("Arena", Color.black, On_EndScene);
        yield return null;
    }

    private void On_EndScene()
    {
        BattleManager.IsBattle = false;
        EndArena();
    }

    public void StartArena()
    {
        PlayerHeros.SetVipBuffs();

        // Null slots in the team are skipped here and in EndArena.
        for (int i = 0; i < MyEntryInfo.Members.Count; i++)
	    {
            if (MyEntryInfo.Members[i] != null)
	        {
                MyEntryInfo.Members[i].ResetDummys();
		        MyEntryInfo.Members[i].DungeonPrepare();
	        }
	    }
    }

    public void EndArena()
    {
        for (int i = 0; i < MyEntryInfo.Members.Count; i++)
        {
            if (MyEntryInfo.Members[i] != null)
            {
                MyEntryInfo.Members[i].DungeonFinish();
                MyEntryInfo.Members[i].FieldStand();
            }
        }
    }
}
