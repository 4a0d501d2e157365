using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// 원정 전투
public class CrusadeBattle : BattleManager
{
	private BattleEntryInfo MyEntryInfo;	// 내편 전투 정보
	private BattleEntryInfo EnEntryInfo;	// 적편 전투 정보
	
	// Instance
	public static CrusadeBattle instance;
	
	// Constructor
	public CrusadeBattle()
	{
	}
	
	// Unity Callbacks
	private void Awake()
	{
		instance = this;	// 전투동안만 유효한 Instance
	}
	
	private void Update()
	{
		if( DungeonPanel.IsBattlePause == false )
		{
			if( isTimeCounting )
			{
				// Unscaled delta is used so the limit keeps counting when battle speed changes
				// time scale. The limit counts only while DungeonPanel is not paused and
				// isTimeCounting is set.
				BattleTimeCount -= Utils.UnscaledDeltaTime();	// 일시정지 상태가 정지숙일때 이 기능이 구현되어있지 않아 TimeScale이 아닌 DeltaTIme을 사용
				
				// On expiry the flag is raised once and the counter is clamped at zero, so the
				// timeout fires only a single time.
				if( BattleTimeCount <= 0f )
				{
					BattleGroup.BattleTimeOut = true;
					BattleTimeCount = 0f;
					isTimeCounting = false;
				}
			}
		}
	}


	//////////////////////////////////////////////////////////////////////////////////////////////////
	// 전투시작...
	//////////////////////////////////////////////////////////////////////////////////////////////////

	// 전투시작에 대한 외부호출 함수
	public void PrepareBattle( Transform bfTransform, BattleEntryInfo myEntryInfo, BattleEntryInfo enEntryInfo )
	{
		if( unscaledTime == null )
		{	// 스피드 조절용 컴포넌트
			unscaledTime = gameObject.AddComponent< UnscaledTime >();
		}

		if( bgEffect == null )
		{
			bgEffect = gameObject.AddComponent<BackgroundEffect>();
		}
		bgEffect.Reset();


		IsBattle = true;
		
		BattleGroup.BattleTimeOut = false;
		// The time limit is 150 seconds. It starts counting only in Step 3, after the start banner
		// has finished.
		BattleTimeCount = 150f;
		
		// 시작할때의 초기속도
		battleSpeed = 1f;
		
		// 전투 Field.
		battleField = bfTransform;
		battleField.gameObject.SetActive( true );
		
		// 전투정보 받아옴..
		MyEntryInfo = myEntryInfo;
		EnEntryInfo = enEntryInfo;
		
		MyFormation = MyEntryInfo.Formation;
		EnFormation = EnEntryInfo.Formation;
		
		// Order matters here. The dummies are set first, then the groups fill battleMembers, and
		// only then can the batch calls place the actors using leftDummy and rightDummy.
		SetBattleBatchDummy();
		
		RegisterBattleGroup();

		ActivateBattleUI();

		PlayerBattleBatch();
		MonsterBattleBatch();
		
		StartCoroutine( SEQ_StartBattle_Step2() );		
	}

	//////////////////////////////////////////////////////////////////////////////////////////////////
	// 전투종료...
	//////////////////////////////////////////////////////////////////////////////////////////////////

	private IEnumerator OnBattleEnd( bool isWin )
	{
		// 각 CActor의 BattleEnd함수가 처리된후 LifeState를 Dead로 바꾸기 때문에 콜백함수들이 호출된 다음프레임으로 순서를 변경
		yield return new WaitForSeconds( 0.01f );

		TELSAVAN.Log( "onBattleEndDelegator = " + isWin );
		if( onBattleEndDelegator != null )
		{
			// Speed is reset to 1 only when a listener exists.
			battleSpeed = 1f;
			onBattleEndDelegator( isWin );
		}
	}
	
	private void On_EndBattleFade()
	{
        TELSAVAN.Log( "On_EndBattleFade = " + playerGroup.battleResult );
		
		// Only a win releases the battle group here. On any other result the groups stay
		// registered, and IsBattle stays true.
		if( playerGroup.battleResult == BattleResult.Win )
		{
			CleanEndBattle();
			StartCoroutine( OnBattleEnd( true ) );
		}
		else
		{
			StartCoroutine( OnBattleEnd( false ) );
		}
	}
	
	/// <summary>
	/// This relies on instance, which Awake sets, so calling it before a battle object exists
	/// fails.
	/// </summary>
	public static void CleanEndBattle()
	{
		instance.ReleaseBattleGroup();
		IsBattle = false;
	}

