/*
 * Runs the tutorial scene. Awake initializes settings, resolution, NGUI, networking and resource
 * download, then goes to InitScene, waiting first if assets are not loaded yet. InitScene prepares
 * the player, cameras and collision callbacks and starts the tutorial at FirstStart. The static
 * TutorialChapter2 builds a fixed five-versus-five battle from hardcoded stats and hands it to
 * TutorialBattle. TutorialChapter3 switches back to the field view and reuses objects that
 * Chapter2 created, so Chapter2 must run first. Field collisions with items record m_LastHitItem,
 * which CollectAnimEnd consumes after the pickup animation to show rewards and advance the
 * tutorial step.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;

public class TutorialScene : Scene
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; every static method here dereferences it, so they
	/// only work while the scene object exists.
	/// </summary>
	public static TutorialScene instance = null;
	
	/// <summary>
	/// Five fixed slots filled by SetEntryData. Slot 4 is the player clone, slot 3 is what
	/// CurOrderMember returns, and slots 3 down to 0 play victory poses in TotuAllyMonsterPos.
	/// </summary>
	public static CActor[] HeroTeam = new CActor[5];
	public static CActor[] EnemyTeam = new CActor[5];
	/// <summary>
	/// Set true by every collision callback; nothing in this class resets it.
	/// </summary>
	public static bool IsCollisionHit = false;
	
	private BattleEntryInfo MyEntryInfo = new BattleEntryInfo();
	private BattleEntryInfo EnEntryInfo = new BattleEntryInfo();

	private DungeonPanel pnlDungeon;
	private DungeonParty pnlDungeonParty;
	private Transform m_BattleField;	
	private GameObject m_FieldCamera;
	private GameObject m_BattleCamera;
	private GameObject m_AllyTeamCamera;
	private TutorialBattle m_TutorialBattle;
	/// <summary>
	/// Found by the "Others" tag in Awake; colliding with that tag stops the player, and
	/// EnemyWallDestroy removes it.
	/// </summary>
	[HideInInspector]public GameObject EnemyWall;
	/// <summary>
	/// Non-gold item the player touched; CollectAnimEnd reads it when the collect animation ends
	/// and then clears it.
	/// </summary>
	private GameObject m_LastHitItem;
	private GetItemDlg m_kGetItemDlg;
	public static GameObject GetBattleCamera()
	{
		// m_BattleCamera stays null until FindCameraInScene runs inside BattleStart.
		return instance.m_BattleCamera;
	}
	void Awake()
	{
		instance = this;
		GameSetting.Init();
		AutoResolution.ResolutionView();
		
		NGUIScene.ResetNGUI();	
		
		ClientNet.InitNet();
		
		// The download starts before the check; if assets are not ready, WaitForAssetDownload
		// polls every frame and calls InitScene once they are.
		ResourceDB.Download(false);
		instance.EnemyWall = GameObject.FindGameObjectWithTag("Others");
		if (!ResourceDB.IsLoadedAssets) { StartCoroutine(WaitForAssetDownload()); }
		else { StartCoroutine(InitScene()); }
	}
	void OnDestroy()
	{
		instance = null;
		Label_HITPool.Clear();
		AudioLive.UnloadClips();		
	}
	// Update is called once per frame
	void Update()
	{
	}
	IEnumerator WaitForAssetDownload()
	{
		// The progress indicator stays up while polling and is hidden after the loop breaks.
		WaitPrgs.show(true, false);

		while (true)
		{
			if (ResourceDB.IsLoadedAssets)
			{
				//튜토리얼 챕터 (1부터 시작)
				TutorialManager.SetData(1, 0);
				StartCoroutine(InitScene());
				break;
			}

			yield return null;

		}
		WaitPrgs.hide();
	}
	IEnumerator InitScene()
	{
		PlayerHeros.Prepare();
		PlayerControlManager.StartControl();
		// Control is set up but left paused after InitScene.
		PlayerControlManager.Pause();
		
		//aiming - targeting camera
		SceneSetting sceneSetting = GameObject.Find("SceneMain").GetComponent<SceneSetting>();
		PlayerControlManager.StartCameraView(sceneSetting);
		
		// Routes player collisions to OnCollision and the end of the collect animation to
		// CollectAnimEnd.
		PlayerHeros.Player.onColliderHit = OnCollision;
		PlayerHeros.Player.mCollectAnimCallback = CollectAnimEnd;
		
		// The component is added only so Reset can run once, then it is removed again.
		var bgEffect = gameObject.AddComponent<BackgroundEffect>();
		bgEffect.Reset();
		Destroy(bgEffect);
		
		GameObject go = null;
		go = GameObject.Find("Field");
		if (go)
		{
			// Shaders are refreshed for the Field and Battle roots when they exist; a missing root
			// is skipped.
			AssetBundleManager.RefreshShader(go);
		}

		go = GameObject.Find("Battle");
		if (go)
		{
			AssetBundleManager.RefreshShader(go);
		}
		
		m_FieldCamera = GameObject.Find("F_Camera");
		// A missing camera is only logged here, but SetBattleField and SetDungeonField call
		// SetActive on it later.
		if (m_FieldCamera == null)
		{
			TELSAVAN.Log("F_Camera not found!!!");
		}
		
		m_AllyTeamCamera = GameObject.Find("AllyTeamCamera");
		if (m_AllyTeamCamera)
		{
			// Kept hidden until LookAllyTeam turns it on.
			m_AllyTeamCamera.SetActive(false);
		}
		
		// 씬 초기화후 Tutorial Start
		TutorialManager.StartTutorial(TutorialCondition.FirstStart);		
		TELSAVAN.Log("TUTORIAL ENTER!!!");
		yield return null;
	}
	
	public static void TutorialChapter2()
	{
		// Order matters: SetBattleField creates the party panel that SetEntryData fills via
		// InitData, and BattleStart needs the entry info that SetEntryData builds.
		instance.SetBattleField();
		instance.SetEntryData();
		instance.BattleStart();
		
		// Advances only when the tutorial is currently waiting on the "FadeChapter2" event.
		if (TutorialManager.PrgsEvent == "FadeChapter2")
		{
			TutorialManager.OnNextStep(true);
		}
	}
	
	public static void TutorialChapter3()
	{
		// Uses pnlDungeon, pnlDungeonParty and m_BattleField, which are assigned only during
		// TutorialChapter2.
		instance.SetDungeonField();
	}
	
	/// <summary>
	/// A null array is ignored, and null slots inside it are skipped.
	/// </summary>
	private void ActivateMembers(CActor[] members, bool active)
	{
		if (members == null)
			return;
		for (int i = 0; i < members.Length; ++i)
		{
			if (members[i] != null)
				members[i].SetActive(active);
		}
	}
	
	/// <summary>
	/// Clones the player actor and forces HP to 15000 on both Stat and Status, with MaxHP set to
	/// match.
	/// </summary>
	private CActor GetHero(string name)
	{
		var hero = PlayerHeros.GetClone(PlayerHeros.Player);
		var stat = hero.Status;
		int max_hp = 15000;
		hero.Stat.HP = max_hp;
		
		stat.MaxHP = max_hp;
		stat.HP = max_hp;
		return hero;
	}
	
	/// <summary>
	/// Created through the enemy factory and then flagged IFF Ally. MaxLV and MaxHP are copied from
	/// the given level and hp, so the monster starts at full health; for example, Pinez gets HP
	/// 15000 and MaxHP 15000.
	/// </summary>
	private CActor GetAllyMonster(string id, int grade, int lv,int atk, int def, int hp)
	{
		var monster = ActorManager.CreateEnemyMonster(id);
		monster.Status.IFF = IFFType.Ally;
		monster.Status.GRADE = grade;
		monster.Status.LV = lv;
		monster.Status.ATK = atk;
		monster.Status.DEF = def;
		monster.Status.HP = hp;
		
		monster.Status.MaxLV = monster.Status.LV;
		monster.Status.MaxHP = monster.Status.HP;
		
		return monster;
	}
	
	/// <summary>
	/// Same as GetAllyMonster, but the IFF the factory assigned is left unchanged.
	/// </summary>
	private CActor GetEnemyMonster(string id, int grade, int lv,int atk, int def, int hp)
	{
		var monster = ActorManager.CreateEnemyMonster(id);
		monster.Status.GRADE = grade;
		monster.Status.LV = lv;
		monster.Status.ATK = atk;
		monster.Status.DEF = def;
		monster.Status.HP = hp;
		
		monster.Status.MaxLV = monster.Status.LV;
		monster.Status.MaxHP = monster.Status.HP;
		
		return monster;
	}
	
	private void SetBattleField()
	{
		pnlDungeon = DungeonPanel.Create();
		pnlDungeonParty = DungeonParty.Create();
		pnlDungeon.gameObject.SetActive(true);
		pnlDungeonParty.gameObject.SetActive(false);
		NGUIScene.ResetNGUI();				
		
		// The field camera is switched off for the battle; SetDungeonField turns it back on.
		m_FieldCamera.SetActive(false);
	}
	
	private void SetDungeonField()
	{
		pnlDungeon.gameObject.SetActive(false);
		pnlDungeonParty.gameObject.SetActive(false);
		
		// camera
		m_FieldCamera.SetActive(true);
		
		// 이펙트(배틀맵) 
		m_BattleField.gameObject.SetActive(false);
		
		// 캐릭
		ActivateMembers(HeroTeam, false);
		ActivateMembers(EnemyTeam, false);
		
		// The head-up status root is hidden only if it exists.
		if (HeadUpStatus.HeadUpObjs)
			HeadUpStatus.HeadUpObjs.SetActive(false);
	}
	public static CActor CurOrderMember()
	{
		// Always slot 3, which is Pinez after SetEntryData.
		return HeroTeam[3];	
	}
	
	public static CActor GetActivateEnemyTarget()
	{
		// Returns the first enemy in slot order whose IsTargetting result is non-null, or null
		// when no enemy is targeting.
		for (int i = 0; i < EnemyTeam.Length; ++i)
		{
			if (EnemyTeam[i] != null)
			{	
				var target = EnemyTeam[i].IsTargetting(); //GameObject타입으로 반환함
				if (target != null)
				{
					return EnemyTeam[i];
				}
			}
		}
		return null;
	}
	public void ActiveSkill()
	{
		// Re-enables the skills that SetEntryData locked.
		foreach (CActor me in MyEntryInfo.Members)
		{
			me.partySlot.IsCantSkill = false;
		}
	}
	
	private void SetEntryData()
	{
		// The player object is hidden; its clone in slot 4 fights instead.
		PlayerHeros.Player.SetActive(false);
		HeroTeam[0] = GetAllyMonster("RoyalGuardian", 6, 90, 1500, 3000, 20000);
		HeroTeam[1] = GetAllyMonster("Gigas", 6, 90, 1800, 2000, 20000);
		HeroTeam[2] = GetAllyMonster("Edward", 6, 90, 4000, 1200, 20000);
		HeroTeam[3] = GetAllyMonster("Pinez", 6, 90, 3500, 1000, 15000);
		HeroTeam[4] = GetHero("player");
		
		// Copies the slots into a new list; the list holds the same actor objects as HeroTeam.
		MyEntryInfo.Members = HeroTeam.Select(m => m).ToList();
		MyEntryInfo.Formation = FormationType.Defence;
		ActivateMembers(HeroTeam, true);
		
		// InitData assigns the party slots, and skills stay locked on every member with a slot
		// until ActiveSkill runs.
		pnlDungeonParty.InitData(HeroTeam);
		foreach (CActor me in MyEntryInfo.Members)
		{
			if (me.partySlot)
			{
				me.partySlot.IsCantSkill = true;
			}
		}
		
		EnemyTeam[0] = GetEnemyMonster("Minotaur", 6, 90, 700, 400, 3000);
		EnemyTeam[1] = GetEnemyMonster("Sakoon", 6, 90, 1000, 300, 2000);
		EnemyTeam[2] = GetEnemyMonster("Fearking", 6, 90, 1000, 300, 3000);
		EnemyTeam[3] = GetEnemyMonster("SkeletonMonarch", 6, 90, 800, 400, 3000);
		EnemyTeam[4] = GetEnemyMonster("Fuego", 6, 90, 900, 400, 3500);
		
		//드랍아이템 임시 설정
		RandomeTile.BattleDropItemBase dropItem = new RandomeTile.BattleDropItemBase();
		dropItem.type = "Material";
		dropItem.id = "FireCore";
		dropItem.Count = 30;
		
		EnemyTeam[0].DropData = dropItem;
		EnEntryInfo.Members = EnemyTeam.Select(m => m).ToList();
		EnEntryInfo.Formation = FormationType.Attack;
		ActivateMembers(EnemyTeam, true);
	}
	
	
	//소환수 모습 보여주기
	public void CallAllyTeam()
	{
		m_TutorialBattle.StartBattle_Step3();
	}
	
	public void LookAllyTeam()
	{
		m_AllyTeamCamera.SetActive(true);
		var effect = m_AllyTeamCamera.GetComponent<CameraEffect>();
		AutoResolution.SetResolution(m_AllyTeamCamera, false);
		
		// When the camera effect reaches index 1, the ally victory poses start and the callback
		// clears itself so it fires once.
		effect.m_MoveNextCb = (index) => 
		{
			if (index == 1)
			{
				StartCoroutine(TotuAllyMonsterPos());
				effect.m_MoveNextCb = null;
			}
		};
		
		effect.Work();
		// On completion the ally camera hides and the tutorial advances a step.
		effect.m_CallBack = () =>
		{
			m_AllyTeamCamera.SetActive(false);
			TutorialManager.OnNextStep(true);
		};
		
		// A higher depth makes Unity draw this camera after cameras with lower depth.
		m_AllyTeamCamera.camera.depth = 2.0f;
	}
	
	IEnumerator TotuAllyMonsterPos()
	{
		yield return new WaitForSeconds(0.1f);
		// After a 0.1 s delay, slots 3, 2, 1 and 0 play TutoVictory in turn, 0.55 s apart; slot 4,
		// the player clone, is not included.
		var i = 3;
		while (i >= 0)
		{
			CMonster monster = HeroTeam[i] as CMonster;
			monster.TutoVictory();
			yield return new WaitForSeconds(0.55f);
			--i; 
		} 
	}
	
	//------------------------------------------
	// Battle
	//------------------------------------------
	void BattleStart()
	{
		// Each call adds a new TutorialBattle component, whose battle end reports to On_BattleEnd.
		m_TutorialBattle = gameObject.AddComponent<TutorialBattle>();
		m_TutorialBattle.onBattleEndDelegator = On_BattleEnd;

		// Battle and turn flags are cleared before PrepareBattle runs.
		BattleManager.IsBattle = false;
		BattleManager.IsPlayerTurn = false;
		
		FindCameraInScene();
		
		m_BattleField = GameObject.Find("Battle/Battle").transform;
		
		m_TutorialBattle.PrepareBattle(m_BattleField, MyEntryInfo, EnEntryInfo);
	}
	
	//-----------------------------------------
	// Delegate
	// 전투 종료...
	void On_BattleEnd(bool isWin)
	{
		TELSAVAN.Log("Result = " + isWin);
		// Members return to field stance first; the tutorial advances only if it is waiting on
		// "BattleEnd", and otherwise the current event is logged as an error.
		EndTutorialBattle();
		if (TutorialManager.PrgsEvent == "BattleEnd")
		{
			TutorialManager.OnNextStep(true);
		}
		else
		{
			TELSAVAN.LogError("TutorialBattle End = " + TutorialManager.PrgsEvent);
		}
	}
	
	public void StartTutorialBattle()
	{
		PlayerHeros.SetVipBuffs();
		
		// Paired with EndTutorialBattle: each non-null member is prepared here and finished there.
		for (var i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].ResetDummys();
				MyEntryInfo.Members[i].DungeonPrepare();
			}
		}
	}
	
	public void EndTutorialBattle()
	{
		for (var i = 0; i < MyEntryInfo.Members.Count; i++)
		{
			if (MyEntryInfo.Members[i] != null)
			{
				MyEntryInfo.Members[i].DungeonFinish();
				MyEntryInfo.Members[i].FieldStand();
			}
		}
	}
	
	public void FindCameraInScene()
	{
		GameObject B_Camera, P_Camera;
		
		const string battleRootName = "Battle";
		const string playerDummyName = "P_Dummy";

		GameObject mainCamera = GameObject.Find(battleRootName);
		TELSAVAN.Log("B_Camera not found! - Attached P_Dummy Object");
		// Instantiates the P_Dummy camera prefab, strips the "(Clone)" suffix and parents it at
		// the origin of the Battle root. The battle camera is the first child of the first child.
		B_Camera = (GameObject)(GameObject.Instantiate(Resources.Load("Prefabs/_Camera/" + playerDummyName, typeof(GameObject))));
		
		B_Camera.name = B_Camera.name.Replace("(Clone)", string.Empty);
		B_Camera.transform.parent = mainCamera.transform;
		B_Camera.transform.localPosition = Vector3.zero;
		
		P_Camera = B_Camera.transform.GetChild(0).gameObject;
		m_BattleCamera = P_Camera.transform.GetChild(0).gameObject;
		var pAnimation = P_Camera.GetComponent<Animation>();

		if (pAnimation)
		{
			// Logs the animation clip count when the component exists.
			TELSAVAN.Log(pAnimation.GetClipCount());
		}
		else
		{
			TELSAVAN.LogError("pAnimation is null");
		}
		AutoResolution.SetResolution(m_BattleCamera, false);
		AutoResolution.SetResolutionNGUI();
		m_BattleCamera.SetActive(true);
	}
	private void OnCollision(GameObject hit)
	{
		//과자박스 충돌
		IsCollisionHit = true;
		// The tagged collider sits on a child, and its parent is treated as the item. Gold is
		// destroyed at once with a sound. Other items hide a warning named after their own parent;
		// for example, a box under "Box1" hides "tutorial_warning_Box1". The item is then stored
		// and the pickup starts.
		if (hit.CompareTag("Item"))
		{
			var obj = hit.transform.parent.gameObject;
			if (obj.name.ToLower().Contains("gold"))
			{
				Destroy(obj);
				AudioLive.PlayClip("UI_Gold", true);
			}
			else
			{
				if (obj.name.ToLower().Contains("box"))
				{
					GameObject warningObj = UI_Utill.findGameObjectRecursively(GameObject.Find("Field"), "tutorial_warning_" + obj.transform.parent.gameObject.name);
					if (warningObj)
						warningObj.SetActive(false);
				}
				m_LastHitItem = obj;
				PlayerHeros.Player.gettingFieldItem(obj);
			}
		}
		else if (hit.CompareTag("Others"))
		{
			PlayerHeros.Player.FieldStand();
		}
		//몬스터 구출하기 전 충돌
		else if (hit.CompareTag("TutorialWarning") && !TutorialManager.m_bIsWarning)
		{
			TutorialManager.m_bIsWarning = true;
			PlayerHeros.Player.FieldStand();
			TutorialManager.PrgsEvent = "Warning";
			TutorialManager.ShowTextDialog(TutorialManager.m_CurrentConversation);
			Vector3 temp = PlayerHeros.Player.transform.position;
			temp.x += 2.0f;
			PlayerHeros.Player.transform.position = temp;
		}
	}
	
	//--------------------------------------------
	// Etc
	private void CollectAnimEnd(bool isTriggerObject, bool resume = true)
	{
		// The collider is disabled so the item can't be hit again during the 1.09 s before it is
		// destroyed.
		Collider collider = m_LastHitItem.GetComponentInChildren<Collider>();
		if (collider != null)
		{
			collider.enabled = false;

		}
		string boxName = m_LastHitItem.transform.parent.name;
		// The box type comes from the parent's name: Box1 grants the default weapon for the
		// player's ID, and Box2 grants 200 crystals.
		if (boxName.Contains("Box"))
		{
			m_LastHitItem.GetComponent<Animation>().Play("open_01");
			
			if (boxName == "Box1")
			{
				string weaponId = TutorialManager.GetTutorialDefaultWeapon(PlayerHeros.Player.Status.ID);
				ShowGetItemDlg("Weapon", weaponId, 1, "Unique");
				TutorialManager.ShowObject("t1000", false);
			}
			else if (boxName == "Box2")
			{
				ShowGetItemDlg("Crystal", "Crystal", 200, "Unique");
				TutorialManager.ShowObject("t1001", false);
			}
		}
		if (m_LastHitItem != null)
		{
			Destroy(m_LastHitItem, 1.09f);
			m_LastHitItem = null;
		}
		// Advances the tutorial whatever kind of item was collected.
		TutorialManager.OnNextStep(true);
	}
	
	private void ShowGetItemDlg(string _type, string _id, int _count, string grade)
	{
		// The dialog is created the first time it is needed and reused after that.
		if (m_kGetItemDlg == null)
			m_kGetItemDlg = NGUIScene.AddChild("Prefabs/Dungeon/GetItemDlg").GetComponent<GetItemDlg>();
		// Crystals build their own text from localization keys plus the count; for example, 200
		// appends " x 200".
		if (_type == "Crystal")
		{
			UI_Utill.setTexture(m_kGetItemDlg.iconSprite, "LobbyAtlas", "icon_cristal");
			string a = LocalizeManager.Translate("크리스탈");
			a = LocalizeManager.Translate("{0} 획득", a);
			a += string.Format(" x {0}", _count);
			m_kGetItemDlg.descLabel.text = a;
		}
		else
		{
			m_kGetItemDlg.SetData(_type, _id, _count, grade);
		}
		m_kGetItemDlg.ShowGetItemDlg();
	}
	
	public void EnemyWallDestroy()
	{
		Destroy(EnemyWall);
	}
}
