/*
 * Runs an arena fight between two lists of actors, with both sides attacking automatically.
 * PrepareBattle sets the shared battle state and resolves the formation anchors. It sorts each
 * side into a PlayerGroup and a MatchGroup that point at each other, places the actors, and then
 * starts a chain of coroutines: move into position, show the start panel, start the clock,
 * alternate turns. Each group's On_EndAttack goes to PlayerTurnEnd or MatchTurnEnd, which either
 * passes the turn or, on true, begins the end sequence. That sequence shows a win or lose panel,
 * releases the groups only on a win, and reports through onBattleEndDelegator, while Update runs
 * the shared countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ArenaBattle : BattleManager
{
    /// <summary>
    /// Set in Awake; the static CleanEndBattle dereferences it, so it works only after an
    /// ArenaBattle has woken.
    /// </summary>
    public static ArenaBattle instance;
    /// <summary>
    /// Stored by PrepareBattle and read by RegisterBattleGroup, ActivateBattleUI and
    /// ReleaseBattleGroup, so those must run after PrepareBattle has assigned both.
    /// </summary>
    private BattleEntryInfo MyEntryInfo;
    private BattleEntryInfo EnEntryInfo;
    
    private void Awake()
    {
        instance = this;
    }
    
    private void Update()
    {
        // isTimeCounting is true only from SEQ_StartBattle_Step3 until SEQ_EndBattle_Step1 or the
        // timeout below, so the clock runs only during turns.
        if (DungeonPanel.IsBattlePause || !isTimeCounting)
        {
            return;
        }
        BattleManager.BattleTimeCount -= Utils.UnscaledDeltaTime();
        // Clamping to zero and clearing isTimeCounting makes the timeout fire once; with 0.3 left
        // and a 0.5 step the count would reach -0.2 and is set to 0.
        if (BattleManager.BattleTimeCount <= 0f)
        {
            BattleGroup.BattleTimeOut = true;
            BattleManager.BattleTimeCount = 0f;
            isTimeCounting = false;
        }
    }
    
    /// <summary>
    /// The order matters: formations before SetBattleBatchDummy, dummies before the batch calls
    /// that read leftDummy/rightDummy, and groups registered before batches read battleMembers.
    /// </summary>
    public void PrepareBattle(Transform bfTransform, BattleEntryInfo myEntryInfo, BattleEntryInfo enEntryInfo)
    {
        // Components are added once and reused by later battles on the same GameObject; bgEffect
        // is static, so every BattleManager shares it.
        if (unscaledTime == null)
        {
            unscaledTime = base.gameObject.AddComponent<UnscaledTime>();
        }
        
        if (BattleManager.bgEffect == null)
        {
            BattleManager.bgEffect = base.gameObject.AddComponent<BackgroundEffect>();
        }
        BattleManager.bgEffect.Reset();

        BattleGroup.BattleTimeOut = false;
        BattleManager.IsBattle = true;
        // Overrides the base default of 60, so an arena fight lasts 150 seconds of countdown.
        BattleManager.BattleTimeCount = 150f;
        // Writes Time.timeScale, so the fight always starts at normal speed whatever speed was
        // left before.
        battleSpeed = 1f;
        battleField = bfTransform;
        battleField.gameObject.SetActive(true);
        
        MyEntryInfo = myEntryInfo;
        EnEntryInfo = enEntryInfo;
        MyFormation = MyEntryInfo.Formation;
        EnFormation = EnEntryInfo.Formation;
        
        // Reads MyFormation and EnFormation, which is why it follows their assignment.
        SetBattleBatchDummy();
        RegisterBattleGroup();
        ActivateBattleUI();

        PlayerBattleBatch();
        MonsterBattleBatch();
        
        // The rest of the start runs over several frames, so PrepareBattle returns before any
        // actor has moved.
        StartCoroutine(SEQ_StartBattle_Step2());
    }

    private IEnumerator OnBattleEnd(bool isWin)
    {
        // WaitForSeconds runs on scaled time, and speed is reset to 1 only when a delegate is
        // attached.
        yield return new WaitForSeconds(0.01f);
        TELSAVAN.Log("onBattleEndDelegator = " + isWin);
        if (onBattleEndDelegator != null)
        {
            battleSpeed = 1f;
            onBattleEndDelegator(isWin);
        }
    }

    private void On_EndBattleFade()
    {
        TELSAVAN.Log("On_EndBattleFade = " + playerGroup.battleResult);
        // On a win the enemy actors and groups are released before reporting; on a loss only the
        // result is reported and the groups stay in place.
        if (playerGroup.battleResult == BattleResult.Win)
        {
            CleanEndBattle();
            StartCoroutine(OnBattleEnd(true));
        }
        else
        {
            StartCoroutine(OnBattleEnd(false));
        }
    }

    public static void CleanEndBattle()
    {
        instance.ReleaseBattleGroup();
        BattleManager.IsBattle = false;
    }

    /// <summary>
    /// The auto and speed toggles go to the base handlers; On_AutoBattle returns early in an Arena
    /// scene, so auto cannot be turned off here.
    /// </summary>
    public void ActivateBattleUI()
    {
        var panel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
        panel.SetBattleUI(true, GameSetting.Battle_Auto, GameSetting.Battle_Speed, 
            On_AutoBattle, On_BattleSpeed);
        
        var partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        // The party panel is optional; without it only the dungeon panel changes.
        if (partyPanel != null)
        {
            partyPanel.SetMameberStatus(MyEntryInfo.Members.ToArray(), true);
        }
    }
    
    /// <summary>
    /// Mirrors ActivateBattleUI, detaching the handlers and restoring the party slots.
    /// </summary>
    private void DeactivateBattleUI()
    {
        var panel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
        panel.SetBattleUI(false, GameSetting.Battle_Auto, GameSetting.Battle_Speed, null, null);
        
        var partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.RestoreMameberStatus();
        }
    }
    
    private void CreateEnemyMonster()
    {
    }
    
    private void PreparePlayerMembers()
    {
    }
    
    private void FinishPlayerMembers()
    {
    }
    
    private void RegisterBattleGroup()
    {
        // When PlayMember is null nothing below runs, so the groups are neither created nor
        // refilled.
        if (PlayerHeros.PlayMember == null)
        {
            TELSAVAN.LogError("PlayerHeros.PlayMember is NULL");
            return;
        }

        if (playerGroup == null)
        {
            playerGroup = base.gameObject.AddComponent<PlayerGroup>();
        }
        
        if (matchGroup == null)
        {
            matchGroup = base.gameObject.AddComponent<MatchGroup>();
        }
            
        playerGroup.Init();
        matchGroup.Init();
        
        #region My
        // Drops nulls and sorts by ClsType, then by MaxHP descending, as MemberBattlePosInfo does;
        // two members of one class with 900 and 700 MaxHP take slots 0 and 1. A list longer than
        // battleMembers throws on the assignment.
        List<CActor> sortedMembers = (from m in MyEntryInfo.Members
           where m != null
           orderby m.Status.ClsType, m.Status.MaxHP descending
           select m).ToList();
        for (int i = 0; i < sortedMembers.Count; i++)
        {
            playerGroup.battleMembers[i] = sortedMembers[i];
        }
        
        playerGroup.Prepare();

        // Both sides are forced to auto, and each end-of-attack callback leads to the matching
        // turn-end coroutine.
        playerGroup.autoBattle = true;
        playerGroup.On_EndAttack = new System.Func<bool, IEnumerator>(PlayerTurnEnd);
        playerGroup.groupType = TurnGroup.Player;
        // Each group's matchGroup is the other group, making them opponents.
        playerGroup.matchGroup = matchGroup;
        playerGroup.formation = MyEntryInfo.Formation;
        #endregion
        
        #region Enemy
        List<CActor> enSortedMembers = (from m in EnEntryInfo.Members
           where m != null
           orderby m.Status.ClsType, m.Status.MaxHP descending
           select m).ToList();
        for (int j = 0; j < enSortedMembers.Count; j++)
        {
            // The additive effect is applied to the enemy side only, before it is stored.
            enSortedMembers[j].ApplyAdditiveEffect();
            matchGroup.battleMembers[j] = enSortedMembers[j];
        }
        
        matchGroup.Prepare();

        matchGroup.autoBattle = true;
        matchGroup.On_EndAttack = new System.Func<bool, IEnumerator>(MatchTurnEnd);
        matchGroup.groupType = TurnGroup.Match;
        matchGroup.matchGroup = playerGroup;
        matchGroup.formation = EnEntryInfo.Formation;
        #endregion

        // Runs after both groups are fully wired, since each refers to the other.
        playerGroup.SetGroupData();
        matchGroup.SetGroupData();
    }
    
    private void ReleaseBattleGroup()
    {
        // Only enemy actors are destroyed, after a 4 second delay, and their entries are nulled
        // inside the caller's BattleEntryInfo list.
        for (int i = 0; i < EnEntryInfo.Members.Count; i++)
        {
            if (EnEntryInfo.Members[i] != null)
            {
                EnEntryInfo.Members[i].StopAllCoroutines();
                Destroy(EnEntryInfo.Members[i].gameObject, 4f);
                EnEntryInfo.Members[i] = null;
            }
        }
        
        // Every object in the shared EtcObjects list is destroyed and the list emptied for the
        // next battle.
        for (int j = 0; j < BattleManager.EtcObjects.Count; j++)
        {
            Destroy(BattleManager.EtcObjects[j]);
        }
        
        BattleManager.EtcObjects.Clear();
        playerGroup.Finish(true);
        matchGroup.Finish(true);
    }
    
    private void PlayerBattleBatch()
    {
        // Slot index i follows the sorted order from RegisterBattleGroup; empty slots are skipped.
        for (int i = 0; i < playerGroup.battleMembers.Length; i++)
        {
            if (playerGroup.battleMembers[i] != null)
            {
                playerGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);
                playerGroup.battleMembers[i].BattleStand();
            }
        }
    }
    
    private void MonsterBattleBatch()
    {
        for (int i = 0; i < matchGroup.battleMembers.Length; i++)
        {
            if (matchGroup.battleMembers[i] != null)
            {
                matchGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);
                matchGroup.battleMembers[i].BattleStand();
                // Enemy actors keep no party slot, so they are not tied to the party panel.
                matchGroup.battleMembers[i].partySlot = null;
            }
        }
    }

    private IEnumerator SEQ_StartBattle_Step1()
    {
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator SEQ_StartBattle_Step2()
    {
        // Both groups then move, the loop polls every frame until both report turn-ready, and a
        // further 1.2 seconds pass before the start panel calls Step3.
        yield return new WaitForSeconds(0.2f);
        
        playerGroup.GoToBattlePos();
        matchGroup.GoToBattlePos();
        
        while (!(playerGroup.IsTurnReady() && matchGroup.IsTurnReady()))
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(1.2f);
        var panel = (BattleStart)NGUIScene.GetPanel("BattleStart");
        panel.Show(SEQ_StartBattle_Step3, null);
        yield break;
    }

    private IEnumerator SEQ_StartBattle_Step3()
    {
        // Waits one physics step before opening the party slots and starting the clock.
        yield return new WaitForFixedUpdate();
        DungeonParty partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.ActivateSlots();
        }
        isTimeCounting = true;
        
        // AutoStartPlayerTurn always gives the first turn to the player side.
        StartCoroutine(AutoStartPlayerTurn());
        yield break;
    }

    private IEnumerator SEQ_EndBattle_Step1()
    {
        // Auto, speed and the clock are reset before the result panel, so it appears at normal
        // speed with time frozen.
        autoBattle = false;
        battleSpeed = 1f;
        isTimeCounting = false;
        
        DungeonParty partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.DeactivateSlots();
        }
        
        DungeonPanel dungeonPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
        if (dungeonPanel.turnIndicate.activeSelf)
        {
            TELSAVAN.Log("Battle TurnIndicate is True");
        }
        dungeonPanel.turnIndicate.SetActive(false);
        dungeonPanel.isBattleUI = false;
        
        yield return new WaitForSeconds(0.1f);
        // The panel is chosen from playerGroup.battleResult, and either one calls Step2 when done.
        if (playerGroup.battleResult == BattleResult.Win)
        {
            var win = (ResultWin)NGUIScene.GetPanel("ResultWin");
            win.Show(SEQ_EndBattle_Step2);
        }
        else
        {
            var lose = (ResultLose)NGUIScene.GetPanel("ResultLose");
            lose.Show(SEQ_EndBattle_Step2);
        }
        yield break;
    }

    /// <summary>
    /// Ends both groups, then hands off to On_EndBattleFade for cleanup and reporting.
    /// </summary>
    private IEnumerator SEQ_EndBattle_Step2()
    {
        playerGroup.EndBattle();
        matchGroup.EndBattle();
        On_EndBattleFade();
        yield return null;
    }

    private IEnumerator AutoStartPlayerTurn()
    {
        playerGroup.StartBattle();
        matchGroup.StartBattle();
        // One frame passes between StartBattle and the first turn.
        yield return null;
        TurnStart(TurnGroup.Player);
        yield break;
    }

    private void TurnStart(TurnGroup turn)
    {
        if (turn == TurnGroup.Player)
        {
            StartCoroutine(PlayerTurnStart());
        }
        else
        {
            StartCoroutine(MatchTurnStart());
        }
    }

    private IEnumerator PlayerTurnStart()
    {
        // SEQ_StartTurn(0) finishes without waiting; the attack runs as its own coroutine, and
        // PlayerTurnEnd is registered as this group's On_EndAttack.
        playerGroup.StartTurn();
        yield return StartCoroutine(SEQ_StartTurn(0f));
        TELSAVAN.Log("Player TURN START");
        StartCoroutine(playerGroup.StartAttack());
        yield break;
    }
    
    private IEnumerator PlayerTurnEnd(bool isResult)
    {
        playerGroup.EndTurn();
        yield return StartCoroutine(SEQ_EndTurn(0f));
        TELSAVAN.Log("Player TURN END");
        // true ends the battle; false passes the turn to the match side, so turns alternate
        // Player, Match, Player.
        if (isResult)
        {
            StartCoroutine(SEQ_EndBattle_Step1());
        }
        else
        {
            TurnStart(TurnGroup.Match);
        }

        yield break;
    }
    
    private IEnumerator MatchTurnStart()
    {
        // Mirror of PlayerTurnStart, with MatchTurnEnd as this group's On_EndAttack.
        matchGroup.StartTurn();
        yield return StartCoroutine(SEQ_StartTurn(0f));
        TELSAVAN.Log("Match TURN START");
        StartCoroutine(matchGroup.StartAttack());
        yield break;
    }

    private IEnumerator MatchTurnEnd(bool isResult)
    {
        matchGroup.EndTurn();
        yield return StartCoroutine(SEQ_EndTurn(0f));
        TELSAVAN.Log("Match TURN END");
        // true ends the battle; otherwise the turn goes back to the player side.
        if (isResult)
        {
            StartCoroutine(SEQ_EndBattle_Step1());
            yield break;
        }
        else
        {
            TurnStart(TurnGroup.Player);
        }

        yield break;
    }

    private IEnumerator SEQ_StartTurn(float delayTime)
    {
        // A delay of 0 or less completes in the same frame without yielding.
        if (delayTime > 0f)
        {
            yield return new WaitForSeconds(delayTime);
        }
        yield break;
    }
    
    private IEnumerator SEQ_EndTurn(float delayTime)
    {
        if (delayTime > 0f)
        {
            yield return new WaitForSeconds(delayTime);
        }
        yield break;
    }
}
