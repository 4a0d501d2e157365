using UnityEngine;

/// <summary>
/// Test run driven by chat cheat commands. It plays world dungeons by itself: enters a stage
/// through the world map's retry path, turns on auto battle and the boss auto-move, and from the
/// win panel retries into the next stage (or the same one, for a repeat count) until the last
/// stage, a loss or StopRun. It also holds the cheat super powers while they are switched on.
/// </summary>
public class TELSAVAN_TestBattleRun : MonoSingleton<TELSAVAN_TestBattleRun>
{
    /// <summary>Time scale while the Speed power is on.</summary>
    public static float superSpeed = 2f;
    static int superPowers;

    bool isRun;
    bool inStage;
    bool isSpeedUp;
    bool isLeaving;
    int group, field, grade, repeat;

    /// <summary>Returns whether the power is on after the switch.</summary>
    public static bool SwitchSuperPower(SuperPower power)
    {
        superPowers ^= 1 << (int)power;
        instance.enabled = true;
        return IsSuperPower(power);
    }

    public static bool IsSuperPower(SuperPower power)
    {
        return (superPowers & (1 << (int)power)) != 0;
    }

    /// <summary>
    /// stage is "group_field_grade". count 0 runs on through the following stages; a count above
    /// 0 plays this stage that many times.
    /// </summary>
    public void RuntoEndStart(string stage, int count)
    {
        string[] ids = stage.Split('_');
        group = int.Parse(ids[0]);
        field = ids.Length > 1 ? int.Parse(ids[1]) : 1;
        grade = ids.Length > 2 ? int.Parse(ids[2]) : 1;
        repeat = count;
        isRun = true;
        isLeaving = true;
        SetStage();
        AutoFade.LoadLevelAdditive("Worldmap", Color.black);
    }

    /// <summary>Runs on from the stage last played.</summary>
    public void AutoRun()
    {
        RuntoEndStart(ExtendPlayerPrefs.GetString("stage", "1_1_1"), 0);
    }

    public void StopRun()
    {
        isRun = false;
        if (DungeonPanel.g_Inst != null) DungeonPanel.g_Inst.AutoMoveOff();
    }

    void SetStage()
    {
        DungeonScene.ms_DungeonGroupID = group;
        DungeonScene.ms_DungeonSubID = field;
        DungeonScene.ms_DungeonGradeID = grade;
        WorldmapScene.ms_strDungeonType = "World";
        // The stage's field scene and tag, which picking the stage on the world map sets for a player.
        DungeonInfo info = WorldMapData.GetDungeonInfo(group, field);
        if (info != null)
        {
            WorldmapScene.m_SelectFieldScene = info.SceneName;
            RandomeTile.ms_SceneTag = info.Tag;
        }
        WorldmapScene.ms_retry = true;
        GameSetting.Battle_Auto = true;
        ExtendPlayerPrefs.SetBool("Battle_Auto", true);     // the battles read the saved choice
    }

    /// <summary>False when the run is over.</summary>
    bool NextStage()
    {
        if (repeat > 0) return --repeat > 0;
        if (++field > WorldmapScene.maxField)
        {
            field = 1;
            group++;
        }
        return group <= WorldmapScene.maxGroup && WorldMapData.GetDungeonInfo(group, field) != null;
    }

    void Update()
    {
        if (IsSuperPower(SuperPower.HP) && PlayerHeros.PlayMember != null)
        {
            foreach (CActor member in PlayerHeros.PlayMember)
            {
                // HP kept full, and the predicted HP that decides a death as a hit starts kept out of reach, as the
                // effect test's fighters keep theirs: a hit above a hero's whole HP doesn't kill it either.
                if (member != null && !member.Status.IsDie)
                {
                    member.Status.HP = member.Status.MaxHP;
                    member.Status.HP_t = 10000000;
                }
            }
        }
        if (IsSuperPower(SuperPower.Speed))
        {
            if (!DungeonPanel.IsBattlePause) Time.timeScale = superSpeed;
            isSpeedUp = true;
        }
        else if (isSpeedUp)
        {
            Time.timeScale = BattleManager.IsBattle ? GameSetting.Battle_Speed : 1f;
            isSpeedUp = false;
        }

        if (!isRun) return;
        // The world map's retry path opens the party popup: the run starts the stage from it.
        PopDungeonParty party = GameObject.FindObjectOfType<PopDungeonParty>();
        if (party != null && !AutoFade.isFading) party.OnClickEnter();
        if (DungeonScene.ms_Instance == null || DungeonPanel.g_Inst == null)
        {
            inStage = false;
            isLeaving = false;
            return;
        }
        if (isLeaving) return;
        if (!inStage)
        {
            if (BattleManager.IsBattle || PlayerHeros.Player == null) return;
            inStage = true;
            if (!DungeonPanel.IsBossAutoMove) DungeonPanel.g_Inst.OnClick_AutoMove();
            return;
        }
        // The boss's talk before its battle, touched through as a player does.
        ScenarioDlg talk = GameObject.FindObjectOfType<ScenarioDlg>();
        if (talk != null) talk.OnTouch();
        RewardPanel result = GameObject.FindObjectOfType<RewardPanel>();
        if (result == null || !result.IsOpen) return;
        if (result is LoseRewardPanel || !NextStage())
        {
            StopRun();
            return;
        }
        SetStage();
        // Leaving the stage through retry makes the world map enter the stage set above.
        isLeaving = true;
        result.OnRetry();
    }
}
