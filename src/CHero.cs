/*
 * Drives a player-controlled hero character. Awake sets up the CharacterController, the fixed
 * decoration and equipment-mesh slots and the render layer. Every later appearance change rebuilds
 * skinned meshes from the gender, face, hair, armor, weapon and costume recorded in Feature.
 * Movement is a set of state coroutines selected through executeState: touch, joystick, NavMesh
 * auto-move and server messages each fill targetPosition, moveDirection or the sync fields before
 * switching state, and the coroutines read those values every frame. NavMesh routes live in one
 * shared m_kNavPath that is walked corner by corner, and portal routing lets auto-move reach the
 * boss across areas that are not linked. Collisions, NPC dialogs, field items and trigger objects
 * pause control, play an animation and report back through the onColliderHit, onBattleReady and
 * mCollectAnimCallback delegates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Builds on inherited members that are not declared here (executeState, Status, dummys,
/// AnimationPlay, endAniEvent, GetGroundY, labelObj, lblNickname) and overrides the actor's setup,
/// nickname, stat and equipment hooks with hero-specific behaviour.
/// </summary>
public class CHero : CActor
{
	/// <summary>
	/// Every movement state moves the hero through this controller's Move call, which is also what
	/// raises OnControllerColliderHit; Awake fills it from the same GameObject when it is not
	/// already set.
	/// </summary>
	protected CharacterController ccontroller;
	[HideInInspector]
	public CFeature Feature = new CFeature();
	Camera mainCamera;
	/// <summary>
	/// The order matters: InitDecorationItems and InitEquipmentMeshs create the fixed dictionary
	/// keys that CalcEquipedStat, the Change methods and the decoration methods index directly.
	/// Calling any of those before Awake would throw KeyNotFoundException.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		name = "Hero";
		tag = "Hero";
		// Weapons, pickaxes and attached skinned meshes are put on this same "Character" layer, so
		// the whole hero renders and collides as one layer.
		gameObject.layer = LayerMask.NameToLayer("Character");
		
		if(ccontroller == null)
			ccontroller = GetComponent<CharacterController>();
		
		InitRenderObject();
		InitDecorationItems();
		InitEquipmentMeshs();
	}
	
	/// <summary>
	/// Runs only in scenes whose name contains "Lobby". It shows the nickname label while the hero
	/// is in front of the main camera and hides it when the hero is behind. The camera component is
	/// looked up once from PlayerControlManager.MainCamera and then cached.
	/// </summary>
	void LateUpdate()
	{
		if(Application.loadedLevelName.Contains("Lobby"))
		{
			if(mainCamera == null)
			{
				GameObject camObject = PlayerControlManager.MainCamera;
				mainCamera = camObject.GetComponent<Camera>();
			}
			
			// The viewport z value is the distance along the camera's forward axis. A hero 5 units
			// ahead gives z = 5, so the label shows; a hero behind the camera gives a negative z,
			// so the label is hidden instead of being drawn mirrored.
			if(mainCamera.WorldToViewportPoint(transform.position).z > 0)
				ShowNickname(true);
			else
				ShowNickname(false);
		}
	}
	
	/// <summary>
	/// Without Status the method does nothing. Otherwise it looks for a child transform named
	/// "fcamera", stores it as FaceCam and turns its Camera component off. When no such child
	/// exists, only an error is logged and FaceCam keeps its previous value.
	/// </summary>
	protected override void FindFaceCamera()
	{
		if(Status == null)		return;
		
		Transform camera = null;
		
		if(camera == null)
		{
			camera = Utils.FindChildByName("fcamera", transform);
		}
		
		if(camera != null)
		{
			FaceCam = camera.gameObject;
			FaceCam.GetComponent<Camera>().enabled = false;
		}
		else
		{
			TELSAVAN.LogError("not found fcamera!!!");
		}
	}
	
	GameObject speechObj;
	SpeechBubble speechBubble;
	/// <summary>
	/// Works only while the player has control. The first call loads the bubble prefab and replaces
	/// speechObj with a live instance, wires On_EndBubble and shows the text; later calls reuse
	/// that instance's SpeechBubble. If the prefab fails to load, speechObj stays null, so the next
	/// call tries the load again.
	/// </summary>
	public void ChatSpeechBubble(string chat)
	{
		if(!PlayerControlManager.IsControl)		return;
		
		if(speechObj == null)
		{
			speechObj = Resources.Load("Prefabs/SpeechBubble", typeof(GameObject)) as GameObject;
			if(speechObj)
			{
				speechObj = (GameObject)Instantiate(speechObj);
				speechBubble = speechObj.GetComponent<SpeechBubble>();
				if(speechBubble)
				{
					speechBubble.On_EndBubble = On_EndBubble;
					speechBubble.Text(this, chat, Color.black);
				}
			}
		}
		else if(speechBubble)
		{
			speechBubble.Text(this, chat, Color.black);
		}
	}
	/// <summary>
	/// Clearing speechObj makes the next ChatSpeechBubble call build a fresh bubble and rewire
	/// speechBubble, instead of reusing the bubble that just ended.
	/// </summary>
	public void On_EndBubble()
	{
		speechObj = null;
	}
	
	/// <summary>
	/// Refreshes the label text after a name change. Before ShowNickname has created the label,
	/// lblNickname is null and nothing happens.
	/// </summary>
	public void UpdateNickname()
	{
		if(lblNickname != null)
		{
			lblNickname.Text(this, Status.NAME);
		}
	}
	
	/// <summary>
	/// Appends an underscore and the first character of the lower-cased gender: "Male" gives "_m".
	/// Feature.Gender must be non-empty, or indexing [0] throws.
	/// </summary>
	public string GetGenderPostFix()
	{
		return "_" + Feature.Gender.ToLower()[0];
	}
	
	/// <summary>
	/// The label is created lazily on the first show and only deactivated on hide, so it is reused
	/// rather than reloaded. The hero whose Status.NAME matches the local player's gets a different
	/// colour from every other hero.
	/// </summary>
	public override void ShowNickname(bool active)
	{
		if(active)
		{
			if(labelObj == null)
			{
				labelObj = Resources.Load("Prefabs/Label_Nickname", typeof(GameObject)) as GameObject;
				labelObj = (GameObject)Instantiate(labelObj);
				
				if(Status.NAME == PlayerHeros.Player.Status.NAME)
				{
					lblNickname = labelObj.GetComponent<Label_Nickname>();
					lblNickname.Color("FF7800");
					lblNickname.Text(this, Status.NAME);
				}
				else
				{
					lblNickname = labelObj.GetComponent<Label_Nickname>();
					lblNickname.Color("ffffff");
					lblNickname.Text(this, Status.NAME);
				}
			}
			if(labelObj != null && labelObj.activeSelf == false)
				labelObj.SetActive(true);
		}
		else
		{
			if(labelObj != null)
				labelObj.SetActive(false);
		}
	}

	#region CONTROLLER
	/// <summary>
	/// Acts only when a touch move is in progress. Under full move sync with a completed lobby
	/// entry, it first tells the server the walk now runs from CurPosition to targetPosition, then
	/// idles the hero and clears the touch flag so the move is not stopped twice.
	/// </summary>
	void TouchMoveStop()
	{
		if(PlayerControlManager.IsTouchMove)
		{
			if(GameSetting.MoveSyncType == MoveSyncType.ALL 
			&& ClientNet.webSocket.LobbyIsCompleteEntry)
				ClientNet.webSocket.REQ_MoveToTarget(PlayerHeros.Player.Status.CHARID, this.CurPosition, targetPosition);

			
			executeState = State_StandIdle;
			PlayerControlManager.IsTouchMove = false;
		}
	}
	/// <summary>
	/// Receives objects the local player's hero bumps into that are not NPCs. MoveAndHit and
	/// State_MoveAndHit also invoke it once the hero reaches its target.
	/// </summary>
	public System.Action<GameObject> onColliderHit;
	private GameObject hitObject;
	private string charid;
	private bool iscontrol;
	/// <summary>
	/// CharacterController.Move raises this callback on contact. Objects whose name lacks
	/// "collision" are handled only for the local player's hero: NPC-tagged objects start a talk
	/// unless the move is manual, and any other object goes to onColliderHit. Objects named with
	/// "collision" but not "collision_floor" stop a touch walk, so walls halt the hero while floor
	/// contacts do not.
	/// </summary>
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		hitObject = hit.collider.gameObject;
		if(false == hitObject.name.Contains("collision") )
		{
			charid = PlayerHeros.Player.Status.CHARID;
			iscontrol = PlayerControlManager.IsControl;
			
			if(charid == this.Status.CHARID)
			{
				if(hitObject.CompareTag("NPC"))
				{
					if(m_bManualMove == false)		// 오토무브가 아닐 경우만
					{
						CNPC npc = hitObject.GetComponent<CNPC>();
						if(npc != null)
						{
							TouchMoveStop();
							TalkToNPC(npc);
						}
						else
						{
							TELSAVAN.LogError("Npc is null = " + hitObject.name);
						}
					}
				}
				else
				{
					// While control is paused, a registered listener is skipped and the hit is
					// dropped. With no listener, the next line does nothing anyway.
					if(!iscontrol && onColliderHit != null)		return;
					
					if(onColliderHit != null)		onColliderHit(hitObject);
				}
			}
		}
		else
		{
			if(false == hitObject.name.Contains("collision_floor") )
			{
				TouchMoveStop();
			}
		}
	}
	
	void OnCollisionEnter(Collision col)
	{
	}
	
	void OnTriggerEnter(Collider other)
	{
	}
	
	/// <summary>
	/// While the controller is disabled, every movement state skips its Move call but still snaps
	/// the hero to the ground, so the hero runs in place.
	/// </summary>
	public void CController(bool active)
	{
		ccontroller.enabled = active;
	}
	public Vector3 CControllerVelocity
	{
		get { return ccontroller.velocity; }
	}
	#endregion

	#region State_Controller
	/// <summary>
	/// This target is shared by every walking state. Each state overwrites its y with the hero's
	/// own height before steering, so only horizontal distance drives arrival.
	/// </summary>
	protected Vector3 targetPosition;
	protected Vector3 moveDirection;
	/// <summary>
	/// Set true for touch and joystick moves and false for MoveToTarget and NavMesh auto-moves. NPC
	/// collisions open a dialog only while it is false, which is the auto-move case.
	/// </summary>
	bool m_bManualMove;
	
	/// <summary>
	/// Walks in a straight line with no NavMesh. The touch point's height is replaced by the hero's
	/// own and then snapped with GetGroundY. AutoMoveToPosition and AutoMoveInField fall back to
	/// this whenever path-finding fails.
	/// </summary>
	public void MoveToTarget(Vector3 touchPoint, GameObject touchObject=null)
	{
		targetPosition = GetGroundY(this, new Vector3(touchPoint.x, transform.position.y, touchPoint.z));
		executeState = State_MoveToTarget;
		
		m_bManualMove = false;
	}
	
	/// <summary>
	/// Cancels any auto-move and then asks AutoMoveToPosition for a NavMesh route. That call clears
	/// m_bManualMove, so it has to be set back to true afterwards for the move to count as manual.
	/// </summary>
	public void MoveToTouch(Vector3 touchPoint)
	{
		StopAutoMove();
		targetPosition = new Vector3(touchPoint.x, transform.position.y, touchPoint.z);
		AutoMoveToPosition(targetPosition);
		
		m_bManualMove = true;
	}
	
	/// <summary>
	/// A zero vector means the stick was released, so the hero goes idle. A non-zero vector only
	/// updates moveDirection while the joystick state is already running; the state is switched,
	/// and any auto-move stopped, only on the first frame of input, so the running coroutine is not
	/// restarted every frame.
	/// </summary>
	public virtual void MoveByJoystick(Vector3 moveDir)
	{
		m_bManualMove = true;
		if(moveDir != Vector3.zero)
		{
			moveDirection = moveDir;
			if(executeState != State_MoveByJoystick)
			{
				StopAutoMove();
				executeState = State_MoveByJoystick;
			}
		}
		else
		{
			executeState = State_StandIdle;
		}
	}
	#endregion
	
	#region NET_State_Controller
	/// <summary>
	/// Speed factor applied by the network-driven movement states. Each network move command resets
	/// it to 1.
	/// </summary>
	float vel = 1;
	/// <summary>
	/// Makes a remote hero walk from where it currently stands toward targetPos, using
	/// State_NETMoveToTarget.
	/// </summary>
	public void NET_MoveToTarget(Vector3 curPos, Vector3 targetPos)
	{
		vel = 1;
		float dist = Vector3.Distance(transform.position, curPos);
		targetPosition = targetPos;
		executeState = State_NETMoveToTarget;
	}
	
	/// <summary>
	/// Here move == 1 means the remote player is still moving. In that case the hero heads toward
	/// the reported position curPos rather than along targetDir, and teleports there when 12 or
	/// more units away; the direction is computed before the teleport. Example: 15 units off means
	/// the hero snaps to curPos and keeps the old heading. When stopped, a hero 12 or more units
	/// away snaps and idles, and a nearer one walks to curPos by NavMesh.
	/// </summary>
	public void NET_MoveByJoystick(Vector3 curPos, float move, Vector3 targetDir)
	{
		float dist = Vector3.Distance(transform.position, curPos);
		if(move == 1)
		{
			vel = 1;
			
			Vector3 dir;
			if(transform.position != curPos)
			{
				dir = curPos - this.transform.position;
				dir = dir.normalized;
			}
			else
			{
				dir = transform.forward;
			}
			
			if(dist >= 12)	transform.position = curPos;
			
			moveDirection = dir;
			if(executeState != State_NETMoveByJoystick)
				executeState = State_NETMoveByJoystick;
		}
		else
		{
			if(dist >= 12)
			{
				transform.position = curPos;
				executeState = State_StandIdle;
			}
			else
			{
				AutoMoveToPosition(curPos);
			}
		}
	}
	
	public void NET_CharMove(Vector3 pos, Vector3 velocity, Quaternion rot, float delayTime)
	{
		// Resetting syncTime restarts the interpolation in State_NETCharMove for each packet.
		// lastSyncTime keeps this packet's time so the next packet can measure the interval
		// between them.
		syncTime = 0;
		syncDelay = delayTime - lastSyncTime;
		lastSyncTime = delayTime;
		// Extrapolates the received position by the time between the last two packets. Example:
		// pos (0,0,0), velocity (2,0,0), packets at 1.0 and 1.5 give syncDelay 0.5 and a target of
		// (1,0,0). The first packet, with none before it, is not extrapolated.
		syncPosition = pos + (velocity * (syncDelay != delayTime ? syncDelay : 0));
		syncRotation = rot;
		executeState = State_NETCharMove;
	}
	#endregion
	
	/// <summary>
	/// These targets and timers are written by NET_CharMove and consumed each frame by
	/// State_NETCharMove. syncDelay is the interval between the last two packets, syncTime is the
	/// time elapsed since the latest one, and lastSyncTime is the latest packet's time.
	/// </summary>
	protected Vector3 syncPosition;
	protected Quaternion syncRotation;
	protected float syncDelay = 0;
	protected float syncTime = 0;
	protected float lastSyncTime = 0;
	
	#region State_MoveAndHit
	/// <summary>
	/// The object that MoveAndHit or MoveAndMenu is approaching; it is passed to onColliderHit or
	/// CharMenu on arrival.
	/// </summary>
	private GameObject waitHitObject;
	public bool IsWaitHitObject;		// 몬스터 종료 애니메이션 시점에 체크해야할 나머지 애님 타임을 체크하기 위해...
	/// <summary>
	/// When the hero is already within 1 unit of the object, the hit callback fires at once.
	/// Otherwise the hero walks to hitPoint at its own height. Example: an object 3 units away
	/// starts State_MoveAndHit, which fires the callback once within 1.01 units.
	/// </summary>
	public void MoveAndHit(Vector3 hitPoint, GameObject hitObject)
	{
		waitHitObject = hitObject;
		
		float dist = Vector3.Distance(hitObject.transform.position, transform.position);
		if(dist <= 1f)
		{
			if(onColliderHit != null)
				onColliderHit(waitHitObject);
		}
		else
		{
			targetPosition = new Vector3(hitPoint.x, transform.position.y, hitPoint.z);
			executeState = State_MoveAndHit;
		}
	}
	
	/// <summary>
	/// Walks toward the object's position. State_MoveAndMenu opens the character menu if the hero
	/// ends up within 1.8 units.
	/// </summary>
	public void MoveAndMenu(GameObject hitObject)
	{
		waitHitObject = hitObject;
		targetPosition = hitObject.transform.position;
		executeState = State_MoveAndMenu;
	}
	
	
	[HideInInspector]
	public CNPC talkNPC;
	/// <summary>
	/// First stops the hero and, under full move sync, tells the server it has stopped. The NPCs
	/// named "Nike" and "Ortar" are then refused while their level limits are closed; the hero
	/// stays idle but IsTouchMove is left as it was. An NPC with canTalk false is still recorded in
	/// talkNPC, but no dialog opens. Otherwise the screen fades to black and then opens the dialog
	/// and runs onOpen.
	/// </summary>
	public void TalkToNPC(CNPC npc, System.Action onOpen = null)
	{
		if(GameSetting.MoveSyncType == MoveSyncType.ALL 
		&& ClientNet.webSocket.LobbyIsCompleteEntry)
			ClientNet.webSocket.REQ_MoveByJoystick(PlayerHeros.Player.Status.CHARID, this.CurPosition, false, Vector3.zero);
		
		executeState = State_StandIdle;
		
		if(npc.name == "Nike" && !LevelLimitData.IsOpen("Labyrinth1", true)
		|| npc.name == "Ortar" && !LevelLimitData.IsOpen("Farm", true) )
		{
			return;
		}

		PlayerControlManager.IsTouchMove = false;
		talkNPC = npc;
		if(talkNPC.canTalk == false)	return;
		
		if(m_bManualMove == false)		// 오토무브가 아닐 경우만
		{
			// Marking the move as manual also stops NPC collisions from opening another dialog,
			// because OnControllerColliderHit only talks when m_bManualMove is false.
			m_bManualMove = true;
			LobbyScene.SetAutoMoveTarget(null);
		}
		
		AutoFade.StartFadeQueued(Color.black, ()=>{
			On_OpenDialog();
			if(onOpen != null)	onOpen();
		});
	}
	
	/// <summary>
	/// Opens an NPC's dialog directly, without the fade. It hides the player and main camera, opens
	/// LobbyMain showing the head only, and for the NPC named "Toby" picks the unit or item gacha
	/// close route by type. It then closes the box straight away and hands the NPC to CNPC's
	/// camera-sequence end.
	/// </summary>
	public void OpenDialog(CNPC npc, string type)
	{
		PlayerHeros.Player.SetActive(false);
		PlayerControlManager.MainCamera.SetActive(false);
		LobbyMain lobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if(lobbyMain != null)
		{
			lobbyMain.Open();
			lobbyMain.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);
		}
		
		talkNPC = npc;
		talkNPC.TalkTo();
		NPCDialogBox npcDialogBox = NPCDialogBox.Create(true);
		if(npc.name == "Toby")
		{
			if (type == "UnitGacha") 
			{
				npcDialogBox.On_CloseToUnitGacha();
			} 
			else 
			{
				npcDialogBox.On_CloseToItemGacha();
			}
		}
		
		npcDialogBox.Close();
		CNPC.SequenceNPC = npc;
		CNPC.CameraSequenceEnd();
	}
	
	/// <summary>
	/// Needs talkNPC set, which TalkToNPC does before the fade. It mirrors On_CloseDialog:
	/// LobbyMain closes, the player and main camera are hidden, and a new dialog box is set up for
	/// the local player and this NPC.
	/// </summary>
	public NPCDialogBox On_OpenDialog()
	{
		LobbyMain lobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if(lobbyMain != null)
		{
			lobbyMain.Close();
		}
		
		PlayerHeros.Player.SetActive(false);
		PlayerControlManager.MainCamera.SetActive(false);
		
		talkNPC.TalkTo();
		NPCDialogBox npcDialogBox = NPCDialogBox.Create(true);
		npcDialogBox.InitDialog(PlayerHeros.Player, talkNPC);
		
		return npcDialogBox;
	}
	
	/// <summary>
	/// Undoes On_OpenDialog: it ends and forgets the talk, then shows the player and the camera
	/// again. Control resumes unless TutorialManager.IsPrgsTutorial(-1) reports a tutorial in
	/// progress.
	/// </summary>
	public void On_CloseDialog()
	{
		if(talkNPC != null)
		{
			talkNPC.EndTalk();
			talkNPC = null;
		}
		
		PlayerHeros.Player.SetActive(true);
		if(PlayerControlManager.MainCamera != null)
		{
			PlayerControlManager.MainCamera.SetActive(true);
		}
		
		if(TutorialManager.IsPrgsTutorial(-1) == false)
			PlayerControlManager.Resume();
	}
	#endregion
	
	#region BattleReady
	
	public System.Action<CMonster> onBattleReady;
	public bool IsBattleReady = false;
	public CMonster CurBattleMonster = null;   
	CMonster battleMonster;
	
	/// <summary>
	/// Returns false without doing anything if the hero is already in battle-ready idle or a battle
	/// monster is still assigned, so a second encounter cannot start on top of the first. On
	/// success it records the monster, pauses control and lets BattleReady raise onBattleReady.
	/// </summary>
	public bool OnBattleReady_t(CMonster monster)
	{
		if(executeState == State_BattleReadyIdle)			return false;
		if(CurBattleMonster != null)			return false;
		
		IsBattleReady = true;
		CurBattleMonster = monster;
		executeState = State_BattleReadyIdle;
		PlayerControlManager.Pause();
		StartCoroutine(BattleReady(monster));
		
		return true;
	}
	
	/// <summary>
	/// Raises onBattleReady immediately, without the 0.3 second delay that BattleReady uses.
	/// </summary>
	private void BattleReadyBoss(CMonster monster)
	{
		if(onBattleReady != null)
		{
			onBattleReady(monster);
			monster = null;
		}
	}
	
	/// <summary>
	/// The listener is checked before the wait and invoked after it, so the 0.3 second pause
	/// happens only when someone is listening.
	/// </summary>
	IEnumerator BattleReady(CMonster monster)
	{
		if(onBattleReady != null)
		{
			yield return new WaitForSeconds(0.3f);
			onBattleReady(monster);
			monster = null;
		}
	}
	
	/// <summary>
	/// Pauses control and switches to State_BattleVictory, which plays the class-specific victory
	/// animation.
	/// </summary>
	public void StageWin()
	{
		executeState = State_BattleVictory;
		PlayerControlManager.Pause();
	}
	#endregion
	
	#region FILED_ITEM
	/// <summary>
	/// Turns the hero to face the item through State_TurnToTarget, passing the item's name as the
	/// argument for after the turn. Any previous after-turn handler is cleared so it does not fire
	/// for this item.
	/// </summary>
	public virtual void GettingItem(GameObject itemObj)
	{
		turnTarget = itemObj;
		On_TurnAfterEvent = null;
		turnAfterArg = itemObj.name;
		executeState = State_TurnToTarget;
	}
	
	/// <summary>
	/// Remembers the monster and turns to face it, with no after-turn handler or argument.
	/// </summary>
	public virtual void TurnToMonster(CMonster bmonster)
	{
		battleMonster = bmonster;
		turnTarget = bmonster.gameObject;
		On_TurnAfterEvent = null;
		turnAfterArg = string.Empty;
		executeState = State_TurnToTarget;
	}
	
	/// <summary>
	/// Makes the player unbeatable until State_GetFieldItem exits, turns to the item and hides the
	/// weapon. The item name chooses the animation and sound: "Plant" digs, "Ore" mines with a
	/// pickaxe, and any other name uses the making animation.
	/// </summary>
	public void gettingFieldItem(GameObject itemObj)
	{
		PlayerHeros.unbeatable = true;
		
		Vector3 pos = itemObj.transform.position;
		// Levelling the look-at point to the hero's height keeps LookAt from tilting the hero
		// toward a higher or lower item.
		pos.y = transform.position.y;
		transform.LookAt(pos);
		
		SetWeaponVisible(false);
		if(itemObj.name == "Plant")
		{
			strCollectAnim = "collect_01";
			
			AudioLive.PlayClip("UI_Dig_Plant", true);
		}
		else if(itemObj.name == "Ore")
		{
			AudioLive.PlayClip("mining", true);
			strCollectAnim = "mining_01";
			
			Transform handDummy = dummys.GetDummy("rhand");
			// The pickaxe is created under the right-hand dummy only once; later mining reuses it
			// by activating it again.
			Transform pickObj = handDummy.Find("PickAx");
			if(pickObj == null)
			{
				GameObject obj = ResourceDB.GetInstance("PickAx", handDummy.position, handDummy.rotation);
				obj.name = "PickAx";
				obj.transform.parent = handDummy;
				obj.layer = LayerMask.NameToLayer("Character");
				obj.renderer.castShadows = true;
				obj.renderer.receiveShadows = false;
				obj.renderer.useLightProbes = true;
			}
			else
			{
				pickObj.gameObject.SetActive(true);
			}
			
			// SetWeaponVisible(false) has just disabled the hand dummy, so it is re-enabled to
			// show the pickaxe. The equipped weapon, which AttachWeapon names "rhand", is hidden
			// under it instead.
			handDummy.gameObject.SetActive(true);
			handDummy.Find("rhand").gameObject.SetActive(false);
		}
		else
		{
			AudioLive.PlayClip("UI_BoxOpen", true);
			strCollectAnim = "making_01";
		}
		this.CollectItemType = strCollectAnim;
		this.CollectItemObj = itemObj;
		
		PlayerControlManager.Pause();
		executeState = State_GetFieldItem;
		IsWaitHitObject = true;
	}
	#endregion

	#region TRIGGER_OBJECT
	/// <summary>
	/// Raised when a collect or trigger animation finishes. Its first argument is true from
	/// State_TriggerObject and false from State_GetFieldItem.
	/// </summary>
	public System.Action<bool, bool> mCollectAnimCallback;
	TriggerObject triggerObject;
	
	/// <summary>
	/// Faces the lever, hides the weapon, pauses control and plays the making animation through
	/// State_TriggerObject. With bShowCinema set and auto-fire groups present, the field trigger
	/// starts right away only if every other condition trigger in the first group is already done;
	/// any unfinished one returns early.
	/// </summary>
	public void Pull_Lever(GameObject itemObj, bool bShowCinema = true)
	{
		triggerObject = itemObj.GetComponent<TriggerObject>();
		Vector3 pos = itemObj.transform.position;
		pos.y = transform.position.y;
		transform.LookAt(pos);
		
		SetWeaponVisible(false);
		strCollectAnim = "making_01";
		
		PlayerControlManager.Pause();
		executeState = State_TriggerObject;

		if(bShowCinema)
		{
			if(triggerObject.m_AutoFire.Count > 0)
			{
				foreach(TriggerObject aTrigger in triggerObject.m_AutoFire[0].m_Conditions)
				{
					if(aTrigger != triggerObject && aTrigger.IsDone == false)	return;
				}
				
				PlayerControlManager.StartFieldTrigger(0f);
			}
		}
	}
	/// <summary>
	/// Same facing, weapon hiding, pause and animation as Pull_Lever, but it stores no trigger
	/// object and starts no cinema.
	/// </summary>
	public void Open_Gate(GameObject itemObj)
	{
		Vector3 pos = itemObj.transform.position;
		pos.y = transform.position.y;
		transform.LookAt(pos);
		
		SetWeaponVisible(false);
		strCollectAnim = "making_01";
		
		PlayerControlManager.Pause();
		executeState = State_TriggerObject;
	}
	#endregion
	
	/// <summary>
	/// The transform saved by SetScenarioPostion(false) and restored by SetScenarioPostion(true).
	/// </summary>
	Vector3 org_pos;
	Quaternion org_rot;
	Transform org_parent;
	
	/// <summary>
	/// Must be called with false before true. false saves position, rotation and parent, hides the
	/// player and pauses control; true restores whatever was last saved and resumes. Calling true
	/// first applies the fields' default values.
	/// </summary>
	public void SetScenarioPostion(bool bRestore)
	{
		PlayerHeros.Player.SetActive(bRestore);

		if(bRestore)
		{
			transform.position = org_pos;
			transform.rotation = org_rot;
			transform.parent = org_parent;
			
			PlayerControlManager.Resume();
		}
		else
		{
			org_pos = transform.position;
			org_rot = transform.rotation;
			org_parent = transform.parent;
			PlayerControlManager.Pause();
		}
	}
	
	#region Auto_Move_Action
	/// <summary>
	/// A single path shared by both auto-move entry points and their states. Index 1 is the first
	/// corner after the start point, which is where walking begins.
	/// </summary>
	NavMeshPath m_kNavPath = new NavMeshPath();
	int m_NavPathIndex = 1;
	public System.Action On_StopAutoMove;
	
	/// <summary>
	/// A null NPC does nothing. The lobby's auto-move target is cleared before pathing and set to
	/// this NPC only afterwards.
	/// </summary>
	public void AutoMoveToPosition(CNPC aTagetNPC)
	{
		if(aTagetNPC == null)		return;
		
		LobbyScene.SetAutoMoveTarget(null);
		AutoMoveToPosition(aTagetNPC.transform.position);
		LobbyScene.SetAutoMoveTarget(aTagetNPC);
	}
	
	/// <summary>
	/// The start is lifted 0.01 above the hero. If the direct path does not reach the target, both
	/// ends are snapped to the NavMesh within 10 units and linkage is checked again; any failure
	/// falls back to a straight-line MoveToTarget. Example: corners [start, A, B] walk A then B,
	/// and the server is told about A first.
	/// </summary>
	public void AutoMoveToPosition(Vector3 targetPos)
	{
		Vector3 start = transform.position + new Vector3(0, 0.01f, 0);

		if (IsLinkedRotue(start, targetPos) == false)
		{
			NavMeshHit hit = new NavMeshHit();
			if(NavMesh.SamplePosition(start, out hit, 10.0f, NavMesh.AllAreas) == false)
			{
				MoveToTarget(targetPos);
				return;
			}
			
			start = hit.position;
			if(NavMesh.SamplePosition(targetPos, out hit, 10.0f, NavMesh.AllAreas) == false)
			{
				MoveToTarget(targetPos);
				return;
			}
			targetPos = hit.position;
			
			if(IsLinkedRotue(start, targetPos) == false)
			{
				MoveToTarget(targetPos);
				return;
			}
		}
		
		if (!NavMesh.CalculatePath(start, targetPos, NavMesh.AllAreas, m_kNavPath))
		{
			MoveToTarget(targetPos);
			return;
		}

		// One corner or none means there is no segment to walk.
		if (m_kNavPath.corners.Length < 2)
		{
			MoveToTarget(targetPos);
			return;
		}
		
		m_NavPathIndex = 1;
		
		// 높이 보정
		for(int i = 0; i < m_kNavPath.corners.Length; i++)
		{
			m_kNavPath.corners[i] = GetGroundY(this, m_kNavPath.corners[i]);
		}
		
		if(GameSetting.MoveSyncType == MoveSyncType.ALL 
		&& ClientNet.webSocket.LobbyIsCompleteEntry
		&& this == PlayerHeros.Player)
		{
			ClientNet.webSocket.REQ_MoveToTarget(PlayerHeros.Player.Status.CHARID, this.CurPosition, m_kNavPath.corners[1]);
		}
		
		executeState = State_AutoMoveToTarget;
		m_bManualMove = false;
	}
	
	public void StopAutoMove(bool sendEvent=true)
	{
		LobbyScene.SetAutoMoveTarget(null);
		executeState = State_StandIdle;
		if(sendEvent && On_StopAutoMove != null)	On_StopAutoMove();
	}
	
	/// <summary>
	/// Counts as linked when a path is found and its last corner lies within 1 horizontal unit of
	/// the end, so a partial path that stops short fails. Example: end (5,0,5) with last corner
	/// (5,2,5.5) gives a distance of 0.5, which is linked.
	/// </summary>
	public static bool IsLinkedRotue(Vector3 start, Vector3 end)
	{
		NavMeshPath kNavPath = new NavMeshPath();
		if (NavMesh.CalculatePath(start, end, NavMesh.AllAreas, kNavPath))
		{
			Vector3 kLastPoint = kNavPath.corners[kNavPath.corners.Length-1];
			end.y = kLastPoint.y = 0;
			float fDist = Vector3.Distance(end, kLastPoint);
			if(fDist <= 1)		return true;
		}
		
		return false;
	}
	
	//auto룽 이동으로 보스쪽으로 갈때 다리를 건너가야함, 다리가 끝나는 지점에 포탈이 항상 존재하고 포탈을 따라 가므로 최적화 함
	public void MoveToBoss()
	{
		Vector3 curPos = transform.position;
		Vector3 finalPos = curPos;
		
		GameObject boss_Dummy = GameObject.Find("Boss_Dummy");
		if(boss_Dummy)
		{
			finalPos = boss_Dummy.transform.position;
		}
		
		if(curPos == finalPos)		return;
		
		NavMeshHit hit = new NavMeshHit();
		if(NavMesh.SamplePosition(curPos, out hit, 10.0f, NavMesh.AllAreas) == false)
		{
			return;
		}
		
		curPos = hit.position;
		if(GetRoute(curPos, ref finalPos))
		{
			AutoMoveToPosition(finalPos);
		}
		
		EventManager.dispatchEvent("MoveToBoss", null);
	}
	
	/// <summary>
	/// A static stack shared by every hero. It holds the portals on the current GetRoute chain so
	/// that revisiting one ends that branch.
	/// </summary>
	private static Stack<PortalTriggerObject> stackPotals = new Stack<PortalTriggerObject>();
	/// <summary>
	/// Depth-first search through portals. If end is reachable directly, the result is true and end
	/// is unchanged. Otherwise each portal reachable from start is tried by recursing from its
	/// m_TargetPosition, and on success end becomes that portal's position. Example: start reaches
	/// P1, and P1's exit reaches the boss, so end becomes P1 and the hero walks to P1 first.
	/// </summary>
	public bool GetRoute(Vector3 start, ref Vector3 end)
	{
		if(IsLinkedRotue(start, end))		return true;
		
		PortalTriggerObject[] portals = GameObject.FindObjectsOfType<PortalTriggerObject>();
		foreach(var value in portals)
		{
			Vector3 portalPos = value.transform.position;
			if(IsLinkedRotue(start, portalPos))
			{
				if(stackPotals.Contains(value))
				{
					stackPotals.Pop();
					return false;
				}
				
				stackPotals.Push(value);
				Vector3 nextPos = value.m_TargetPosition.position;
				if(GetRoute(nextPos, ref end))
				{
					stackPotals.Pop();
					end = portalPos;
					return true;
				}
			}
		}
		
		if(stackPotals.Count>0)		stackPotals.Pop();
		return false;
	}
	
	/// <summary>
	/// Returns the walking length of the NavMesh path between the snapped ends, or false when
	/// either end cannot be snapped within 10 units or the ends are not linked. Example: corners
	/// (0,0,0), (3,0,4), (3,0,10) give 0 + 5 + 6 = 11.
	/// </summary>
	bool GetLinkedDistance(Vector3 start, Vector3 end, out float dist)
	{
		NavMeshHit hit = new NavMeshHit();
		dist = 0;
		
		if(NavMesh.SamplePosition(start, out hit, 10.0f, NavMesh.AllAreas) == false)
		{
			return false;
		}
		start = hit.position;
		
		if(NavMesh.SamplePosition(end, out hit, 10.0f, NavMesh.AllAreas) == false)
		{
			return false;
		}
		end = hit.position;
		
		if(IsLinkedRotue(start, end) == false)		return false;
		
		NavMeshPath path = new NavMeshPath();
		if (!NavMesh.CalculatePath(start, end, NavMesh.AllAreas, path))
		{
			return false;
		}
		
		Vector3 pre = start;
		foreach(var value in path.corners)
		{
			dist += Vector3.Distance(pre, value);
			pre = value;
		}
		
		return true;
	}
	
	/// <summary>
	/// Picks the nearest reachable target by path length, with drop items and living non-boss
	/// monsters competing for one minimum. The boss is chosen only when no candidates exist at all.
	/// When candidates exist but none is reachable, the hero takes the first reachable portal whose
	/// exit does not already reach the boss, and otherwise falls back to MoveToBoss.
	/// </summary>
	public void AutoMoveInField()
	{
		Vector3 curPos = transform.position;
		
		bool isMoveBoss = true;
		float minLength = float.MaxValue;
		GameObject nextObject = null;			// 드랍 아이템이 없고, 몬스터가 없고, 보스를 잡은상태가 아니면 몬스터를 선택해 주어야한다.
		foreach(RandomeTile.ObjectPosInfo aInfo in RandomeTile.DropItemList)
		{
			if(aInfo.go == null)		continue;
			
			isMoveBoss = false;
			
			float dist = 0;
			if(GetLinkedDistance(curPos, aInfo.go.transform.position, out dist) == false)		continue;
			
			if(dist < minLength)
			{
				minLength = dist;
				nextObject = aInfo.go;
			}
		}
		
		foreach(RandomeTile.MonsterPosInfo aInfo in RandomeTile.DungeonMonsterList)
		{
			if(aInfo.go == null || aInfo.boss)		continue;
			
			CMonster monster = aInfo.go.GetComponent<CMonster>();
			if(monster == null || monster.Status.IsDie)		continue;
			isMoveBoss = false;
			
			float dist = 0;
			if(GetLinkedDistance(curPos, aInfo.go.transform.position, out dist) == false)		continue;
			
			if(dist < minLength)
			{
				minLength = dist;
				nextObject = aInfo.go;
			}
		}
		
		if(isMoveBoss)
		{
			MoveToBoss();
			return;
		}
		
		if(!isMoveBoss && nextObject == null)
		{
			GameObject boss_Dummy = GameObject.Find("Boss_Dummy");
			PortalTriggerObject[] portals = GameObject.FindObjectsOfType<PortalTriggerObject>();
			foreach(var value in portals)
			{
				Vector3 portalPos = value.transform.position;
				if(IsLinkedRotue(curPos, portalPos))
				{
					if(IsLinkedRotue(value.m_TargetPosition.position, boss_Dummy.transform.position))		continue;
					
					AutoMoveInField(value.gameObject);
					return;
				}
			}

			MoveToBoss();
			return;
		}
		
		AutoMoveInField(nextObject);
	}
	
	/// <summary>
	/// Uses the same snapping and fallback as AutoMoveToPosition but sends nothing to the server.
	/// It also remembers the target so State_ForceMoveAutoTarget can close the last gap to it.
	/// </summary>
	public void AutoMoveInField(GameObject target)
	{
		if(target == null)		return;

		Vector3 targetPos = target.transform.position;
		Vector3 start = transform.position + new Vector3(0, 0.01f, 0);
		
		if (IsLinkedRotue(start, targetPos) == false)
		{
			NavMeshHit hit = new NavMeshHit();
			if(NavMesh.SamplePosition(start, out hit, 10.0f, NavMesh.AllAreas) == false)
			{
				MoveToTarget(targetPos);
				return;
			}
			
			start = hit.position;
			if(NavMesh.SamplePosition(targetPos, out hit, 10.0f, NavMesh.AllAreas) == false)
			{
				MoveToTarget(targetPos);
				return;
			}
			targetPos = hit.position;
			
			if(IsLinkedRotue(start, targetPos) == false)
			{
				MoveToTarget(targetPos);
				return;
			}
		}
		
		if (!NavMesh.CalculatePath(start, targetPos, NavMesh.AllAreas, m_kNavPath))
		{
			MoveToTarget(targetPos);
			return;
		}

		if (m_kNavPath.corners.Length < 2)
		{
			MoveToTarget(targetPos);
			return;
		}
		
		m_NavPathIndex = 1;
		
		// 높이 보정
		for(int i = 0; i < m_kNavPath.corners.Length; i++)
		{
			m_kNavPath.corners[i] = GetGroundY(this, m_kNavPath.corners[i]);
		}
		
		automoveTargetInField = target;
		executeState = State_AutoMoveInField;
		m_bManualMove = false;
	}
	#endregion
	
	#region EQUIPMENT
	
	// 현재 착용한 장비들로부터 스텟을 가져  와서 최종 스텟 갱신
	
	private float move_speed;
	/// <summary>
	/// Applies the speed that CalcEquipedStat last computed.
	/// </summary>
	public void SetLobbyMoveSpeed()
	{
		SetMoveSpeed(move_speed);
	}
	
	/// <summary>
	/// After the base stats are computed, costume percentages raise ATK, DEF and HP with
	/// truncation, add flat evade and critical values, and scale move speed. Example: ATK 105 with
	/// Attack 15 gives 105 + 15 = 120 (15.75 truncated), and Speed_constant 1 with MoveSpeed 10
	/// gives 1.1. MaxHP and HP_t are then reset to the new HP.
	/// </summary>
	public override void CalcEquipedStat()
	{
		base.CalcEquipedStat();
		
		LobbyManager.SetDefaultLobbySpeed(this);
		move_speed = this.Speed_constant;
		
		foreach(KeyValuePair<DecorationSlot, InvenItem> pairs in DecorationItems)
		{
			if(pairs.Value != null)
			{
				switch(pairs.Key)
				{
				case DecorationSlot.Costume :
				{
					CostumeItem item  = pairs.Value as CostumeItem;
					CostumeInfo info = (CostumeInfo)item.GetStaticInfo();
					// Skips only this costume entry; the loop goes on to the next slot.
					if(info == null)	continue;
					Status.ATK += (int)(Status.ATK * (info.Attack / 100f));
					Status.DEF += (int)(Status.DEF * (info.Defence / 100f));
					Status.HP += (int)(Status.HP * (info.HP / 100f));
					Status.EVADE += info.Evade;
					Status.CRI += info.Cri;
					Status.CRIDG += info.Cri_Dmg;
					
					move_speed += Speed_constant * info.MoveSpeed / 100f;
					break;
				}
				case DecorationSlot.Head :
					break;
				case DecorationSlot.Wing :
					break;
				case DecorationSlot.Tail :
					break;
				case DecorationSlot.Pet :
					break;
				}
			}
		}
		
		Status.MaxHP = Status.HP;
		Status.HP_t = Status.HP;
		
		SetLobbyMoveSpeed();
	}
	
	/// <summary>
	/// Applies the appearance and gear by id, in the order gender, armor, weapon, face, hair style
	/// and hair colour. Unlike the item overload, it does not recompute stats.
	/// </summary>
	public void PresetEquipment(string gender, string faceType, string hairStyle, string hairColor, string armorId, string weaponId, string item1_Id, string item2_Id, string item3_Id, string item4_Id)
	{
		ChangeGender(gender);
		ChangeArmor(armorId);
		ChangeWeapon(weaponId);
		ChangeFace(faceType);
		ChangeHairStyle(hairStyle);
		ChangeHairColor(hairColor);
	}
	
	public void PresetEquipment(string gender, string faceType, string hairStyle, string hairColor
	, EquipItem armorItem, EquipItem weaponItem, EquipItem Item1, EquipItem Item2
	, EquipItem Item3, EquipItem Item4)
	{
		// The gender is set first so that every mesh attached afterwards gets the matching gender
		// suffix; stats are recomputed last, once everything is attached.
		ChangeGender(gender);
		PresetEquipment(armorItem, weaponItem, 
						Item1, Item2, Item3, Item4);
		
		ChangeFace(faceType);
		ChangeHairStyle(hairStyle);
		ChangeHairColor(hairColor);
		
		CalcEquipedStat();
	}
	
	/// <summary>
	/// Sets the level on every entry with this id; an unknown id changes nothing.
	/// </summary>
	public void SetSkillLv(string skillID, int lv)
	{
		if(SkillInfoList != null && SkillInfoList.Count >0)
		{
			for(int i=0; i< SkillInfoList.Count; i++)
			{
				if(SkillInfoList[i].Id == skillID)
				{
					SkillInfoList[i].Level = lv;
				}
			}
		}
	}
	
	/// <summary>
	/// Reattaches the face, hair style and armor so their model names get the new gender's suffix.
	/// An empty gender is ignored.
	/// </summary>
	public void ChangeGender(string gender)
	{ 
		if(string.IsNullOrEmpty(gender))		return;
		
		Feature.Gender = gender;
		
		ChangeFace(Feature.FaceType);
		ChangeHairStyle(Feature.HairStyle);
		ChangeArmor(Feature.ArmorId);
	}

	/// <summary>
	/// Example: face "F1" with gender "Female" attaches the model "F1_f".
	/// </summary>
	public void ChangeFace(string faceType)
	{
		if(string.IsNullOrEmpty(faceType))		return;

		Feature.FaceType = faceType;
		faceType = faceType + "_" + Feature.Gender.ToLower()[0];
		
		AttachModel(faceType, transform);
	}
	
	/// <summary>
	/// After the new hair mesh is attached, helmet visibility is reapplied: the stored preference
	/// if the armor id resolves, off otherwise. The hair colour is then set again on the new mesh's
	/// material.
	/// </summary>
	public void ChangeHairStyle(string hairStyle)
	{
		if(string.IsNullOrEmpty(hairStyle))		return;

		Feature.HairStyle = hairStyle;
		hairStyle = hairStyle + "_" + Feature.Gender.ToLower()[0];
		
		AttachModel(hairStyle, transform);
		
		ArmorInfo armorInfo = ArmorData.GetData(Feature.ArmorId);
		if(armorInfo != null)
			UseHelmet(Feature.IsHelmet);
		else
			UseHelmet(false);
		
		ChangeHairColor(Feature.HairColor);
	}
	
	public void ChangeHairColor(string hairColor)
	{
		if(string.IsNullOrEmpty(hairColor))		return;
		
		// Requires the "hair" entry to hold a mesh; the colour is written to the material's
		// "_SkinColor" property.
		Material mat = EquipmentMeshs["hair"].GetComponent<SkinnedMeshRenderer>().renderer.material;
		Feature.HairColor = hairColor;
		mat.SetColor("_SkinColor", HairColor.NameToColor(hairColor));
	}
	
	public void ChangeArmor(string armorId)
	{
		if(string.IsNullOrEmpty(armorId))		return;
		
		ArmorInfo armorInfo = ArmorData.GetData(armorId);
		ChangeArmor((ItemBase)armorInfo);
	}
	
	public override void ChangeArmor(InvenItem enItem)
	{
		if(enItem == null || string.IsNullOrEmpty(enItem.Id))		return;
		
		// A direct cast, so an item that is not an ArmorItem throws InvalidCastException.
		ArmorItem sItem = (ArmorItem)enItem;
		ArmorInfo armorInfo = ArmorData.GetData(sItem.Id);
		
		ChangeArmor((ItemBase)armorInfo);
	}
	
	/// <summary>
	/// Always records the armor id, but attaches the body only while no costume is worn. This lets
	/// UnEquipDecoration bring back the right armor once the costume comes off.
	/// </summary>
	public void ChangeArmor(ItemBase Info)
	{
		ArmorInfo info = Info as ArmorInfo;
		if(info == null)	{ TELSAVAN.Log("ArmorInfo null"); return; }

		Feature.ArmorId = info.Id;
		if(Feature.CostumeId == string.Empty)
		{
			string bodyPath = string.Empty;
			bodyPath = info.Model  + "_" + Feature.Gender.ToLower()[0];
			AttachModel(bodyPath, transform);
			
			if(info != null)
				UseHelmet(Feature.IsHelmet);
			else
				UseHelmet(false);
		}
	}

	/// <summary>
	/// Rebuilds the skill items for a weapon: the weapon's basic attack first, then a copy of every
	/// skill whose WeaponType matches. An empty skill list is first filled from HeroStatData.
	/// Example: with a sword skill and a bow skill, equipping a sword adds only the sword skill.
	/// </summary>
	void ResetSkillItems(WeaponInfo weaponInfo)
	{
		SkillItem_Clear();
		SkillItem_AddAttack(weaponInfo.AttackID);
		if(SkillInfoList.Count == 0)
		{
			HeroStatInfo heroStatInfo = HeroStatData.GetData(Status.ID);
			if(heroStatInfo == null)		TELSAVAN.LogError("heroStatInfo is null = " + Status.ID);
			else							SetSkillInfo(heroStatInfo.SkillList);
		}
		
		if(SkillInfoList != null && SkillInfoList.Count >0)
		{
			for(int i=0; i< SkillInfoList.Count; i++)
			{
				if(SkillInfoList[i].WeaponType == weaponInfo.WeaponType)
				{
					SkillInfo info = new SkillInfo(SkillInfoList[i].Id, SkillInfoList[i].Level, SkillInfoList[i].SkillType, SkillInfoList[i].WeaponType, SkillInfoList[i].Action);
					SkillItem_AddSkill(info);
				}
			}
		}
		else if(SkillInfoList == null)
		{
			TELSAVAN.LogError("SkillInfoList is null= " + Status.NAME + " - " + weaponInfo.Id);
		}
		else if(SkillInfoList.Count == 0)
		{
			TELSAVAN.LogError("SkillInfoList is 0 = " + Status.NAME + " - " + weaponInfo.Id);
		}
	}
	
	/// <summary>
	/// Attaches the weapon and rebuilds its skills, but unlike the InvenItem overload it does not
	/// refresh the enchant effects.
	/// </summary>
	public void ChangeWeapon(string weaponId)
	{
		if(string.IsNullOrEmpty(weaponId))		return;
		
		WeaponInfo weaponInfo = WeaponData.GetData(weaponId);
		ChangeWeapon((ItemBase)weaponInfo);
		
		// 스킬 아이템 셋팅
		ResetSkillItems(weaponInfo);
	}

	public override void ChangeWeapon(InvenItem enItem)
	{
		if(enItem == null || string.IsNullOrEmpty(enItem.Id))		return;
		
		WeaponItem sItem = enItem as WeaponItem;
		WeaponInfo weaponInfo = WeaponData.GetData(sItem.Id);
		
		ChangeWeapon((ItemBase)weaponInfo);
		
		// 스킬 아이템 셋팅
		ResetSkillItems(weaponInfo);
		
		WeaponEffect();
	}		
	
	/// <summary>
	/// Attaches the left-hand and right-hand prefabs, where an empty prefab removes that hand's
	/// weapon, and switches to the hero animation set for the weapon's AnimType.
	/// </summary>
	public void ChangeWeapon(ItemBase Info)
	{
		WeaponInfo info = Info as WeaponInfo;
		if( info == null )	{TELSAVAN.Log("WeaponInfo null : " + Info.Id); return;}
		
		if(info != null)
		{
			Feature.WeaponId = info.Id;
			
			AttachWeapon(info.LHandPrefab, "lhand");
			AttachWeapon(info.RHandPrefab, "rhand");
			
			SetAnimationClips("Hero", info.AnimType);
		}
	}
	
	/// <summary>
	/// Shows exactly one enchant effect on both hands by item level: 10 and above Enchant_03, 7 to
	/// 9 Enchant_02, 4 to 6 Enchant_01, below 4 none. Example: level 8 turns on Enchant_02 only.
	/// The work is deferred to a fixed update through DelayedCall.
	/// </summary>
	public void WeaponEffect()
	{
		WeaponItem weapon = GetEquipedItem(EquipSlot.Weapon) as WeaponItem;
		if(weapon == null)		return;

		// 착용중이지 않을 경우 무기 오브젝트가 없어서 널레퍼 발생
		DelayedCall.onFixedUpdateCall(gameObject, ()=>{
			Transform EquipPos_Right = dummys.GetDummy("rhand");
			Transform EquipPos_Left = dummys.GetDummy("lhand");
			if(weapon.ItemLv >= 10)
			{
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_01", false);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_02", false);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_03", true);
				
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_01", false);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_02", false);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_03", true);
			}
			else if(weapon.ItemLv >= 7)
			{
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_01", false);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_02", true);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_03", false);
				
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_01", false);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_02", true);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_03", false);
			}
			else if(weapon.ItemLv >= 4)
			{
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_01", true);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_02", false);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_03", false);
				
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_01", true);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_02", false);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_03", false);
			}
			else
			{
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_01", false);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_02", false);
				WeaponEffect(EquipPos_Right.gameObject, "Enchant_03", false);
				
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_01", false);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_02", false);
				WeaponEffect(EquipPos_Left.gameObject, "Enchant_03", false);
			}
		});
	}
	
	/// <summary>
	/// Searches the hand dummy's hierarchy for the effect by name; a missing effect is ignored.
	/// </summary>
	void WeaponEffect(GameObject root, string strName, bool active)
	{
		GameObject obj = UI_Utill.findGameObjectRecursively(root, strName);
		if(obj != null)
		{
			obj.SetActive(active);
		}
	}

	/// <summary>
	/// Toggles the weapon objects themselves, whereas SetWeaponVisible toggles the hand dummies
	/// that hold them.
	/// </summary>
	public void ShowWeapon(bool active)
	{
		if(EquipmentMeshs["lhand"] != null)
			EquipmentMeshs["lhand"].SetActive(active);
		if(EquipmentMeshs["rhand"] != null)
			EquipmentMeshs["rhand"].SetActive(active);
	}
	
	/// <summary>
	/// Saves the "useHelmet" preference only for the local player's hero, and only when the value
	/// changes. While a costume is worn, only the flag is updated; otherwise the helmet and hair
	/// are shown one at a time, never both.
	/// </summary>
	public void UseHelmet(bool active)
	{
		if(PlayerHeros.Player != null && this.Status.CHARID == PlayerHeros.Player.Status.CHARID)
		{
			if(Feature.IsHelmet != active)
				ExtendPlayerPrefs.SetBool("useHelmet", active);
		}
		
		Feature.IsHelmet = active;
		
		if(Feature.CostumeId.Length > 0)	return;
		
		if(EquipmentMeshs["helmet"] != null)
			EquipmentMeshs["helmet"].SetActive(active);
		if(EquipmentMeshs["hair"] != null)
			EquipmentMeshs["hair"].SetActive(!active);
	}
	
	/// <summary>
	/// Disabling a dummy hides everything under it, including a pickaxe.
	/// </summary>
	public void SetWeaponVisible(bool bVisible)
	{
		dummys.GetDummy("rhand").gameObject.SetActive(bVisible);
		dummys.GetDummy("lhand").gameObject.SetActive(bVisible);
	}
	#endregion
	
	#region EQUIPMENT_MESH
	/// <summary>
	/// The keys are fixed by InitEquipmentMeshs. AttachModel and AttachWeapon read the old entry
	/// before replacing it, so every attached mesh or weapon object must be named after one of
	/// these keys, or the read throws.
	/// </summary>
	Dictionary<string, GameObject> EquipmentMeshs = new Dictionary<string, GameObject>();
	bool useHelmet;
	
	void InitEquipmentMeshs()
	{
		EquipmentMeshs.Add("face", null);
		EquipmentMeshs.Add("hair", null);
		EquipmentMeshs.Add("body", null);
		EquipmentMeshs.Add("helmet", null);
		EquipmentMeshs.Add("lhand", null);
		EquipmentMeshs.Add("rhand", null);
		
		// DestroyImmediate removes the child right away, before any meshes are attached, rather
		// than at the end of the frame.
		Transform basebone = Utils.FindChildByName("base", transform);		//퀘스트 등에서 임시로 사용하던 가짜 메쉬이므로 삭제 처리.
		if(basebone != null)	DestroyImmediate(basebone.gameObject);
	}
	
	/// <summary>
	/// An empty prefab name destroys the current weapon for that hand. A new instance is named
	/// after the hand so it lands on that dictionary key, and the weapon it replaces is destroyed.
	/// </summary>
	void AttachWeapon(string weaponType, string hand)
	{ 
		if(string.IsNullOrEmpty(weaponType))
		{
			Destroy(EquipmentMeshs[hand]);
			return;
		}
		
		Transform handTransform = dummys.GetDummy(hand);
		GameObject obj = ResourceDB.GetInstance(weaponType, handTransform.position, handTransform.rotation);
		if(obj == null)		{ TELSAVAN.Log("AttachWeapon : weapon==null"); return;}
		
		obj.name = hand;
		obj.transform.parent = handTransform;
		obj.layer = LayerMask.NameToLayer("Character");
		obj.renderer.enabled = true;
		obj.renderer.castShadows = true;
		obj.renderer.receiveShadows = false;
		obj.renderer.useLightProbes = true; 
		
		Destroy(EquipmentMeshs[obj.name]);
		EquipmentMeshs[obj.name] = obj;
		EquipmentMeshs[obj.name].SetActive(true);
	}
	
	/// <summary>
	/// Instantiates the model, moves each of its skinned meshes onto the hero's own skeleton,
	/// destroys the previous mesh with the same name and stores the new one. A missing model is
	/// logged and leaves everything as it was.
	/// </summary>
	void AttachModel(string modelType, Transform root)
	{
		GameObject model = ResourceDB.GetInstance(modelType);
		if(model == null)
		{
			TELSAVAN.LogError("AttachModel : model not found!!!! : " + modelType);
			return;
		}
		
		List<GameObject> result = AddSkinnedMeshTo(model, root);
		
		for(int i = 0; i < result.Count; i++)
		{
			SetSkinnedMesh(result[i].GetComponent<SkinnedMeshRenderer>());
			
			Destroy(EquipmentMeshs[result[i].name]);
			EquipmentMeshs[result[i].name] = result[i];
		}
	}
	
	/// <summary>
	/// Matches a rebuilt mesh to the hero's layer and the shadow and light-probe settings that
	/// weapons get.
	/// </summary>
	void SetSkinnedMesh(SkinnedMeshRenderer smr)
	{
		smr.gameObject.layer = LayerMask.NameToLayer("Character");
		smr.renderer.enabled = true;
		smr.renderer.castShadows = true;
		smr.renderer.receiveShadows = false;
		smr.useLightProbes = true;
		smr.updateWhenOffscreen = false;
	}
	
	/// <summary>
	/// Turns every renderer in this object's hierarchy on or off, including attached meshes and
	/// weapons.
	/// </summary>
	public void SetRendererActive(bool active)
	{
		TELSAVAN.LogError(Status.NAME + " - " + active);
		Renderer[] rs = gameObject.GetComponentsInChildren<Renderer>();
		for(int i = 0; i < rs.Length; ++i)
			rs[i].enabled = active;
	}
	
	/// <summary>
	/// Rebinds each skinned mesh of the temporary model and then destroys the model, leaving only
	/// the rebound copies under root.
	/// </summary>
	List<GameObject> AddSkinnedMeshTo(GameObject targetObject, Transform root)
	{
		List<GameObject> result = new List<GameObject>();
		
		SkinnedMeshRenderer[] renderer = targetObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		for(int i = 0; i < renderer.Length; i++)
		{
			result.Add(ProcessBonedObject(renderer[i], root));
		}
		
		Destroy(targetObject);			//GameObject 자체는 불필요하므로 삭제.
		return result;
	}
	
	/// <summary>
	/// Creates an object with the same name under root and remaps each bone by name to the hero's
	/// own bone, so the mesh deforms with the hero's skeleton instead of the model's.
	/// </summary>
	static GameObject ProcessBonedObject(SkinnedMeshRenderer targetRenderer, Transform root)
	{
		GameObject processedTarget  = new GameObject(targetRenderer.gameObject.name);
		processedTarget.transform.parent = root;
		processedTarget.transform.localPosition = new Vector3(0f, 0f, 0f);
		
		SkinnedMeshRenderer meshRenderer = processedTarget.AddComponent<SkinnedMeshRenderer>(); // Add SkinnedMeshRenderer component to new gameobject
		Transform[] bones = new Transform[targetRenderer.bones.Length];
		for(int i = 0; i < targetRenderer.bones.Length; i++)
		{
			bones[i] = Utils.FindChildByName(targetRenderer.bones[i].name, root);
		}
		meshRenderer.bones = bones;					// No-Duplicated Bones
		meshRenderer.sharedMesh = targetRenderer.sharedMesh;
		meshRenderer.materials = targetRenderer.materials;

		return processedTarget;
	}
	
	#endregion
	
	#region DECORATION_ITEMS
	/// <summary>
	/// Five fixed slots filled by InitDecorationItems, where null means empty. Asking for
	/// DecorationSlot.None throws because it is never a key.
	/// </summary>
	Dictionary<DecorationSlot, InvenItem> DecorationItems = new Dictionary<DecorationSlot, InvenItem>();
	
	void InitDecorationItems()
	{
		DecorationItems.Add(DecorationSlot.Costume, null);
		DecorationItems.Add(DecorationSlot.Head, null);
		DecorationItems.Add(DecorationSlot.Wing, null);
		DecorationItems.Add(DecorationSlot.Tail, null);
		DecorationItems.Add(DecorationSlot.Pet, null);
	}
	
	public bool IsDecorationItem(DecorationSlot slot)
	{
		if(DecorationItems[slot] != null)
			return true;
		else
			return false;
	}
	
	/// <summary>
	/// Returns None for non-decoration items and for decoration types outside the five known names.
	/// </summary>
	public DecorationSlot GetDecorationSlot(InvenItem enItem)
	{
		DecorationSlot slot = DecorationSlot.None;
		ItemCategory category = enItem.Category;
		
		if(category != ItemCategory.Decoration)		return slot;
		switch(enItem.Type)
		{
		case "Costume":	slot = DecorationSlot.Costume;		break;
		case "Head":	slot = DecorationSlot.Head;			break;
		case "Wing":	slot = DecorationSlot.Wing;			break;
		case "Tail":	slot = DecorationSlot.Tail;			break;
		case "Pet":		slot = DecorationSlot.Pet;			break;
		}		

		return slot;
	}
	
	public InvenItem GetDecorationItem(DecorationSlot slot)
	{
		return DecorationItems[slot];
	}
	
	public InvenItem GetDecorationItem(InvenItem enItem)
	{
		DecorationSlot slot = GetDecorationSlot(enItem);
		if(slot == DecorationSlot.None)
			return null;
		
		return DecorationItems[slot];
	}
	
	public InvenItem UnEquipDecoration(InvenItem enItem)
	{
		if(enItem == null)		return null;
		
		DecorationSlot slot = GetDecorationSlot(enItem);

		return UnEquipDecoration(slot);
	}
	
	/// <summary>
	/// Returns the item that was in the slot, or null. Removing a costume clears CostumeId first so
	/// the armor, hair and face reattach normally. Stats are recomputed for every slot.
	/// </summary>
	public InvenItem UnEquipDecoration(DecorationSlot slot)
	{
		if(slot == DecorationSlot.None)		return null;
		
		InvenItem orgItem = DecorationItems[slot];
		DecorationItems[slot] = null;
		
		if(slot == DecorationSlot.Costume)
		{
			// CostumeId is cleared, so the armor, hair and face reattached below show
			// normally again.
			Feature.CostumeId = string.Empty;
			ChangeArmor(Feature.ArmorId);
			ChangeHairStyle(Feature.HairStyle);
			ChangeHairColor(Feature.HairColor);
			ChangeFace(Feature.FaceType);
			
			bNeedFaceSnapRefresh = true;
		}
	
		CalcEquipedStat();
		
		return orgItem;
	}
	
	/// <summary>
	/// Returns the item it replaced. Only a costume changes the visuals; other slots just store the
	/// item. Passing isRefreshStat false lets a caller equip several items and recompute once.
	/// </summary>
	public InvenItem EquipDecoration(InvenItem enItem, bool isRefreshStat = true)
	{
		if(enItem == null)		return null;
		
		DecorationSlot slot = GetDecorationSlot(enItem);
		if(slot == DecorationSlot.None)		return null;
		
		InvenItem orgItem = DecorationItems[slot];
		DecorationItems[slot] = enItem;
		
		if(slot == DecorationSlot.Costume)
		{
			ChangeCostume(enItem);
		}
		
		bNeedFaceSnapRefresh = true;
		if(isRefreshStat)
			CalcEquipedStat();
		
		return orgItem;
	}
	
	public void ChangeCostume(InvenItem enItem)
	{
		if(enItem == null || string.IsNullOrEmpty(enItem.Id))		return;
		
		ChangeCostume(enItem.Id);
	}
	
	public void ChangeCostume(string costumeId)
	{
		if(string.IsNullOrEmpty(costumeId))		return;
			
		// The helmet and hair are re-enabled before the costume body goes on, undoing any hiding
		// that UseHelmet did.
		if(EquipmentMeshs["helmet"] != null)
			EquipmentMeshs["helmet"].SetActive(true);
		if(EquipmentMeshs["hair"] != null)
			EquipmentMeshs["hair"].SetActive(true);
		
		Feature.CostumeId = costumeId;
			
			
		string bodyPath;
		// Ids containing "AOA" are used as model names unchanged, with no gender suffix and no
		// face reattach; other ids get the suffix and the face is reattached.
		if(costumeId.Contains("AOA"))	bodyPath = costumeId;
		else
		{
			bodyPath = costumeId + "_" + Feature.Gender.ToLower()[0];
			ChangeFace(Feature.FaceType);	
		}
		
		Destroy(EquipmentMeshs["hair"]);	//hair 장비 메쉬를 새로 붙이면서 base드가 달라진 것 뿐이다, 장시간 재생에 부하가 가중되므로 삭제 처리.
		AttachModel(bodyPath, transform);
	}
	
	/// <summary>
	/// Shows a costume without recording it in Feature or DecorationItems, so stats and the saved
	/// appearance stay the same. Only the Costume slot is handled.
	/// </summary>
	public void PreviewDecoration(DecorationSlot decoSlot, string Id)
	{
		if(string.IsNullOrEmpty(Id))		return;
		
		if(decoSlot == DecorationSlot.Costume)
		{
			string bodyPath;
			if(Id.Contains("AOA"))	bodyPath = Id;
			else
			{
				bodyPath = Id + "_" + Feature.Gender.ToLower()[0];
				ChangeFace(Feature.FaceType);	
			}
			
			Destroy(EquipmentMeshs["hair"]);	//hair 장비 메쉬를 새로 붙이면서 base가 달라진 것 뿐이다, 장시간 재생에 부하가 가중되므로 삭제 처리.
			AttachModel(bodyPath, transform);
		}
	}
	#endregion
	
	#region ACTION_STATE
	SkillInfo battleAttackInfo;
	/// <summary>
	/// Plays idle and snaps to the ground each fixed step outside battle. Under player control it
	/// moves to the social idle once the accumulated time reaches a delay drawn by
	/// Utils.RandomRange(9, 14). Example: a delay of 11 with a fixed step of 0.02 switches after
	/// 550 steps.
	/// </summary>
	protected override IEnumerator State_StandIdle()
	{
		AnimationPlay("idle_01", string.Empty, 0.2f);
		float delayTime = Utils.RandomRange(9, 14);
		float checkTime = 0;
		
		while(true)
		{
			if(executeState != State_StandIdle)		break;
			
			if(BattleManager.IsBattle == false)
				transform.position = GetGroundY(this, transform.position);
			
			if(PlayerControlManager.IsControl)
			{
				checkTime += Time.fixedDeltaTime;
				if(checkTime >= delayTime)
				{
					executeState = State_SocialIdle;
					break;
				}
			}
			yield return new WaitForFixedUpdate();
		}
	}
	
	/// <summary>
	/// Plays idle_02 and then returns to stand idle once the animation-end event names it. Clearing
	/// endAniEvent stops that stale name from ending the next state too.
	/// </summary>
	protected override IEnumerator State_SocialIdle()
	{
		AnimationPlay("idle_02", "idle_01", 0.4f);

		while(true)
		{
			if(executeState != State_SocialIdle) 	break;
			
			if(endAniEvent == "idle_02")
			{
				endAniEvent = string.Empty;
				executeState = State_StandIdle;
				break;
			}
			yield return null;
		}
	}
	
	protected override IEnumerator State_CreateIdle()
	{
		AnimationPlay(idleAnim, string.Empty, 0.2f);

		while(true)
		{
			if(executeState != State_CreateIdle)		break;			
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Plays actionAnim and falls back to the create idle when that animation's end event arrives.
	/// </summary>
	protected override IEnumerator State_CreateAction()
	{
		AnimationPlay(actionAnim, idleAnim, 0.4f);

		while(true)
		{
			if(executeState != State_CreateAction)		break;
			
			if(endAniEvent == actionAnim)
			{
				endAniEvent = string.Empty;
				executeState = State_CreateIdle;
				break;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Hides the weapon for the whole failure emote and shows it again only when another state
	/// takes over.
	/// </summary>
	protected override IEnumerator State_CompFailed()
	{
		ShowWeapon(false);
		
		AnimationPlay("emo_failed_start", "emo_failed_loop", 0.2f);
		
		while(true)
		{
			if(executeState != State_CompFailed)
			{
				ShowWeapon(true);
				break;
			}
				
			yield return null;
		}
	}
	
	/// <summary>
	/// Replays the animation whenever emoAction changes mid-state, and returns to stand idle with
	/// the weapon shown when the current emote's end event arrives.
	/// </summary>
	protected override IEnumerator State_ChatAction()
	{
		ShowWeapon(false);
		AnimationPlay(chatAction, "idle_01", 0.2f);
		
		while(true)
		{
			if(executeState != State_ChatAction)
			{
				chatAction = string.Empty;
				ShowWeapon(true);
				break;
			}
			
			if(chatAction != emoAction)
			{
				chatAction = emoAction;
				AnimationPlay(emoAction, "idle_01", 0.2f);
			}
			
			if(endAniEvent == chatAction)
			{
				chatAction = string.Empty;
				endAniEvent = string.Empty;
				
				executeState = State_StandIdle;
				ShowWeapon(true);
				break;
			}
			
			yield return null;
		}
	}
	#endregion
	
	/// <summary>
	/// The shared movement tuning. gravity is subtracted from the y velocity each frame, damping
	/// sets how fast the rotation follows, and keepDistance is the arrival radius. Example at 60
	/// fps: the rotation closes about 12 × 0.0167 ≈ 20% of the gap per frame.
	/// </summary>
	float gravity = 180f;
	float damping = 12f;
	float moveSpeed = 5f;
	float moveSpeed_multiplier = 1f;
	float distance;
	float keepDistance = 0.25f;
	GameObject automoveTargetInField;
	
	/// <summary>
	/// A local keepDistance of 1.01 hides the field, so this state arrives farther out than the
	/// 0.25 the other states use. On arrival it fires onColliderHit, clears the touch flag and
	/// leaves the loop.
	/// </summary>
	protected IEnumerator State_MoveAndHit()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		float keepDistance = 1.01f;
		while(true)
		{
			if(executeState != this.State_MoveAndHit)		break;

			distance = Vector3.Distance(transform.position, targetPosition);
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				Vector3 moveDirection = targetDir;
				// Example: moveSpeed 5 with a multiplier of 1.1 moves the hero 5.5 units per
				// second.
				moveDirection *= moveSpeed * moveSpeed_multiplier;
				if(ccontroller.enabled)
				{
					moveDirection.y -= gravity * Time.deltaTime;
					ccontroller.Move(moveDirection * Time.deltaTime);
				}
			}
			else
			{
				if(onColliderHit != null)
					onColliderHit(waitHitObject);
				
				PlayerControlManager.IsTouchMove = false;
				break;
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}
	}
	
	/// <summary>
	/// Opens the menu without moving when the object is already within 1.8 units; otherwise it runs
	/// until within 1.8 of targetPosition and opens the menu only if the object itself is that
	/// close too.
	/// </summary>
	protected IEnumerator State_MoveAndMenu()
	{
		if(waitHitObject == null)
		{executeState = State_StandIdle;
			yield break;
		}
		
		float keepDistance = 1.8f;
		float fDistance = Vector3.Distance(waitHitObject.transform.position, transform.position);
		if(fDistance <= keepDistance)
		{
			OpenCharMenu();
			executeState = State_StandIdle;
			yield break;
		}
		AnimationPlay("run_01", string.Empty, 0.2f);
		while(true)
		{
			if(executeState != this.State_MoveAndMenu)		break;
			
			distance = Vector3.Distance(transform.position, targetPosition);
			
			Vector3 moveDirection;
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				moveDirection = targetDir;
				moveDirection *= moveSpeed * moveSpeed_multiplier;
			}
			else
			{
				if(waitHitObject != null)
				{
					distance = Vector3.Distance(waitHitObject.transform.position, transform.position);
					if(distance <= keepDistance)
					{
						OpenCharMenu();
					}
				}
				executeState = State_StandIdle;
				PlayerControlManager.IsTouchMove = false;
				break;
			}
			
			if(ccontroller.enabled)
			{
				moveDirection.y -= gravity * Time.deltaTime;
				this.ccontroller.Move(moveDirection * Time.deltaTime);
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}
	}
	
	void OpenCharMenu()
	{
		CharMenu.Create().SetTarget(waitHitObject);
	}
	
	/// <summary>
	/// Setting the multiplier also sets the run_01 playback speed to the same value, so the
	/// animation stays in step with the movement; a run_01 clip must exist.
	/// </summary>
	public float Speed_constant
	{
		get { return moveSpeed_multiplier; }
		set
		{
			moveSpeed_multiplier = value;
			animation["run_01"].speed = moveSpeed_multiplier;
		}
	}
	
	public void SetMoveSpeed(float speed)
	{
		Speed_constant = speed;
	}
	
	/// <summary>
	/// On arrival the local player's hero tells the server where it stopped, under full move sync
	/// with a completed lobby entry, before going idle.
	/// </summary>
	protected IEnumerator State_MoveToTarget()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		keepDistance = 0.25f;
		while(true)
		{
			if(executeState != this.State_MoveToTarget)		break;
			
			distance = Vector3.Distance(transform.position, targetPosition);
			Vector3 moveDirection;
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				moveDirection = targetDir;
				moveDirection *= moveSpeed * moveSpeed_multiplier;
			}
			else
			{
				if(this == PlayerHeros.Player
				&& GameSetting.MoveSyncType == MoveSyncType.ALL 
				&& ClientNet.webSocket.LobbyIsCompleteEntry)
					ClientNet.webSocket.REQ_MoveToTarget(PlayerHeros.Player.Status.CHARID, this.CurPosition, targetPosition);
				
				executeState = State_StandIdle;
				PlayerControlManager.IsTouchMove = false;
				break;
			}
			
			if(ccontroller.enabled)
			{
				moveDirection.y -= gravity * Time.deltaTime;
				ccontroller.Move(moveDirection * Time.deltaTime);
			}
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}
	}
	
	protected IEnumerator State_MoveByJoystick()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		while(true)
		{
			if(executeState != this.State_MoveByJoystick)		break;
			// These steps reduce to the normalized moveDirection. The gravity term is then scaled
			// by speed and frame time together with the direction.
			Vector3 curDirection = moveDirection;
			curDirection += transform.position;
			Vector3 targetDir = curDirection - transform.position;
			curDirection = targetDir.normalized;
			Quaternion targetRotation = Quaternion.LookRotation(curDirection, Vector3.up);
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);

			if(ccontroller.enabled)
			{
				curDirection.y -= gravity * Time.deltaTime;
				ccontroller.Move((curDirection) * moveSpeed * moveSpeed_multiplier * Time.deltaTime);
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}
	}
	
	protected IEnumerator State_NETMoveToTarget()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		keepDistance = 0.25f;
		while(true)
		{
			if(executeState != this.State_NETMoveToTarget)		break;
			
			distance = Vector3.Distance(transform.position, targetPosition);
			Vector3 moveDirection;
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				moveDirection = targetDir;
				moveDirection *= moveSpeed * moveSpeed_multiplier;
			}
			else
			{
				executeState = State_StandIdle;
				break;
			}
			
			if(ccontroller.enabled)
			{
				moveDirection.y -= gravity * Time.deltaTime;
				// moveDirection already includes moveSpeed times the multiplier, so vel is an
				// extra factor on top of those.
				ccontroller.Move((moveDirection) * vel * Time.deltaTime);
			}
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}				
	}
	
	
	protected IEnumerator State_NETMoveByJoystick()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		while(true)
		{
			if(executeState != this.State_NETMoveByJoystick)		break;
			Vector3 curDirection = moveDirection;
				curDirection += transform.position;
				Vector3 targetDir = curDirection - transform.position;
				curDirection = targetDir.normalized;
			
			Quaternion targetRotation = Quaternion.LookRotation(curDirection, Vector3.up);
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
			
			if(ccontroller.enabled)
			{
				curDirection.y -= gravity * Time.deltaTime;
				ccontroller.Move((curDirection) * moveSpeed * moveSpeed_multiplier * vel * Time.deltaTime);
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}
	}
	
	
	/// <summary>
	/// Because syncDelay cancels, t is syncTime divided by MoveSyncRate, and each frame lerps from
	/// the current position with a growing t. Example: a rate of 0.2 with 0.05-second frames gives
	/// t = 0.25, 0.5, 0.75, 1, and the hero idles on the frame after that.
	/// </summary>
	protected IEnumerator State_NETCharMove()
	{
		float t = 0;
		AnimationPlay("run_01", string.Empty, 0.2f);
		
		while(true)
		{
			if(executeState != this.State_NETCharMove)		break;
			
			if(t < 1)
			{
				syncTime += Time.deltaTime;
				
				t = syncTime / (syncDelay * (ServerValueListData.MoveSyncRate / syncDelay));
				t = Mathf.Clamp01(t);
				
				transform.position = Vector3.Lerp(transform.position, syncPosition, t);
				transform.rotation = Quaternion.Slerp(transform.rotation, syncRotation, t);
			}
			else
			{
				executeState = State_StandIdle;
				break;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Walks toward the current path corner. Reaching one reports it to the server for the local
	/// player, then either ends the auto-move with On_StopAutoMove at the last corner or advances
	/// m_NavPathIndex, and leaves the loop either way.
	/// </summary>
	protected IEnumerator State_AutoMoveToTarget()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		keepDistance = 0.25f;
		while(true)
		{
			if(executeState != this.State_AutoMoveToTarget)		break;
			
			if(m_kNavPath.corners.Length < m_NavPathIndex)		
			{
				StopAutoMove(false);
				break;
			}
			
			targetPosition = m_kNavPath.corners[m_NavPathIndex];
			targetPosition.y = transform.position.y;
			distance = Vector3.Distance(transform.position, targetPosition);
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				moveDirection = targetDir;
				moveDirection *= moveSpeed * moveSpeed_multiplier;
				if(ccontroller.enabled)
				{
					moveDirection.y -= gravity * Time.deltaTime;
					ccontroller.Move(moveDirection * Time.deltaTime);
				}
			}
			else
			{
				if(GameSetting.MoveSyncType == MoveSyncType.ALL 
				&& ClientNet.webSocket.LobbyIsCompleteEntry
				&& this == PlayerHeros.Player)
				{
					ClientNet.webSocket.REQ_MoveToTarget(PlayerHeros.Player.Status.CHARID, this.CurPosition, targetPosition);
				}
				
				
				if(m_NavPathIndex == m_kNavPath.corners.Length - 1)
				{
					StopAutoMove(true);
					PlayerControlManager.IsTouchMove = false;
				}
				else
				{
					m_NavPathIndex++;
				}
				break;
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}				
	}

	string strCollectAnim = string.Empty;
	/// <summary>
	/// Walks the field path like the auto-move state but reports nothing to the server. Reaching
	/// the last corner hands over to the forced final approach instead of stopping.
	/// </summary>
	protected IEnumerator State_AutoMoveInField()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		keepDistance = 0.25f;
		while(true)
		{
			if(executeState != this.State_AutoMoveInField)		break;
			
			if(m_kNavPath.corners.Length < m_NavPathIndex)		
			{
				StopAutoMove(false);
				break;
			}
			
			targetPosition = m_kNavPath.corners[m_NavPathIndex];
			targetPosition.y = transform.position.y;
			distance = Vector3.Distance(transform.position, targetPosition);
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				moveDirection = targetDir;
				moveDirection *= moveSpeed * moveSpeed_multiplier;
				if(ccontroller.enabled)
				{
					moveDirection.y -= gravity * Time.deltaTime;
					ccontroller.Move(moveDirection * Time.deltaTime);
				}
			}
			else
			{
				if(m_NavPathIndex == m_kNavPath.corners.Length - 1)
				{
					// 플레이어 강제이동(플레이어가 문제가 없으므로... 몬스터가 큽 경우 문이 닫히기 전에 플레이어가 들어가지 못하고 끼는 경우가 생김)
					// 시연이 안나오고 끼는 경우 출구가 안나타나니 최대한 보정
					executeState = State_ForceMoveAutoTarget;
				}
				else
				{
					m_NavPathIndex++;
				}
				break;
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}
	}
	
	/// <summary>
	/// Walks straight at the target's live position, ignoring the NavMesh, and then chooses the
	/// next field target. If the target has been destroyed, the loop simply ends.
	/// </summary>
	protected IEnumerator State_ForceMoveAutoTarget()
	{
		keepDistance = 0.25f;
		while(true)
		{
			if(executeState != this.State_ForceMoveAutoTarget)		break;
			
			if(automoveTargetInField == null)		break;
			
			targetPosition = automoveTargetInField.transform.position;
			distance = Vector3.Distance(transform.position, targetPosition);
			if(distance > keepDistance)
			{
				targetPosition = new Vector3(targetPosition.x, transform.position.y, targetPosition.z);
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
				
				moveDirection = targetDir;
				moveDirection *= moveSpeed * moveSpeed_multiplier;
				if(ccontroller.enabled)
				{
					moveDirection.y -= gravity * Time.deltaTime;
					ccontroller.Move(moveDirection * Time.deltaTime);
				}
			}
			else
			{
				AutoMoveInField();
				break;
			}
			
			transform.position = GetGroundY(this, transform.position);
			yield return null;
		}				
	}
	
	/// <summary>
	/// Picks the victory animation by class; a class outside the four listed leaves the name empty.
	/// After 0.2 seconds the weapons are hidden, and they are shown again when the animation ends
	/// and the state becomes the battle stand.
	/// </summary>
	protected IEnumerator State_BattleVictory()
	{
		string strVictory = string.Empty;
		if(Status.ClsType == ClsType.Attack)
		{
			strVictory = "emo_dance_3";
		}
		else if(Status.ClsType == ClsType.Balance)
		{
			strVictory = "emo_tumbling";
		}
		else if(Status.ClsType == ClsType.Magic)
		{
			strVictory = "victory_01";
		}
		else if(Status.ClsType == ClsType.Defence)
		{
			strVictory = "emo_dance_2";
		}			
		
		yield return new WaitForSeconds(0.2f);
		SetWeaponVisible(false);
		AnimationPlay(strVictory, "idle_01", 0.2f);
		
		while(true)
		{
			if(executeState != State_BattleVictory)		break;
			
			if(endAniEvent == strVictory)
			{
				SetWeaponVisible(true);
				executeState = State_BattleStand;
			}
			yield return null;
		}
	}
	
	protected IEnumerator State_GetFieldItem()
	{
		// During boss auto-move the collect animation plays at double speed; the loop drops it
		// back to normal as soon as boss auto-move is off.
		if(DungeonPanel.IsBossAutoMove)
		{
			animation[strCollectAnim].speed = 2.0f;
		}
		AnimationPlay(strCollectAnim, string.Empty, 0.2f);
		
		while(true)
		{
			if(DungeonPanel.IsBossAutoMove == false)
			{
				if(animation[strCollectAnim].speed == 2.0f)	animation[strCollectAnim].speed = 1.0f;
			}
			
			// Another state took over: the pickaxe is swapped back for the weapon, control resumes
			// if a scenario animation follows, and invulnerability and the wait flag are cleared.
			if(executeState != State_GetFieldItem)
			{
				if(strCollectAnim == "mining_01") {
					Transform rHand = dummys.GetDummy("rhand");
					rHand.Find("PickAx").gameObject.SetActive(false);
					rHand.Find("rhand").gameObject.SetActive(true);
				}
				
				SetWeaponVisible(true);
				
				if(executeState == State_ScenarioAnim)
				{
					PlayerControlManager.Resume();
				}
				
				
				PlayerHeros.unbeatable = false;
				
				IsWaitHitObject = false;	// 몬스터 종료 애니메이션 시점에 체크해야할 나머지 애님 타임을 체크하기 위해...
				
				break;
			}
			
			// The collect animation finished: the callback is raised, and boss auto-move continues
			// to the next field target or the hero idles. Either path clears invulnerability and
			// the wait flag.
			if(endAniEvent == strCollectAnim)
			{
				SetWeaponVisible(true);

				if(mCollectAnimCallback != null)
				{
					if(strCollectAnim == "mining_01")
					{
						Transform rHand = dummys.GetDummy("rhand");
						rHand.Find("PickAx").gameObject.SetActive(false);
						rHand.Find("rhand").gameObject.SetActive(true);
					}
					mCollectAnimCallback(false, true);
				}
				
				endAniEvent = string.Empty;
				
				if(DungeonPanel.IsBossAutoMove)
				{
					AutoMoveInField();
				}
				else
				{
					executeState = State_StandIdle;
				}
				
				
				
				PlayerHeros.unbeatable = false;
				
				IsWaitHitObject = false;	// 몬스터 종료 애니메이션 시점에 체크해야할 나머지 애님 타임을 체크하기 위해...
				
				break;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// When the animation ends, the callback gets (true, false) if the trigger fires, meaning a
	/// lever or dynamite with no auto-fire group or with every other condition done, which also
	/// starts the trigger event after 0.8 seconds. Any other case gets (true, true). The loop keeps
	/// running until the state changes, and that exit branch shows the weapon again.
	/// </summary>
	protected IEnumerator State_TriggerObject()
	{
		AnimationPlay(strCollectAnim, string.Empty, 0.2f);
		
		while(true)
		{
			if(executeState != State_TriggerObject)
			{
				SetWeaponVisible(true);
				break;
			}
			
			if(endAniEvent == strCollectAnim)
			{
				if(mCollectAnimCallback != null)
				{
					if(triggerObject != 	null)
					{
						if(triggerObject.m_TriggerType == StaticTriggerType.LEVER
						|| triggerObject.m_TriggerType == StaticTriggerType.DYNAMITE)
						{
							if(triggerObject.m_AutoFire.Count > 0)
							{
								bool bTrigger = true;
								foreach(TriggerObject aTrigger in triggerObject.m_AutoFire[0].m_Conditions)
								{
									if(aTrigger != triggerObject && aTrigger.IsDone == false)
									{
										bTrigger = false;
										break;
									}
								}
								
								if(bTrigger)
								{
									mCollectAnimCallback(true, false);
									PlayerControlManager.StartTriggerEvent(triggerObject, 0.8f);
								}
								else
								{
									mCollectAnimCallback(true, true);
								}
							}
							else
							{
								mCollectAnimCallback(true, false);
							}
						}
						else
						{
							mCollectAnimCallback(true, true);
						}
						triggerObject = null;
					}
					else
					{
						mCollectAnimCallback(true, true);
					}
				}
				
				endAniEvent = string.Empty;
				if(DungeonPanel.IsBossAutoMove)
				{
					AutoMoveInField();
				}
				else
				{
					executeState = State_StandIdle;
				}
			}
			
			yield return null;
		}				
	}
}
