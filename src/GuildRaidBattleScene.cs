/*
 * Runs one guild raid boss fight. Awake sets up settings, the screen, the UI and the network, then
 * waits each frame until ResourceDB reports its assets loaded before it builds the scene.
 * InitScene creates the dungeon panels and the boss gauge. It copies both teams from
 * GuildRaidManager into two BattleEntryInfo objects, prepares the player's members, and adds a
 * GuildRaidBattle component that calls On_BattleEnd when the fight is over. The end path sends the
 * damage to the server, shows the result popup, fades to the Lobby and only then finishes each
 * member's dungeon state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GuildRaidBattleScene : MonoBehaviour
{
    private DungeonPanel pnlDungeon;
    private DungeonParty pnlDungeonParty;

    /// <summary>
    /// These are filled by SetEntryData and passed to PrepareBattle. StartGuildRaid and
    /// EndGuildRaid loop over MyEntryInfo.Members, so they need SetEntryData to have run first.
    /// </summary>
    private BattleEntryInfo MyEntryInfo = new BattleEntryInfo();
    private BattleEntryInfo EnEntryInfo = new BattleEntryInfo();

    private Transform m_BattleField;
    private GuildRaidBattle m_GuildRaidBattle;
    private GuildRaidBossGauge m_BossGauge;
    private PopGuildRaidResult m_PopResult; 

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever this scene is not alive.
    /// </summary>
    public static GuildRaidBattleScene instance;



    private void Awake()
    {
        instance = this;

        GameSetting.Init();
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        ClientNet.InitNet();

        StartCoroutine(WaitForAssetDownload());

        AnalyticsManager.Get().SendView("GuildRaidBattleScene");
    }

    private void OnDestroy()
    {
        instance = null;

        Label_HITPool.Clear();
        PlayerControlManager.Resume();
    }

    /// <summary>
    /// Checks once per frame until the assets are loaded, then starts InitScene once and ends.
    /// </summary>
    IEnumerator WaitForAssetDownload()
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

    IEnumerator InitScene()
    {
        // background effect
        BackgroundEffect bgEffect = gameObject.AddComponent<BackgroundEffect>();
        bgEffect.Reset();

        // The component exists only long enough for Reset to run; Destroy removes it at the end of
        // the frame.
        Destroy(bgEffect);

        AudioLive.PlayBgMusic("bgm_InfiniteBattle_Intro", "bgm_InfiniteBattle");

        pnlDungeon = DungeonPanel.Create();
        pnlDungeon.gameObject.SetActive(true);

        pnlDungeonParty = DungeonParty.Create();
        pnlDungeonParty.gameObject.SetActive(true);

        NGUIScene.ResetNGUI();

        var t = NGUIScene.GetUIRoot().transform.Find("NameLabels");
        if (t)
        {
            t.gameObject.SetActive(false);
        }

        var go = GameObject.Find("BossBattle");
        if (go)
        {
            AssetBundleManager.RefreshShader(go);
        }

        // The gauge has to exist before SetEntryData, which passes it the rival team's first
        // member.
        m_BossGauge = GuildRaidBossGauge.Create();

        // This fills both entry infos, which StartGuildRaid and BattleStart read, so it has to run
        // before them.
        SetEntryData();

        StartGuildRaid();
        BattleStart();

        // Clears any exit callback that the pause popup still holds.
        PopBattlePause.On_ExitFunc = null;

        TELSAVAN.Log("GUILDRAIDBATTLE ENTER!!!");

        yield return null;
    }

    void ActivateMembers(CActor[] members)
    {
        if (members == null)
        {
            return;
        }

        for (int i = 0; i < members.Length; i++)
        {
            if (members[i] != null)
            {
                members[i].SetActive(true);
            }
        }
    }

    void SetEntryData()
    {
        var mgr = MonoSingleton<GuildRaidManager>.instance;

        CActor[] members;

        var myTeam = GuildRaidManager.MyBattleTeamInfo;
        var enTeam = GuildRaidManager.RivalBattleTeamInfo;

        members = myTeam.group;
        // Select with an identity projection copies the group array into a new list and keeps null
        // slots where they were.
        MyEntryInfo.Members = members.Select((m, i) => m).ToList();
        MyEntryInfo.Formation = myTeam.formation;

        ActivateMembers(members);

        pnlDungeonParty.InitData(members);

        members = enTeam.group;
        EnEntryInfo.Members = members.Select((m, i) => m).ToList();
        EnEntryInfo.Formation = enTeam.formation;

        ActivateMembers(members);

        // The gauge tracks slot 0 of the rival team; an empty rival group throws here.
        m_BossGauge.SetData(EnEntryInfo.Members[0]);
    }

    void BattleStart()
    {
        m_GuildRaidBattle = gameObject.AddComponent<GuildRaidBattle>();
        // GuildRaidBattle reports the win flag through this delegate when the fight finishes.
        m_GuildRaidBattle.onBattleEndDelegator = On_BattleEnd;

        BattleManager.IsBattle = false;
        BattleManager.IsPlayerTurn = false;

        // If no object is found at this path, reading transform throws a NullReferenceException.
        m_BattleField = GameObject.Find("BossBattle/BossBattle").transform;

        m_GuildRaidBattle.PrepareBattle(m_BattleField, MyEntryInfo, EnEntryInfo);

        // input for controll the players
        PlayerControlManager.StartBattle();
    }

    void On_BattleEnd(bool isWin)
    {
        TELSAVAN.Log("Result = " + isWin);

        // Both branches report to the server; only an end without a timeout also counts a
        // RaidClear quest event, whatever isWin is.
        if (BattleGroup.BattleTimeOut)
        {
            TELSAVAN.Log("Battle TimeOut");

            GuildRaidEnd();
        }
        else
        {
            TELSAVAN.Log("Battle End");

            GuildRaidEnd();

            // Quest
            QuestManager.updateQuestEvent("RaidClear", 1, string.Empty, null);
        }
    }

    void GuildRaidEnd()
    {
        // Sends the raid id, the damage as a string and RandomStr. On rcode 0 it hides the battle
        // UI and opens the result popup, whose close callback leads back to the Lobby. Any other
        // rcode does nothing here.
        ClientNet.webServer.REQ_GuildRaidEnd(
            GuildRaidManager.RaidId,
            GuildRaidManager.BattleDamage.ToString(),
            GuildRaidManager.RandomStr,
            delegate (int rcode, JSONObject data)
            {
                if (rcode == 0)
                {
                    pnlDungeon.gameObject.SetActive(false);
                    pnlDungeonParty.gameObject.SetActive(false);
                    m_BossGauge.gameObject.SetActive(false);

                    m_PopResult = PopGuildRaidResult.Create();
                    m_PopResult.SetData(data, On_CloseToPrevScene);
                }
            }
        );
    }

    void On_CloseToPrevScene()
    {
        // Heroes leave battle with a full HP refuel before the lobby load starts.
        PlayerHeros.EndBattle(RefuelHP.Full, false);

        AutoFade.isWasLoadedToFadeOut = true;
        AutoFade.LoadLevel("Lobby", 0, 0.6f, 0.6f, Color.black, On_EndScene);
    }

    void On_EndScene()
    {
        BattleManager.IsBattle = false;

        // On_EndScene is the completion callback of the Lobby load, so members leave dungeon mode
        // only after the fade.
        EndGuildRaid();
    }

    public void StartGuildRaid()
    {
        // VIP buffs are applied before each non-null member resets its dummies and prepares for
        // the dungeon.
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

    public void EndGuildRaid()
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
