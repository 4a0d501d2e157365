/*
 * Runs a labyrinth as a chain of stages taken from a static queue of LabyrinthMonsterInfo.
 * InitScene prepares the heroes and panels and starts the first stage. It then preloads every
 * skill effect used by the party and by the monsters left in the queue. Each win moves to the next
 * stage, and a win after the boss stage reports the turn count to the server and shows the reward
 * panel. A loss, a failed report or closing the reward panel all fade back to "Labyrinth" and end
 * in On_EndScene. The static score fields and Labyrinth_Random_String are read later by
 * LabyrinthScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// One stage of enemies. When IsBossBattle is set, BossId is preloaded with the rest of the stage's
/// monsters.
/// </summary>
public class LabyrinthMonsterInfo
{
    public int Index = 0;
    public bool IsBossBattle = false;
    public string BossId;
    public float BossScale;

    public List<MonsterData> MonsterList = new List<MonsterData>();
}

public class LabyrinthBattleScene : Scene
{
    private DungeonPanel pnlDungeon;
    private DungeonParty pnlDungeonParty;
    private LabyrinthReward pnlReward;

    public static int TotalTurnCount = 0;
    public static bool IsBattle = false;
    public static bool IsPlayerDie = false;

    private Transform m_BattleField;
    private LabyrinthBattle m_LabyrinthBattle;

    /// <summary>
    /// FristBattleStart and On_NextBattle each dequeue one stage. EffectPreloading walks the stages
    /// still queued without removing them.
    /// </summary>
    public static Queue<LabyrinthMonsterInfo> LabyrinthMonsters = new Queue<LabyrinthMonsterInfo>();
    private LabyrinthMonsterInfo monsterInfo;

    public static int Labyrinth_Id = 0;
    public static bool Labyrinth_NewScore = false;
    public static int Labyrinth_Score = 0;
    public static string Labyrinth_Random_String = string.Empty;

    /// <summary>
    /// Updated from each stage dequeued in On_NextBattle. On_BattleEnd sends a win to the reward
    /// path when it is set.
    /// </summary>
    private bool isLastBattle = false;

    public static LabyrinthBattleScene Instance = null;

    private void Awake()
    {
        Instance = this;

        GameSetting.Init();
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        ClientNet.InitNet();

        // InitScene starts at once here, without checking ResourceDB.
        StartCoroutine(InitScene());

        AnalyticsManager.Get().SendView("LabyrinthBattleScene");
    }

    void Update()
    {
    }

    private void OnDestroy()
    {
        Label_HITPool.Clear();
        PlayerControlManager.Resume();
    }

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
        BackgroundEffect bgEffect = this.gameObject.AddComponent<BackgroundEffect>();
        bgEffect.Reset();

        // The component exists only long enough for Reset to run; Destroy removes it at the end of
        // the frame.
        Destroy(bgEffect);

        AudioLive.PlayBgMusic("bgm_InfiniteBattle_Intro", "bgm_InfiniteBattle");

        PlayerHeros.Prepare();
        PlayerHeros.StartBattle();

        pnlDungeon = DungeonPanel.Create();
        pnlDungeon.gameObject.SetActive(true);

        pnlDungeonParty = DungeonParty.Create();
        pnlDungeonParty.gameObject.SetActive(true);
        pnlDungeonParty.InitData(PlayerHeros.PlayMember);

        pnlReward = LabyrinthReward.Create();
        // The reward panel is created now but stays closed until On_GetReward opens it.
        pnlReward.Close();

        NGUIScene.ResetNGUI();

        GameObject go = GameObject.Find("Battle");
        if (go)
        {
            AssetBundleManager.RefreshShader(go);
        }

        PopBattlePause.On_ExitFunc = null;

        // This dequeues the first stage, so the preloading started next only sees the stages after
        // it.
        FristBattleStart();

        // effect preloading : 반드시 여기에 호출해야함
        StartCoroutine(EffectPreloading());

        // Waits one frame before hiding the name labels, starting the labyrinth and showing the
        // potion count.
        yield return null;

        var t = NGUIScene.GetUIRoot().transform.Find("NameLabels");
        if (t)
        {
            t.gameObject.SetActive(false);
        }

        PlayerHeros.StartLabyrinth();

        pnlDungeon.SetPotion(PlayerHeros.CurPotion);

        TELSAVAN.Log("LABYRINTHBATTLE ENTER!!!");
    }

    /// <summary>
    /// Collects effect names from the members' non-passive skills, and from the attack skill and
    /// non-passive skills of each distinct monster or boss id still queued. Each effect is then
    /// spawned once in front of the camera, held for 0.02 s and destroyed. effectList is not
    /// deduplicated, so a shared effect spawns once per use. For example, 50 spawned effects take
    /// about one second.
    /// </summary>
    IEnumerator EffectPreloading()
    {
        if (PlayerHeros.PlayMember == null)
        {
            yield break;
        }

        // members
        List<string> effectList = new List<string>();

        List<CActor> members = PlayerHeros.PlayMember.Where((m, i) => m != null).ToList();

        ActiveSkillInfo info;

        foreach (var m in members)
        {
            foreach (var s in m.SkillItems)
            {
                if (s.SkillType != "Passive")
                {
                    info = ActiveSkillData.GetData(s.Id);
                    if (info != null)
                    {
                        AddEffectList(effectList, info);
                    }
                }
            }
        }

        List<string> monsterList = new List<string>();

        foreach (var monsterInfo in LabyrinthMonsters)
        {
            foreach (var monster in monsterInfo.MonsterList)
            {
                monsterList.Add(monster.Id);
            }

            if (monsterInfo.IsBossBattle)
            {
                monsterList.Add(monsterInfo.BossId);
            }
        }

        // Removing repeated ids means each monster's data is looked up only once.
        monsterList = monsterList.Distinct().ToList();

        for (int i = 0; i < monsterList.Count; i++)
        {
            MonsterEnemyInfo em = MonsterEnemyData.GetData(monsterList[i]);

            if (em == null)
            {
                TELSAVAN.LogError("MonsterEnemyInfo is null = " + monsterList[i]);
                continue;
            }
            info = ActiveSkillData.GetData(em.AttackID);
            if (info != null)
            {
                AddEffectList(effectList, info);
            }

            foreach (var s in em.SkillList)
            {
                if (s.SkillType != "Passive")
                {
                    info = ActiveSkillData.GetData(s.Id);
                    if (info != null)
                    {
                        AddEffectList(effectList, info);
                    }
                }
            }
        }

        // ready cameras
        GameObject fcamera = PlayerControlManager.CurCamera;
        // Falls back to the main camera and logs a warning.
        if (fcamera == null)
        {
            fcamera = Camera.main.gameObject;

            TELSAVAN.LogWarning("curcamera is null");
        }

        // Effects spawn 30 units along the camera's forward axis.
        Vector3 pos = fcamera.gameObject.transform.position + (fcamera.gameObject.transform.forward * 30f);

        // main effect load (발견된 모든 effects)
        for (int i = 0; i < effectList.Count; i++)
        {
            if (!string.IsNullOrEmpty(effectList[i]))
            {
                GameObject go = ResourceDB.GetInstance(effectList[i], pos, Quaternion.identity);

                if (go != null)
                {
                    // The wait and Destroy run only for effects that actually spawned.
                    yield return new WaitForSeconds(0.02f);
                    Destroy(go);
                }
            }
        }
    }

    /// <summary>
    /// Appends every non-empty Effect name from every key of the skill. A null KeyList adds
    /// nothing.
    /// </summary>
    void AddEffectList(List<string> effectList, ActiveSkillInfo info)
    {
        if (info.KeyList == null)
        {
            return;
        }

        for (int a = 0; a < info.KeyList.Count; a++)
        {
            for (int b = 0; b < info.KeyList[a].KeyEffectList.Count; b++)
            {
                var name = info.KeyList[a].KeyEffectList[b].Effect;

                if (!string.IsNullOrEmpty(name))
                {
                    effectList.Add(name);
                }
            }
        }
    }

    void FristBattleStart()
    {
        TotalTurnCount = 0;

        m_LabyrinthBattle = gameObject.AddComponent<LabyrinthBattle>();
        m_LabyrinthBattle.onBattleEndDelegator = On_BattleEnd;

        BattleManager.IsBattle = false;
        BattleManager.IsPlayerTurn = false;

        // Counts stages before the first dequeue. For example, 5 queued stages show as stage 1 of
        // 5.
        pnlDungeon.SetBattleStage(1, LabyrinthMonsters.Count);

        m_BattleField = GameObject.Find("Battle/Battle").transform;

        // Dequeue throws InvalidOperationException when the queue is empty.
        monsterInfo = LabyrinthMonsters.Dequeue();

        m_LabyrinthBattle.PrepareBattle(m_BattleField, monsterInfo);

        // input for controll the players
        PlayerControlManager.StartBattle();
    }

    /// <summary>
    /// Every exit path ends here through the fade callback (loss, failed clear report, closed
    /// reward), so IsPlayerDie is set true in each case.
    /// </summary>
    void On_EndScene()
    {
        BattleManager.IsBattle = false;
        IsBattle = false;
        IsPlayerDie = true;

        PlayerHeros.EndBattle(RefuelHP.Full, true);
        PlayerHeros.EndLabyrinth();
    }

    void On_BattleEnd(bool isWin)
    {
        if (isWin)
        {
            if (!isLastBattle)
            {
                StartCoroutine(On_NextBattle());
            }
            else
            {
                StartCoroutine(On_ClearReward());
            }
        }
        else
        {
            StartCoroutine(On_LoseClose());
        }
    }

    /// <summary>
    /// The overload without parameters treats the end of the fight as a loss.
    /// </summary>
    void On_BattleEnd()
    {
        On_BattleEnd(false);
    }

    IEnumerator On_NextBattle()
    {
        // Heroes are reset for the next stage before it is dequeued; an empty queue throws at
        // Dequeue.
        PlayerHeros.PrepareBattleStage();

        monsterInfo = LabyrinthMonsters.Dequeue();
        isLastBattle = monsterInfo.IsBossBattle;

        m_LabyrinthBattle.PrepareBattle(m_BattleField, monsterInfo);

        pnlDungeon.NextBattleStage();

        yield return null;
    }

    IEnumerator On_ClearReward()
    {
        // Restores normal time speed before the clear sequence.
        Time.timeScale = 1;

        pnlDungeon.gameObject.SetActive(false);
        pnlDungeonParty.gameObject.SetActive(false);

        LabyrinthBattle.CleanEndBattle();

        yield return new WaitForSeconds(0.5f);

        // Waits for the clear coroutine to finish before the turn count and random string are
        // sent.
        yield return StartCoroutine(PlayerControlManager.Battle_LabyrinthClear(null));

        ClientNet.webServer.REQ_LabyrinthEnd(TotalTurnCount, Labyrinth_Random_String, On_GetReward);
    }

    IEnumerator On_LoseClose()
    {
        LabyrinthBattle.CleanEndBattle();

        yield return new WaitForSeconds(1f);

        AutoFade.LoadLevelAdditive("Labyrinth", Color.black, On_EndScene);
    }

    /// <summary>
    /// On failure no popup opens and the scene returns to the labyrinth without granting the clear.
    /// </summary>
    void On_GetReward(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            // The score fields are stored in statics for LabyrinthScene; labyrinth_id is only
            // logged.
            int labyrinth_id = (int)data["labyrinth_id"].n;
            Labyrinth_NewScore = data["new_score"].b;
            Labyrinth_Score = (int)data["score"].n;

            TELSAVAN.Log("LABYRINTH_END = " + labyrinth_id + " - " + Labyrinth_NewScore + " - " + Labyrinth_Score);

            pnlReward.Open();
            pnlReward.InitData(Labyrinth_NewScore, Labyrinth_Score, On_ClearClose);
        }
        else if (data != null)
        {
            TELSAVAN.Log("clear failed! = " + data.ToString());
            AutoFade.LoadLevelAdditive("Labyrinth", Color.black, On_EndScene);
        }
        else
        {
            TELSAVAN.Log("clear failed! = ????");
            AutoFade.LoadLevelAdditive("Labyrinth", Color.black, On_EndScene);
        }
    }

    void On_ClearClose()
    {
        // LabyrinthScene.On_EndInitData reads this "Clear" marker to grant the clear progress.
        Labyrinth_Random_String = "Clear";

        AutoFade.LoadLevelAdditive("Labyrinth", Color.black, On_EndScene);
    }
}