	public void ActivateBattleUI()
	{
		DungeonPanel dgPanel = UI_Utill.GetComponentFromRoot< DungeonPanel>();
		dgPanel.SetBattleUI( true, GameSetting.Battle_Auto, GameSetting.Battle_Speed, On_AutoBattle, On_BattleSpeed );

		DungeonParty dgParty = UI_Utill.GetComponentFromRoot< DungeonParty >();
		if( dgParty != null )
		{
			dgParty.SetMameberStatus( MyEntryInfo.Members.ToArray(), true );
		}
	}

	void DeactivateBattleUI()
	{
		DungeonPanel dgPanel = UI_Utill.GetComponentFromRoot< DungeonPanel >();
		dgPanel.SetBattleUI( false, GameSetting.Battle_Auto, GameSetting.Battle_Speed, null, null );
		
		DungeonParty dgParty = UI_Utill.GetComponentFromRoot< DungeonParty >();
		if( dgParty != null )
		{
			dgParty.RestoreMameberStatus();
		}
	}

	#region BattleSetup

	private void CreateEnemyMonster()
	{
	}
	
	private void PreparePlayerMembers()
	{
	}
	
	private void FinishPlayerMembers()
	{
	}
	#endregion


	//////////////////////////////////////////////////////////////////////////////////////////////////
	// 시퀀스 관련 함수
	//////////////////////////////////////////////////////////////////////////////////////////////////


	// 그룹 등록
	private void RegisterBattleGroup()
	{
		// If this returns early, the groups are never initialised, and the batch and start steps
		// that follow use whatever the groups already hold.
		if( PlayerHeros.PlayMember == null )
		{
			TELSAVAN.LogError("PlayerHeros.PlayMember is NULL" );
			return;
		}

		// 플레이어 그룹 & 몬스터 그룹 설정
		if( playerGroup == null )
		{
			playerGroup = gameObject.AddComponent< PlayerGroup >();
		}

		if( matchGroup == null )
		{
			matchGroup = gameObject.AddComponent< MatchGroup >();
		}
		
		playerGroup.Init();
		matchGroup.Init();
		
		//////////////////////////////////////////////////////////////////////////////
		// 멤버 설정
		//////////////////////////////////////////////////////////////////////////////
		if( true )
		{
			// 내편 배치...(경험치 버그 해결을 위한 배트리오더)
			List<CActor>temp = MyEntryInfo.Members.Where( m => m != null ).OrderBy( m => m.Status.ClsType ).ThenByDescending( m => m.Status.MaxHP ).ToList();
			// Members are copied in order of class type, then by highest max HP, so slot index
			// follows that order. The target array must have at least as many slots as there are
			// non-null members, or the copy throws.
			for( int idx = 0; idx < temp.Count; idx ++ )
			{
				playerGroup.battleMembers[ idx ] = temp[ idx ];
			}
			playerGroup.Prepare();
			playerGroup.autoBattle = true;
			// Each group's turn-end callback hands control to the other side. This makes a Player
			// → Match → Player loop that ends only when a turn reports a result.
			playerGroup.On_EndAttack = new System.Func< bool, IEnumerator >( PlayerTurnEnd );
			playerGroup.groupType = TurnGroup.Player;
			// Each group points at the opponent group as its match target.
			playerGroup.matchGroup = matchGroup;
			playerGroup.formation = MyEntryInfo.Formation;
			
			// 적편 배치...(경험치 버그 해결을 위한 배트리오더)
			List<CActor>temp2 = EnEntryInfo.Members.Where( m => m != null && m.Cru_HP != -1).OrderBy( m => m.Status.ClsType ).ThenByDescending( m => m.Status.MaxHP ).ToList();
			for( int idx = 0; idx < temp2.Count; idx ++ )
			{
				// The additive effects are applied here, before Prepare and SetGroupData read the
				// enemy stats.
				temp2[ idx ].ApplyAdditiveEffect();	// 버프등 모든 수치가 합쳐진 것을 가짐
				matchGroup.battleMembers[ idx ] = temp2[ idx ];
			}
			matchGroup.Prepare();
			matchGroup.autoBattle = true;
			matchGroup.On_EndAttack = new System.Func< bool, IEnumerator >( MatchTurnEnd );
			matchGroup.groupType = TurnGroup.Match;
			matchGroup.matchGroup = playerGroup;
			matchGroup.formation = EnEntryInfo.Formation;
		}
		
		playerGroup.SetGroupData();
		
		matchGroup.SetGroupData();

	}
	
