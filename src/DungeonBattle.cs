/*
 * Runs a dungeon encounter as a Unity component. PrepareBattle builds enemy actors from
 * MonsterData, registers the player and monster groups, places their members and shows the battle
 * UI. It then may play a boss scenario before the start sequence. The start coroutines move both
 * groups into position, zoom the battle camera, wait until both groups are turn ready, show the
 * BattleStart panel, spawn leader-skill effects and begin alternating turns. Each group's
 * On_EndAttack callback either passes the turn to the other group or starts the end sequence,
 * which shows result panels and, on a win, fades out and releases the battle. State is shared
 * through the static instance and inherited fields such as IsBattle, playerGroup and monsterGroup,
 * so PrepareBattle must run before ContinueBattle or RetryBattle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

public class DungeonBattle : BattleManager
{
    #region Variables
	/// <summary>
	/// Player transform captured in PreparePlayerMembers and written back in FinishPlayerMembers,
	/// so after a win the player stands where the fight began.
	/// </summary>
	private Vector3 originPosition;
	private Quaternion originRotation;
    /// <summary>
    /// Set by each PrepareBattle call; decides whether a scenario may run at start and whether a
    /// win shows the ResultWin panel before the end step.
    /// </summary>
    private bool m_IsBossBattle = false;

    /// <summary>
    /// Assigned in Awake; the static CleanEndBattle works through it, so a DungeonBattle must have
    /// run Awake before that call.
    /// </summary>
    public static DungeonBattle instance;
    /// <summary>
    /// Parent object for every created enemy actor; made once and reused by later battles.
    /// </summary>
    private GameObject battleMon;

    /// <summary>
    /// True from PrepareBattle until the camera zoom ends; SEQ_StartBattle_Step2 zooms only while
    /// it is true, so a RetryBattle after a finished zoom skips it, while ContinueBattle after a
    /// scenario still zooms.
    /// </summary>
    private bool      isStartSeq;
    /// <summary>
    /// Tween target whose x position is copied into the camera's orthographic size.
    /// </summary>
    private GameObject dummyObj;
    #endregion
	private void Awake()
	{
        instance = this;
	}
	
	#region Battle Prepare
	public void PrepareBattle(Transform bfTransform, bool isBoss, List<MonsterData> monsters)
	{
		// Components are added only when missing, so repeated battles on the same object reuse
		// them.
		if (unscaledTime == null)
		{
			unscaledTime = gameObject.AddComponent<UnscaledTime>();
		}
		
		if (bgEffect == null)
		{
            bgEffect = gameObject.AddComponent<BackgroundEffect>();	
        }
        bgEffect.Reset();

        // Auto and speed settings are read from saved prefs on every battle, defaulting to off and
        // 1.0.
        GameSetting.Battle_Auto = ExtendPlayerPrefs.GetBool("Battle_Auto", false);
        GameSetting.Battle_Speed = ExtendPlayerPrefs.GetFloat("Battle_Speed", 1.0f);

        BattleGroup.BattleTimeOut = false;
		IsTurnPrgs = false;
        IsTurnStep = false;
		WaitForEndComplete = false;
		IsBattle = true;
        // The working speed always restarts at 1 here; the saved Battle_Speed is only handed to
        // the UI.
        battleSpeed = 1.0f;

        m_IsBossBattle = isBoss;
			
		battleField = bfTransform;
		battleField.gameObject.SetActive(true);
		
		MyFormation = PlayerHeros.Formation;
		EnFormation = FormationType.Normal;
		
		SetBattleBatchDummy();
		
        // Order matters: enemies must exist before RegisterBattleGroup sorts them into
        // monsterGroup, and both groups must be registered before the batch calls read
        // battleMembers.
        CreateEnemyMonster(monsters);
		PreparePlayerMembers();
		RegisterBattleGroup();

		PlayerBattleBatch();
		MonsterBattleBatch();
		
		ActivateBattleUI();

        isStartSeq = true;

        Camera camera = PlayerControlManager.BattleCamera.GetComponent<Camera>();

        // Starts zoomed out at 7; SEQ_StartBattle_OrthoSize later eases it to 4.5.
        camera.orthographicSize = 7.0f;

        // A scenario is tried only for an uncleared boss; when StartScenario returns false the
        // start sequence runs now, otherwise nothing continues until ContinueBattle is called.
        if (!RandomeTile.ms_isCleard && m_IsBossBattle)
        {
            bool startResult = ScenarioDlg.Create().StartScenario(string.Format("{0}_{1}_{2}", DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID));

            if (startResult == false)
            {
                StartCoroutine(SEQ_StartBattle_Step2());
            }
        }
        else
        {
            StartCoroutine(SEQ_StartBattle_Step2());
        }
	}
    /// <summary>
    /// Scenario 끝난 후, 이후 처리.
    /// </summary>
    public void ContinueBattle()
    {
        StartCoroutine(SEQ_StartBattle_Step2());
    }

    /// <summary>
    /// With retry the same monster actors are kept: their flags are reset instead of recreating
    /// them, the party is refueled to full and re-entered, and the start sequence runs again. With
    /// retry false the party is only refueled and the battle is not restarted.
    /// </summary>
    public void RetryBattle(bool retry = true)
    {
        if (retry)
        {

            IsBattle = true;
            // 1. long live.
            PlayerHeros.EndBattle(RefuelHP.Full, true);
            PlayerHeros.StartBattle();

            // 2. Monster reload.
            monsterGroup.ResetFlag();
            monsterGroup.autoBattle = true;

            // 3. property is off.
            playerGroup.Finish(false);
            playerGroup.Prepare();
            playerGroup.SetBattleGroup();

            monsterGroup.SetBattleGroup();

            playerGroup.EntryAllBattleMembers();
            monsterGroup.EntryAllBattleMembers();

            // 4. retry Seq.
            PlayerBattleBatch();

            ActivateBattleUI();

            StartCoroutine(SEQ_StartBattle_Step2());
        }
        else
        {
            PlayerHeros.EndBattle(RefuelHP.Full, true);
            TELSAVAN.Log("go worldmap~");
        }
    }
	#endregion
	
	#region Battle End
    /// <summary>
    /// Waits a short real delay, then reports the result to onBattleEndDelegator; battle speed is
    /// reset to 1 only when a delegate is registered.
    /// </summary>
    IEnumerator OnBattleEnd(bool isWin)
    {
        yield return new WaitForSeconds(0.01f);
        TELSAVAN.Log("onBattleEndDelegator = " + isWin);

        if (onBattleEndDelegator != null)
        {
            battleSpeed = 1.0f;
            onBattleEndDelegator(isWin);
        }
    }
    
    /// <summary>
    /// On a win the background, UI, groups and player position are restored before reporting; on a
    /// loss nothing is torn down here, so the groups and enemies stay in place, as RetryBattle
    /// needs.
    /// </summary>
    private void On_EndBattleFade()
    {
        TELSAVAN.Log("On_EndBattleFade = " + playerGroup.battleResult);
        if (playerGroup.battleResult == BattleResult.Win)
		{
            if (bgEffect != null)
            {
                bgEffect.Reset();
            }

            CleanEndBattle();
			FinishPlayerMembers();
            StartCoroutine(OnBattleEnd(true));
		}
		else
		{
            StartCoroutine(OnBattleEnd(false));
		}
    }
	
    /// <summary>
    /// Static entry point that acts through instance and clears the static IsBattle flag.
    /// </summary>
    public static void CleanEndBattle()
    {
        instance.DeactivateBattleUI();
        instance.ReleaseBattleGroup();
        IsBattle = false;   
    }

	#endregion

    #region Battle UI
    /// <summary>
    /// Hands the current auto and speed settings plus the toggle callbacks to the dungeon panel,
    /// and switches party slots into battle display.
    /// </summary>
    public void ActivateBattleUI()
    {
        DungeonPanel uiPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
        uiPanel.SetBattleUI(true, GameSetting.Battle_Auto, GameSetting.Battle_Speed, On_AutoBattle, On_BattleSpeed);

        DungeonParty partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.SetMameberStatus(PlayerHeros.PlayMember, true);
        }
    }

    void DeactivateBattleUI()
    {
        DungeonPanel uiPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
        uiPanel.SetBattleUI(false, GameSetting.Battle_Auto, GameSetting.Battle_Speed, null, null);

        DungeonParty partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.RestoreMameberStatus();
        }
    }	
    #endregion

    #region Battle Members
    /// <summary>
    /// Clears every enemy slot, then fills slot i from monsters[i], so the list must not be longer
    /// than enemyMonsters. A failed creation leaves its slot null and is logged;
    /// RegisterBattleGroup skips null slots.
    /// </summary>
    void CreateEnemyMonster(List<MonsterData> monsters)
    {
        if (battleMon == null)
        {
            battleMon = new GameObject("BattleMon");
        }
        for (int i = 0; i < enemyMonsters.Length; i++)
        {
            enemyMonsters[i] = null;
        }

        for (int i = 0, max = monsters.Count; i < max; i++)
        {
            enemyMonsters[i] = ActorManager.CreateEnemyMonster(monsters[i].Id);
            if (enemyMonsters[i] != null)
            {
                enemyMonsters[i].transform.parent = battleMon.transform;
                enemyMonsters[i].Status.LV = monsters[i].Level;
                enemyMonsters[i].Status.GRADE = monsters[i].Grade;
                enemyMonsters[i].Status.ATK = monsters[i].Attack;
                enemyMonsters[i].Status.DEF = monsters[i].Defence;
                enemyMonsters[i].Status.EVADE = monsters[i].Evade;
                enemyMonsters[i].Status.CRI = monsters[i].Cri;
                enemyMonsters[i].Status.CRIDG = monsters[i].CriDmg;
                enemyMonsters[i].Status.MaxHP = monsters[i].HP;
                // MaxHP, HP and HP_t all start at the data's HP, so every enemy enters at full
                // health.
                enemyMonsters[i].Status.HP = monsters[i].HP;
                enemyMonsters[i].Status.HP_t = monsters[i].HP;
                enemyMonsters[i].Status.IsBOSS = monsters[i].IsBoss;

                enemyMonsters[i].CastPassiveImmune(monsters[i].Option);

                if (enemyMonsters[i].Status.IsBOSS)
                {
                    // Multiplies the current local scale; a prefab at scale 1 with BossScale 1.5
                    // ends at 1.5.
                    enemyMonsters[i].transform.localScale *= monsters[i].BossScale;
                }

                enemyMonsters[i].DropGold = monsters[i].DropGold;
                // DropData is replaced only when the data supplies one, so otherwise the actor
                // keeps its own value.
                if (monsters[i].DropData != null)
                {
                    enemyMonsters[i].DropData = monsters[i].DropData;
                }
            }
            else
            {
                TELSAVAN.LogError("Enemy Monster is null = " + i + " - " + monsters[i].Id);
            }
        }
    }
	
	void PreparePlayerMembers()
	{
		// Captured before the camera switches to battle mode, so FinishPlayerMembers can restore
		// it.
		originPosition = PlayerHeros.Player.transform.position;
		originRotation = PlayerHeros.Player.transform.rotation;
		PlayerControlManager.ChangeCamera(CameraMode.Battle);
		PlayerHeros.StartBattle();		
	}	
	
	void FinishPlayerMembers()
	{
        TELSAVAN.Log("@@@@@ FINISHPLAYERMEMBERS()");
		PlayerHeros.Player.transform.position = originPosition;
		PlayerHeros.Player.transform.rotation = originRotation;
		PlayerControlManager.ChangeCamera(CameraMode.Field);
		PlayerControlManager.SetFollowControl(true);
		// A win keeps the party's current HP (Retain), unlike the Full refuel used by RetryBattle.
		PlayerHeros.EndBattle(RefuelHP.Retain, true);
        PlayerHeros.Player.SetActive(true);
	}
    #endregion

    #region Battle Group
	void RegisterBattleGroup()
	{
        // Without a party the method returns before any group exists or is initialized.
        if (PlayerHeros.PlayMember == null)
        {
            TELSAVAN.LogError("PlayerHeros.PlayMember is NULL");
            return;
        }
        if (playerGroup == null)
        {
            playerGroup = gameObject.AddComponent<PlayerGroup>();
        }
        if (monsterGroup == null)
        {
            monsterGroup = gameObject.AddComponent<MonsterGroup>();
        }
		// player
        playerGroup.Init();
        monsterGroup.Init();

        // Sorts by class type ascending, then MaxHP descending; two members of one class with 300
        // and 500 MaxHP give the 500 one the lower slot, and that slot index later becomes its
        // BattleReady position.
        var orderList = PlayerHeros.PlayMember.Where(m => m != null).OrderBy(m => m.Status.ClsType).ThenByDescending(m => m.Status.MaxHP).ToList();
		for(int i=0; i<orderList.Count; i++ )
		{
			playerGroup.battleMembers[i] = orderList[i];
		}

		playerGroup.Prepare();
		playerGroup.autoBattle = false;
		playerGroup.On_EndAttack = PlayerTurnEnd;
        playerGroup.groupType = TurnGroup.Player;
		playerGroup.matchGroup = monsterGroup;
		playerGroup.formation = MyFormation;
		
		// monster
        var list = enemyMonsters.Where(m => m != null).OrderBy(m => m.Status.ClsType).ThenByDescending(m => m.Status.MaxHP).ToList();
		for(int i=0; i<list.Count; i++)
		{
            // Additive effects are applied once per registration, before the monster enters its
            // slot.
            list[i].ApplyAdditiveEffect();
            monsterGroup.battleMembers[i] = list[i];
		}

		monsterGroup.Prepare();
		monsterGroup.autoBattle = true;
		monsterGroup.On_EndAttack = MonsterTurnEnd;
        monsterGroup.groupType = TurnGroup.Monster;  
		monsterGroup.matchGroup = playerGroup;
		monsterGroup.formation = EnFormation;

        // Transmit
        playerGroup.SetGroupData();
        monsterGroup.SetGroupData();
	}

    /// <summary>
    /// Enemies are stopped and hidden now but destroyed 4 seconds later; their slots are cleared at
    /// once, so the next CreateEnemyMonster starts from empty slots.
    /// </summary>
    void ReleaseBattleGroup()
    {
        for (int i = 0; i < enemyMonsters.Length; i++)
        {
            if (enemyMonsters[i] != null)
            {
                enemyMonsters[i].StopAllCoroutines();
                enemyMonsters[i].SetActive(false);
                Destroy(enemyMonsters[i].gameObject, 4.0f);
                enemyMonsters[i] = null;
            }
        }
        for (int i = 0; i < EtcObjects.Count; ++i)
        {
            Destroy(EtcObjects[i]);
        }
        EtcObjects.Clear();

        // Both groups are finished with true here, while RetryBattle finishes only the player
        // group with false and keeps them for reuse.
        playerGroup.Finish(true);
        monsterGroup.Finish(true);
    }
	#endregion
	
	#region Battle Mode
	/// <summary>
	/// Each member gets its slot index and the shared left and right dummies, then stands and loses
	/// its party slot link.
	/// </summary>
	void PlayerBattleBatch()
	{
		for(int i=0; i<playerGroup.battleMembers.Length; i++)
		{		
			if (playerGroup.battleMembers[i] != null)
			{
				playerGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);
				playerGroup.battleMembers[i].BattleStand();
				playerGroup.battleMembers[i].partySlot = null;
			}
		}
	}
	
	void MonsterBattleBatch()
	{
		for(int i=0; i<monsterGroup.battleMembers.Length; i++)
		{
			if (monsterGroup.battleMembers[i] != null)
			{
                monsterGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);
                monsterGroup.battleMembers[i].BattleStand();
				monsterGroup.battleMembers[i].partySlot = null;
			}
		}
	}
    #endregion

    #region Battle Sequence
    /// <summary>
    /// Tweens the dummy's x from 7 to 4.5 over 0.3 seconds, ignoring time scale, and copies x into
    /// the camera every frame; the loop ends once the value equals 4.5, and only then is isStartSeq
    /// cleared.
    /// </summary>
    IEnumerator SEQ_StartBattle_OrthoSize()
    {
        Camera camera = PlayerControlManager.BattleCamera.GetComponent<Camera>();
        if (dummyObj == null)
        {
            dummyObj = new GameObject("DummyObject");
        }
        dummyObj.transform.position = new Vector3(7.0f, 0f, 0f);
        iTweenExtension.iMoveTo(dummyObj).IgnoreTimesSale(true).X(4.5f).Time(0.3f).EaseType(iTween.EaseType.easeOutExpo).Start();
        while (true)
        {
            camera.orthographicSize = dummyObj.transform.position.x;
            if (camera.orthographicSize == 4.5f)
            {
                break;
            }
            yield return null;
        }
        isStartSeq = false;
    }

    /// <summary>
    /// Polls once per frame until both groups report turn ready.
    /// </summary>
    IEnumerator SEQ_StatrBattle_TurnReady()
    {
        while (true)
        {
            if (playerGroup.IsTurnReady() && monsterGroup.IsTurnReady())
            {
                break;
            }
            yield return null;
        }
    }

    IEnumerator SEQ_StartBattle_Step1()
    {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Moves both groups to their positions, optionally zooms, waits for turn readiness plus one
    /// second, then lets the BattleStart panel call Step3.
    /// </summary>
    IEnumerator SEQ_StartBattle_Step2()
    {
        yield return new WaitForSeconds(0.2f);
        playerGroup.GoToBattlePos();
        monsterGroup.GoToBattlePos();

        if (isStartSeq)
        {
            yield return new WaitForSeconds(0.3f);
            yield return StartCoroutine(SEQ_StartBattle_OrthoSize());
        }

        yield return StartCoroutine(SEQ_StatrBattle_TurnReady());
        yield return new WaitForSeconds(1.0f);
        BattleStart panel = (BattleStart)NGUIScene.GetPanel("BattleStart");
        panel.Show(SEQ_StartBattle_Step3, null);
    }

    /// <summary>
    /// After 1.2 seconds each entry member with a leader skill gets the prefab
    /// "Prefabs/_Effects/Leader" plus the skill name, attached to its head dummy and turned to the
    /// screen; a missing prefab is logged and skipped.
    /// </summary>
    IEnumerator SEQ_StartBattle_Step3()
    {
        yield return new WaitForSeconds(1.2f);

        for (int i = 0; i < playerGroup.entryMembers.Count; i++)
        {
            LeaderSkillInfo info = playerGroup.entryMembers[i].GetLeaderSkillInfo();

            if (info != null)
            {
                string prefabName = "Prefabs/_Effects/Leader" + info.Name;
                GameObject go = Resources.Load<GameObject>(prefabName);
                if (go)
                {
                    go = (GameObject)Instantiate(go);
                    Transform head = playerGroup.entryMembers[i].GetDummy("head");
                    go.transform.parent = head;
                    go.transform.position = head.position;
                    go.AddComponent<BillboardForScreen>();
                }
                else
                {
                    TELSAVAN.LogError("go is null = " + prefabName);
                }
            }
        }

        yield return new WaitForSeconds(0.3f);
        
        DungeonParty partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.ActivateSlots();
        }

        // Party slots are activated before the first turn so the player can act.
        StartCoroutine(AutoStartPlayerTurn());
    }

    /// <summary>
    /// Stops auto battle and speed-up, hides the turn indicator, then polls every 0.1 seconds until
    /// WaitForEndComplete is false. A boss win shows ResultWin, a normal win goes straight to
    /// Step2, and a loss shows ResultLose.
    /// </summary>
    IEnumerator SEQ_EndBattle_Step1()
    {
        autoBattle = false;
        battleSpeed = 1.0f;

        DungeonParty partyPanel = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
        if (partyPanel != null)
        {
            partyPanel.DeactivateSlots();
        }

        DungeonPanel uiPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
        if (uiPanel.turnIndicate.activeSelf)
        {
            TELSAVAN.Log("Battle TurnIndicate is True");
        }
        uiPanel.turnIndicate.SetActive(false);
        uiPanel.isBattleUI = false;

        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            if (WaitForEndComplete == false)
            {
                break;
            }
        }

        if (playerGroup.battleResult == BattleResult.Win)
        {
            if (m_IsBossBattle)
            {
                ResultWin panel = (ResultWin)NGUIScene.GetPanel("ResultWin");
                panel.Show(SEQ_EndBattle_Step2);
            }
            else
            {
                StartCoroutine(SEQ_EndBattle_Step2());
            }
        }
        else
        {
            ResultLose panel = (ResultLose)NGUIScene.GetPanel("ResultLose");
            panel.Show(SEQ_EndBattle_Step2);
        }
    }

    /// <summary>
    /// A win fades to black and runs On_EndBattleFade when the fade calls back; a loss calls it
    /// directly without a fade.
    /// </summary>
    IEnumerator SEQ_EndBattle_Step2()
    {
        playerGroup.EndBattle();
        monsterGroup.EndBattle();

        if (playerGroup.battleResult == BattleResult.Win)
        {
            AutoFade.StartFade(Color.black, On_EndBattleFade);
        }
        else
        {
            On_EndBattleFade();
        }

        yield return null;
    }
    #endregion

    #region Battle Turn
    /// <summary>
    /// Both groups start, one frame passes, and the player group always takes the first turn.
    /// </summary>
    IEnumerator AutoStartPlayerTurn()
    {
        playerGroup.StartBattle();
        monsterGroup.StartBattle();

        yield return null;
        TurnStart(TurnGroup.Player);
    }

    void TurnStart(TurnGroup turn)
    {
        if (turn == TurnGroup.Player)
        {
            StartCoroutine(PlayerTurnStart());
        }
        else
        {
            StartCoroutine(MonsterTurnStart());
        }
    }

    IEnumerator PlayerTurnStart()
    {
        playerGroup.StartTurn();
        yield return StartCoroutine(SEQ_StartTurn(0));
        TELSAVAN.Log("Player TURN START");
        StartCoroutine(playerGroup.StartAttack());
    }

    /// <summary>
    /// Called by the player group when its attack ends; true ends the battle, false passes the turn
    /// to the monsters, so turns alternate until one side reports a result.
    /// </summary>
    IEnumerator PlayerTurnEnd(bool isResult)
    {
        playerGroup.EndTurn();
        yield return StartCoroutine(SEQ_EndTurn(0));
        TELSAVAN.Log("Player TURN END");
        if (isResult)
        {
            StartCoroutine(SEQ_EndBattle_Step1());
        }
        else
        {
            TurnStart(TurnGroup.Monster);
        }
    }

    IEnumerator MonsterTurnStart()
    {
        monsterGroup.StartTurn();
        yield return StartCoroutine(SEQ_StartTurn(0));
        TELSAVAN.Log("Monster TURN START");
        StartCoroutine(monsterGroup.StartAttack());
    }

    /// <summary>
    /// Mirror of PlayerTurnEnd for the monster group; false hands the turn back to the player.
    /// </summary>
    IEnumerator MonsterTurnEnd(bool isResult)
    {
        monsterGroup.EndTurn();
        yield return StartCoroutine(SEQ_EndTurn(0));
        TELSAVAN.Log("Monster TURN END");
        if (isResult)
        {
            StartCoroutine(SEQ_EndBattle_Step1());
        }
        else
        {
            TurnStart(TurnGroup.Player);
        }
    }

    /// <summary>
    /// Waits only for a positive delay; both callers pass 0, so no wait is added.
    /// </summary>
    IEnumerator SEQ_StartTurn(float delayTime)
    {
        if (delayTime > 0f)
        {
            yield return new WaitForSeconds(delayTime);
        }
    }

    IEnumerator SEQ_EndTurn(float delayTime)
    {
        if (delayTime > 0f)
        {
            yield return new WaitForSeconds(delayTime);
        }
    }
    #endregion
}
