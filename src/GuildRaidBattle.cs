/*
 * Runs a turn-based guild raid between two BattleEntryInfo sides on top of BattleManager.
 * PrepareBattle builds the field, formation dummies, both turn groups and the UI, places every
 * member, then starts a coroutine chain. That chain moves both groups into position, waits until
 * both are ready, shows the BattleStart panel, starts the timer and alternates player and monster
 * turns. Each group's turn-end callback either hands the turn to the other side or, once a result
 * exists, runs the end sequence: stop the timer, reset the UI, show the win or lose panel, end
 * both groups and notify onBattleEndDelegator. The static instance, set in Awake, lets the static
 * CleanEndBattle reach the running battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GuildRaidBattle : BattleManager
{
	//Default    150f;
	public static float BattleTimeCount = 150f;
	
	/// <summary>
	/// Set true only in SEQ_StartBattle_Step3; cleared on timeout or in SEQ_EndBattle_Step1, so the
	/// clock runs only between the start panel and the result.
	/// </summary>
	bool isBattleTimeCounter;
	
	BattleEntryInfo MyEntryInfo 	= null;
	BattleEntryInfo EnEntryInfo	= null;
	
	/// <summary>
	/// Whichever instance ran Awake last is the one CleanEndBattle releases.
	/// </summary>
	public static GuildRaidBattle instance;

	void Awake() {
		instance = this;
	}

	void Update() {
		if( !DungeonPanel.IsBattlePause && isBattleTimeCounter ) {
			// Counts down by Utils.UnscaledDeltaTime once per frame, and only while the battle is
			// not paused.
			BattleTimeCount -= Utils.UnscaledDeltaTime();
			// The value can go below zero within a frame. For example, 0.02 left minus a 0.05 step
			// gives -0.03, which is clamped to 0. The timeout flag is raised once, and the counter
			// is switched off so no further frames subtract.
			if(BattleTimeCount <= 0f) {
				BattleGroup.BattleTimeOut = true;
				BattleTimeCount = 0f;
				
				isBattleTimeCounter = false;
			}
		}
	}

	/// <summary>
	/// The order matters. Formations must be copied before SetBattleBatchDummy builds the formation
	/// dummy names. RegisterBattleGroup must fill battleMembers before the two batch loops read
	/// them. ActivateBattleUI reads MyEntryInfo.Members, which is assigned above it.
	/// </summary>
	public void PrepareBattle( Transform bfTransform, BattleEntryInfo myEntryInfo, BattleEntryInfo enEntryInfo )
	{
		// Helper components are added on the first battle and reused by later ones.
		if (unscaledTime == null) {
			unscaledTime = gameObject.AddComponent<UnscaledTime>();
		}
		if (bgEffect == null) {
			bgEffect = gameObject.AddComponent<BackgroundEffect>();
		}
		bgEffect.Reset();
		//
		BattleGroup.BattleTimeOut = false;
		BattleManager.IsBattle = true;
		// Every raid starts at 90 seconds, whatever value the field held, and runs at battle speed
		// 1.4.
		BattleTimeCount = 90f;
		battleSpeed = 1.4f;
		
		battleField = bfTransform;
		battleField.gameObject.SetActive( true );
		
		MyEntryInfo = myEntryInfo;
		EnEntryInfo 	= enEntryInfo;
		
		MyFormation = MyEntryInfo.Formation;
		EnFormation = EnEntryInfo.Formation;
		
		SetBattleBatchDummy();
		CreateEnemyMonster();
		PreparePlayerMembers();
		RegisterBattleGroup();
		ActivateBattleUI();
		PlayerBattleBatch();
		MonsterBattleBatch();
		StartCoroutine( SEQ_StartBattle_Step2() );
	}

	IEnumerator OnBattleEnd(bool isWin)
	{
		yield return new WaitForSeconds(0.01f);
		// Waits 0.01 seconds, then reports the result. Speed is reset to 1 only when a listener is
		// registered.
		TELSAVAN.Log("onBattleEndDelegator = "+isWin);
		if (onBattleEndDelegator != null) {
			battleSpeed = 1f;
			onBattleEndDelegator (isWin);
		}
		
		
		yield break;
	}
	
	void On_EndBattleFade()
	{
		TELSAVAN.Log("On_EndBattleFade = "+playerGroup.battleResult);
		// Only a win releases the battle groups and clears IsBattle before notifying; a loss only
		// notifies.
		if( playerGroup.battleResult == BattleResult.Win )
		{
			CleanEndBattle();
			StartCoroutine( OnBattleEnd(true) );
		}
		else
		{
			StartCoroutine( OnBattleEnd(false) );
		}
	}
	
	/// <summary>
	/// Needs instance to be set by Awake, or dereferencing it throws.
	/// </summary>
	public static void CleanEndBattle()
	{
		//////////////// clean up ////////////////////////
		instance.ReleaseBattleGroup();
		
		IsBattle = false;
	}
	
	//------------------------------------------------------------------
	protected override void SetBattleBatchDummy()
	{
		// The position prefabs are instantiated only on the first call, parented under the field's
		// "pos" child, and reused afterwards. Stripping "(Clone)" makes each clone's name equal
		// its prefab name.
		if( frmDummys == null ) {
			frmDummys = new List<Transform>();
			
			posDummy = battleField.FindChild("pos");
			if (posDummy == null) {
				TELSAVAN.LogError("posDummy is null!!!");
			}

			frmPrefabs = Resources.LoadAll<GameObject>("Prefabs/_Pos");
			
			for( int i=0; i<frmPrefabs.Length; i++ )
			{
				GameObject clone = (GameObject) GameObject.Instantiate( frmPrefabs[i] );
				clone.name = clone.name.Replace("(Clone)", string.Empty);
				clone.transform.parent   = posDummy;
				clone.transform.localRotation = Quaternion.identity;
				clone.transform.position = posDummy.position;

				frmDummys.Add( clone.transform );
			}
		}
		
		//화면에 전투 포메이션을 표시해주는 더미
		// 전투 포메이션 배치 더미
		string leftDummyName  = "Raid_" + MyFormation.ToString() + "_L";
		// The left name follows the player's formation, so formation F gives "Raid_F_L". The right
		// side always uses the fixed boss dummy and ignores EnFormation.
		string rightDummyName = "Raid_Boss_R";
		
		TELSAVAN.Log("Formation = "+leftDummyName+"  -  "+rightDummyName);

		SetFormationDummy( leftDummyName , leftDummy  );
		SetFormationDummy( rightDummyName, rightDummy );
	}
	
	/// <summary>
	/// Given to the dungeon panel as its auto toggle callback. It saves the choice to GameSetting
	/// and to the "Battle_Auto" preference, so later battles can read it.
	/// </summary>
	void On_AutoBattle( bool auto )
	{
		autoBattle = auto;
		if( playerGroup != null ) {
			playerGroup.autoBattle = autoBattle;
		}
		
		GameSetting.Battle_Auto = autoBattle;
		ExtendPlayerPrefs.SetBool( "Battle_Auto", GameSetting.Battle_Auto );

		if( autoBattle ) {
			TELSAVAN.Log("자동전투");
		} else {
			TELSAVAN.Log("수동전투");
		}
	}
	
	public void ActivateBattleUI()
	{
		// Auto mode is forced on at every start, whatever the saved setting is.
		autoBattle = true;
		
		DungeonPanel panel = (DungeonPanel) NGUIScene.GetPanel("DungeonPanel");
		panel.SetBattleUI( true, true, GameSetting.Battle_Speed, On_AutoBattle, null );

		//조각초상화패널 보이도록 처리
		DungeonParty party =	(DungeonParty) NGUIScene.GetPanel( "DungeonParty" );
		if( party != null ) party.SetMameberStatus( MyEntryInfo.Members.ToArray(), true );
	}
	
	private void DeactivateBattleUI()
	{
		// Reverts the panel to the saved auto and speed settings and restores the party portraits.
		DungeonPanel d_panel = (DungeonPanel) NGUIScene.GetPanel("DungeonPanel");
		d_panel.SetBattleUI( false, GameSetting.Battle_Auto, GameSetting.Battle_Speed, null, null );
		
		DungeonParty party = (DungeonParty) NGUIScene.GetPanel( "DungeonParty" );
		if( party != null ) party.RestoreMameberStatus();
	}
	
	/////////////////////
	// CreateMembers
	/////////////////////
	private void CreateEnemyMonster()
	{
	}
	
	private void PreparePlayerMembers()
	{
	}

	private void FinishPlayerMembers()
	{
		TELSAVAN.Log("@@@@@ FINISHPLAYERMEMBERS()");
	}
	
	/////////////////////////
	// REGISTER MEMBERS
	/////////////////////////
	private void RegisterBattleGroup()
	{
		// Only this guard reads PlayMember; the members themselves come from the entry infos.
		if (PlayerHeros.PlayMember == null)
		{
			TELSAVAN.LogError("PlayerHeros.PlayMember is NULL");
			return;
		}

		if( playerGroup == null ) {
			playerGroup   = gameObject.AddComponent<PlayerGroup>();
		}
		if( monsterGroup == null ) {
			monsterGroup = gameObject.AddComponent<MonsterGroup>();
		}

		playerGroup.Init();
		monsterGroup.Init();

		// Drops null entries, then orders by class type ascending and MaxHP descending. For
		// example, two members of one class with 800 and 1200 HP go to slots 0 and 1 as 1200
		// first. battleMembers needs at least as many slots as there are non-null members.
		List<CActor> sortedPlayers = MyEntryInfo.Members.Where( m => m != null ).OrderBy( m => m.Status.ClsType ).ThenByDescending( m => m.Status.MaxHP ).ToList();
		
		for (int i = 0; i < sortedPlayers.Count; ++i)
			playerGroup.battleMembers[i] = sortedPlayers[i];

		playerGroup.Prepare();
		playerGroup.autoBattle	= true;
		playerGroup.On_EndAttack = PlayerTurnEnd;
		playerGroup.groupType = TurnGroup.Player;
		// Each group points at the other as its opponent.
		playerGroup.matchGroup = monsterGroup;
		playerGroup.formation = MyEntryInfo.Formation;
		
		//monsterGroup
		sortedPlayers = EnEntryInfo.Members.Where( m => m != null ).OrderBy( m => m.Status.ClsType ).ThenByDescending( m => m.Status.MaxHP ).ToList();

		for (int i = 0; i < sortedPlayers.Count; ++i) {
			// Only enemy members get their additive effects applied before placement.
			sortedPlayers [i].ApplyAdditiveEffect ();
			monsterGroup.battleMembers [i] = sortedPlayers [i];
		}
		monsterGroup.Prepare();
		monsterGroup.autoBattle = true;
		monsterGroup.On_EndAttack = MonsterTurnEnd;
		monsterGroup.groupType = TurnGroup.Monster;
		monsterGroup.matchGroup = playerGroup;
		monsterGroup.formation = EnEntryInfo.Formation;

		// Group data is set only after both groups are prepared and linked.
		playerGroup.SetGroupData();
		monsterGroup.SetGroupData();
	}
	
	private void ReleaseBattleGroup()
	{
		// Enemy actors stop their coroutines and are destroyed after 4 seconds. Their slots are
		// nulled rather than removed, so the list keeps its count. Player actors are not destroyed
		// here.
		for( int i=0; i<EnEntryInfo.Members.Count; i++ )
		{			
			if( EnEntryInfo.Members[i] != null )
			{	
				EnEntryInfo.Members[i].StopAllCoroutines();
				Destroy( EnEntryInfo.Members[i].gameObject, 4f );
				EnEntryInfo.Members[i] = null;
			}
		}
		
		for( int i=0; i<EtcObjects.Count; i++ )
		{
			GameObject.Destroy( EtcObjects[i] );
		}
		EtcObjects.Clear();

		playerGroup.Finish(true);
		monsterGroup.Finish(true);
	}
	
	private void PlayerBattleBatch()
	{
		// The slot index i becomes the member's formation position in BattleReady; empty slots are
		// skipped.
		for( int i=0; i<playerGroup.battleMembers.Length; i++ )
		{
			if( playerGroup.battleMembers[i] != null )
			{
				playerGroup.battleMembers[i].BattleReady( i, leftDummy, rightDummy );
				playerGroup.battleMembers[i].BattleStand();
			}
		}
	}
	
	/// <summary>
	/// 몬스터는 이 애들이 처리한다.
	/// </summary>
	private void MonsterBattleBatch()
	{
		for( int i=0; i<monsterGroup.battleMembers.Length; i++ )
		{
			if( monsterGroup.battleMembers[i] != null )
			{
				// Monsters are placed against the same left and right dummies as the players.
				monsterGroup.battleMembers[i].BattleReady( i, leftDummy, rightDummy );
				monsterGroup.battleMembers[i].BattleStand();
				
				//파티초상화 AI/Player 표시를 Disable 시키기
				monsterGroup.battleMembers[i].partySlot = null;
			}
		}
	}
	
	IEnumerator SEQ_StartBattle_Step1()
	{
		yield return new WaitForSeconds(0.5f);
	}
	
	//-------------------------------------------
	// 전투준비 (이동)
	//-------------------------------------------
	IEnumerator SEQ_StartBattle_Step2()
	{
		yield return new WaitForSeconds(0.2f);
		playerGroup.GoToBattlePos();
		monsterGroup.GoToBattlePos();
		
		while( true ) {
			// Polls once per frame until both groups report ready, with no time limit.
			if( playerGroup.IsTurnReady() && monsterGroup.IsTurnReady() ) {
				break;			
			}
			
			yield return null;
		}
		
		yield return new WaitForSeconds(1.2f);
		
		{
			BattleStart panel = (BattleStart)NGUIScene.GetPanel( "BattleStart" );
			// The start panel calls Step3 when it finishes, so the timer stays off until then.
			panel.Show( SEQ_StartBattle_Step3, null );
		}
	}
	
	IEnumerator SEQ_StartBattle_Step3()
	{
		yield return new WaitForFixedUpdate();
		
		DungeonParty partyPanel = (DungeonParty) NGUIScene.GetPanel( "DungeonParty" );
		if (partyPanel != null) {
			partyPanel.ActivateSlots ();
		}
		
		// Timer 카운트 체크 시작
		isBattleTimeCounter = true;
		// The timer starts just before the first turn is queued.
		StartCoroutine( AutoStartPlayerTurn() );
	}
	
	IEnumerator SEQ_EndBattle_Step1()
	{
		// Auto mode, speed and the timer are stopped before the result panel appears.
		autoBattle = false;
		battleSpeed = 1f;
		
		isBattleTimeCounter = false;
		
		//파티초상화 Reset
		DungeonParty partyPanel = (DungeonParty) NGUIScene.GetPanel( "DungeonParty" );
		if( partyPanel != null ) partyPanel.DeactivateSlots();
	
		DungeonPanel dungeonPanel = (DungeonPanel) NGUIScene.GetPanel("DungeonPanel");
		if (dungeonPanel.turnIndicate.activeSelf) {
			TELSAVAN.Log("Battle TurnIndicate is True");
		}
		dungeonPanel.turnIndicate.SetActive (false);
		dungeonPanel.isBattleUI = false;
		
		yield return new WaitForSeconds(0.1f);
		// The panel is chosen from the player group's result alone; either panel continues with
		// Step2.
		if( playerGroup.battleResult == BattleResult.Win ) {
			ResultWin panel = (ResultWin) NGUIScene.GetPanel("ResultWin");
			panel.Show( SEQ_EndBattle_Step2 );
		} else {
			ResultLose panel = (ResultLose) NGUIScene.GetPanel("ResultLose");
			panel.Show( SEQ_EndBattle_Step2 );
		}
	}
	
	IEnumerator SEQ_EndBattle_Step2()
	{
		// Both groups end before On_EndBattleFade chooses the cleanup path.
		playerGroup.EndBattle();
		monsterGroup.EndBattle();

		//movePosition after Result panel
		On_EndBattleFade();	
		
		yield return null;
	}
	
	//AutoStart
	IEnumerator AutoStartPlayerTurn()
	{
		playerGroup.autoBattle = true;

		playerGroup.StartBattle();
		monsterGroup.StartBattle();

		// Waits one frame after both groups start; the player always takes the first turn.
		yield return null;
		TurnStart( TurnGroup.Player );
	}
	
	void TurnStart( TurnGroup turn )
	{
		// Any value other than Player, including the Match value that PlayerTurnEnd passes, starts
		// the monster turn.
		if( turn == TurnGroup.Player ) {
			StartCoroutine( PlayerTurnStart() );
		} else {
			StartCoroutine( MonsterTurnStart() );
		}
	}
	
	IEnumerator PlayerTurnStart()
	{
		playerGroup.StartTurn();

		yield return StartCoroutine( SEQ_StartTurn(0f) );

		TELSAVAN.Log("Player TURN START");

		StartCoroutine( playerGroup.StartAttack() );
	}

	/// <summary>
	/// Registered as the player group's On_EndAttack. A true result ends the battle; otherwise the
	/// turn passes to the monsters.
	/// </summary>
	IEnumerator PlayerTurnEnd(bool isResult)
	{
		playerGroup.EndTurn();

		yield return StartCoroutine( SEQ_EndTurn(0f) );
		
		TELSAVAN.Log("Player TURN END");
		
		if( isResult == true )
		{
			//전투 종료
			StartCoroutine( SEQ_EndBattle_Step1() );
		}
		else
		{
			//monster turn start
			TurnStart( TurnGroup.Match );
		}
	}
	
	IEnumerator MonsterTurnStart()
	{
		monsterGroup.StartTurn();

		yield return StartCoroutine( SEQ_StartTurn(0f) );

		TELSAVAN.Log("Match TURN START");

		StartCoroutine( monsterGroup.StartAttack() );
	}

	/// <summary>
	/// The monster counterpart of PlayerTurnEnd; when there is no result, control returns to the
	/// player turn.
	/// </summary>
	IEnumerator MonsterTurnEnd(bool isResult)
	{
		monsterGroup.EndTurn();
		
		yield return StartCoroutine( SEQ_EndTurn(0f) );

		TELSAVAN.Log("Match TURN END");
		
		if( isResult == true )
		{
			//전투 종료
			StartCoroutine( SEQ_EndBattle_Step1() );
		}
		else
		{
			TurnStart( TurnGroup.Player );
		}
	}
	
	IEnumerator SEQ_StartTurn( float delayTime )
	{
		// Every caller here passes 0, so no delay is added.
		if( delayTime > 0f) yield return new WaitForSeconds(delayTime);
	}

	IEnumerator SEQ_EndTurn( float delayTime )
	{
		if( delayTime > 0f) yield return new WaitForSeconds(delayTime);
	}
}