	// 그룹 해제
	private void ReleaseBattleGroup()
	{
		// 더미패널처리된 UI는 삭제로 인한 랙 급증 방지를 위해 이곳에서 일괄 삭제처리
		for( int i = 0; i < EtcObjects.Count; ++i )
		{
			Destroy( EtcObjects[ i ] );
		}
		EtcObjects.Clear();
		
		// Battle...
		playerGroup.Finish( true );
		matchGroup.Finish( true );
	}

	// 배틀 준비
	private void PlayerBattleBatch()
	{
		for( int i = 0; i < playerGroup.battleMembers.Length; i++ )
		{
			if( playerGroup.battleMembers[ i ] != null )
			{
				playerGroup.battleMembers[ i ].BattleReady( i, leftDummy, rightDummy );
				playerGroup.battleMembers[ i ].BattleStand();
			}
		}
	}

	// 몬스터 배틀 준비
	private void MonsterBattleBatch()
	{
		for( int i = 0; i < matchGroup.battleMembers.Length; i++ )
		{
			if( matchGroup.battleMembers[ i ] != null )
			{
				matchGroup.battleMembers[ i ].BattleReady( i, leftDummy, rightDummy );
				matchGroup.battleMembers[ i ].BattleStand();
				
				// Enemy actors have their party slot cleared, so they stay unlinked from the
				// player's party UI.
				matchGroup.battleMembers[ i ].partySlot = null;
			}
		}
	}

	#region Battle Main Sequence

	// 전투시작 Step 1 : 시작전 컷씬및 연출..
	IEnumerator SEQ_StartBattle_Step1()
	{
		yield return new WaitForSeconds( 0.5f );
	}
	
	// 전투시작 Step 2 : 전투 시작 대기 위치로 이동및 더미값들 다른 위치로 교체
	IEnumerator SEQ_StartBattle_Step2()
	{
		yield return new WaitForSeconds( 0.2f );

		//@Battle_Ready : 이동/배치 후 대기동작을 한다
		playerGroup.GoToBattlePos();
		 matchGroup.GoToBattlePos();

		// Waits frame by frame until both groups have reached their battle positions. Neither
		// group starts before the other is ready.
		while( true )
		{
			if( playerGroup.IsTurnReady() && matchGroup.IsTurnReady() )
			{
				break;
			}
			yield return null;
		}
		
		yield return new WaitForSeconds( 1.2f );

		{
			BattleStart battlestart = UI_Utill.GetComponentFromRoot< BattleStart >( false );
			// Step 3 runs as the callback of the start banner, not right after this coroutine.
			battlestart.Show( SEQ_StartBattle_Step3, null );
		}
		
	}

	// 전투시작 Step 3 : 전투 중 상태로 진입함 & 자동으로 플레이어 공격 개시 
	IEnumerator SEQ_StartBattle_Step3()
	{
		yield return new WaitForFixedUpdate();

		// 전투창 활성화..
		DungeonParty partyPanel = UI_Utill.GetComponentFromRoot<DungeonParty>( false );
		if( partyPanel != null )
		{
			partyPanel.ActivateSlots();
		}
		
		isTimeCounting = true;

		StartCoroutine( AutoStartPlayerTurn() );
	}
	
	// 전투 종료 Step 1
	IEnumerator SEQ_EndBattle_Step1()
	{
		// 탭 선택창 풀어줌..
		DungeonPanel dungeonPanel = UI_Utill.GetComponentFromRoot<DungeonPanel>( false );
		if( dungeonPanel != null && dungeonPanel.PauseObj != null)
		{
			dungeonPanel.PauseObj.SetActive( false );
		}

		autoBattle = false;
		battleSpeed = 1f;

		isTimeCounting = false;
		
		DungeonParty partyPanel = UI_Utill.GetComponentFromRoot<DungeonParty>( false );
		if( partyPanel != null )
		{
			partyPanel.DeactivateSlots();
		}

		// On entry, turnIndicate is expected to be off. Being on is only logged, and it is then
		// hidden either way.
		if( dungeonPanel.turnIndicate.activeSelf )
		{
			TELSAVAN.Log( "Battle TurnIndicate is True" );
		}
		dungeonPanel.turnIndicate.SetActive( false );
		dungeonPanel.isBattleUI = false;
		
		yield return new WaitForSeconds( 0.1f );
		
		// The result screen calls Step 2 when it closes. Step 2 then ends both groups and moves on
		// to cleanup.
		if( playerGroup.battleResult == BattleResult.Win )
		{
			ResultWin win = UI_Utill.GetComponentFromRoot<ResultWin>( false );
			win.Show( SEQ_EndBattle_Step2 );
		}
		else
		{
			ResultLose lose = UI_Utill.GetComponentFromRoot<ResultLose>( false );
			lose.Show( SEQ_EndBattle_Step2 );
		}
	}

	// 전투 종료 Step 2
	IEnumerator SEQ_EndBattle_Step2()
	{
		playerGroup.EndBattle();
		matchGroup.EndBattle();
		
		// 파티 상자 정리...
		On_EndBattleFade();
		
		yield return null;
	}
	#endregion



	IEnumerator AutoStartPlayerTurn()
	{
		//@Battle_Run : 2.MoveTobattlepos 3.player turn start 4.attack & event timing & goto waitpos
		playerGroup.StartBattle();		// Battle_Ready 를 Battle_Run 상태로 변경 
		matchGroup.StartBattle();

		// This waits one frame so both groups are in the running state before the first player
		// turn starts.
		yield return null;
		
		TurnStart( TurnGroup.Player );		// PlayerGroup 의 턴시작속성
	}
	
	private void TurnStart( TurnGroup turn )
	{
		if( turn == TurnGroup.Player )
		{
			StartCoroutine( PlayerTurnStart() );		// 턴 시작 연출
		}
		else
		{
			StartCoroutine( MatchTurnStart() );			// 턴 시작 연출
		}
	}
	
	//@playerGroup.Battle_Run event : 1.Battle_Run
	IEnumerator PlayerTurnStart()
	{
		// 턴시작 연출 및 String Display 
		playerGroup.StartTurn();
		yield return StartCoroutine( SEQ_StartTurn( 0f ) );

		// Player turn begin
		TELSAVAN.Log( "Player TURN START" );

		StartCoroutine( playerGroup.StartAttack() );    // 공격 턴시작 > 선택처리로직.

	}
	
	//@playerGroup.Battle_Wait : 1.Return to Start Position 2.End/Victory/Lose 3.String Display
	IEnumerator PlayerTurnEnd( bool isResult )
	{
		playerGroup.EndTurn();

		// 턴시작 연출 및 String Display 해제 대기...
		yield return StartCoroutine( SEQ_EndTurn( 0f ) );
		
		// Player turn end...
		TELSAVAN.Log( "Player TURN END" );

		// 전투 종료..
		if( isResult )
		{
			StartCoroutine( SEQ_EndBattle_Step1() );
		}
		// 상대편 차례...
		else
		{
			TurnStart( TurnGroup.Match );
		}
	}
	
	IEnumerator MatchTurnStart()
	{			
		// 턴시작 연출 및 String Display
		matchGroup.StartTurn();
		yield return StartCoroutine( SEQ_StartTurn( 0f ) );
		
		// match turn begin
		TELSAVAN.Log( "Match TURN START" );

		StartCoroutine( matchGroup.StartAttack() );		// 공격 턴시작 함수 호출
	}
	
	//@matchGroup.Battle_Wait : 1.Return to Start Position 2.End/Victory/Lose 3.String Display
	IEnumerator MatchTurnEnd( bool isResult )
	{
		matchGroup.EndTurn();
		
		// 턴시작 연출 및 String Display 해제 대기...
		yield return StartCoroutine( SEQ_EndTurn( 0f ) );
		
		// Match turn end
		TELSAVAN.Log( "Match TURN END" );

		// 전투 종료..
		if( isResult )
		{
			StartCoroutine( SEQ_EndBattle_Step1() );
		}
		// 상대편 차례...
		else
		{
			TurnStart( TurnGroup.Player );
		}
	}

	#region 연출 시퀀스

	// 턴 시작시 연출부분 실행.. 
	private IEnumerator SEQ_StartTurn( float delayTime )
	{
		// A delay of zero or less finishes at once with no wait. Every caller here passes 0.
		if( delayTime > 0f )
		{
			yield return new WaitForSeconds( delayTime );
		}
	}
	
	// 턴 종료시 연출부분 표시..
	private IEnumerator SEQ_EndTurn( float delayTime )
	{
		if( delayTime > 0f )
		{
			yield return new WaitForSeconds( delayTime );
		}
	}
	#endregion

}
