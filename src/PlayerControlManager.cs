/*
 * Drives the player hero from touch and joystick input and runs the scene's field and battle
 * cameras. Awake adds a FollowCamera and two helper nodes. StartControl or StartBattle then find
 * or spawn the cameras for the loaded scene and call Resume or Pause, which hook or unhook every
 * EasyTouch and EasyJoystick handler and flip the static IsControl flag. Taps raycast to send the
 * hero to a point, the stick gives a camera-relative direction that is also reported to the
 * server, and swipes and pinches orbit and zoom the follow camera. Coroutines animate zoom,
 * field-trigger cut scenes and battle camera moves, and they share the from/to nodes and the saved
 * rects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerControlManager : MonoSingleton<PlayerControlManager> {
	
	/// <summary>
	/// Static access to the hero that the input routines move; many entry points return early while
	/// it is null.
	/// </summary>
	public static CHero onTarget
	{
		get { return instance.target; }
		set { instance.target = value; }
	}
	private	CHero		target;
	/// <summary>
	/// Cleared while _MoveOrbit or Battle_MoveCamera runs and set again when either finishes.
	/// </summary>
	private static bool isMoveOk = true;

	private			float					dtime		= 1f;
	private static	GameObject 				fieldCamera;
	private static	GameObject 				battleCamera;
	/// <summary>
	/// Parent of the battle camera that carries the Animation used by the critical-skill and win
	/// camera clips; IsCriSkillCameraSeq reports whether it was found.
	/// </summary>
	private static	GameObject 				a_Dummy;
	/// <summary>
	/// Parent of a_Dummy; Battle_CriSkill_CameraStart moves it to the attacker's foot and
	/// Battle_CriSkill_CameraEnd puts it back.
	/// </summary>
	private static	GameObject 				p_Dummy;
	/// <summary>
	/// Whichever of the field or battle camera is in use, set by FindCameraInScene, StartControl
	/// and ChangeCamera.
	/// </summary>
	private static	GameObject 				curCamera;
	/// <summary>
	/// Static, so one FollowCamera is added in the first Awake and reused by every later call.
	/// </summary>
	private static	FollowCamera			followControls;
	
	/// <summary>
	/// Looked up under SceneMain by StartControl and StartBattle; Pause, Resume and
	/// ActivateJoystick toggle its Visible flag, and On_SimpleTap reads it.
	/// </summary>
	private	EasyJoystick 	joystick;
	
	/// <summary>
	/// Invoked from Update on every frame while it is set.
	/// </summary>
	private	System.Action 	onUpdate;

	private	float 			ltime;
	/// <summary>
	/// Last stick direction that was reported, or applied while reporting is off;
	/// JoystickMoveRoutine compares each new direction against it.
	/// </summary>
	private Vector3			oldDirection;
	/// <summary>
	/// Number of ActivateJoystick(false) calls not yet matched by a true call; the joystick only
	/// shows again at zero.
	/// </summary>
	public	static int 		_hideCount = 0;
	
	/// <summary>
	/// True while the input handlers are subscribed; Pause and Resume only act when it changes, so
	/// handlers are never added or removed twice in a row.
	/// </summary>
	public	static bool 	IsControl { get; set; }
	/// <summary>
	/// Set when a tap starts a move; cleared by a stick touch, by Pause and when ActivateJoystick
	/// hides the joystick.
	/// </summary>
	public	static bool		IsTouchMove { get; set; }

	#region Camera Zoom
	/// <summary>
	/// Camera distance saved when ZoomIn starts; ZoomOrigin snaps back to it and ZoomOut eases back
	/// to it.
	/// </summary>
	private float			originDistance;
	/// <summary>
	/// Last zoom requested; MainCameraZoom drops a repeat of the same value.
	/// </summary>
	private CameraZoom curZoom;
	/// <summary>
	/// True while ZoomIn or ZoomOut runs; MainCameraZoom ignores requests meanwhile.
	/// </summary>
	public static bool IsCamerazoom;
	#endregion

	#region Field Object Trigger
	/// <summary>
	/// Trigger whose m_AutoFire list drives the camera flight in Trigger_MoveToTarget.
	/// </summary>
	private TriggerObject 	triggerObject;
	/// <summary>
	/// Field camera pose saved before the flight to the gate, so Trigger_MoveToReturn can fly back
	/// to it.
	/// </summary>
	private Vector3			_position;
	private Quaternion		_rotation;
	/// <summary>
	/// Viewport before the cut scene; Trigger_End eases back to it.
	/// </summary>
	private Rect			_vrect;
	/// <summary>
	/// Letterbox viewport used during the cut scene: full width, from 0.11 up to 0.89 of the screen
	/// height (0.11 + 0.78).
	/// </summary>
	private Rect			_trect;
	/// <summary>
	/// Set by StartFieldTrigger and cleared when EndFieldTrigger finishes the cut scene.
	/// </summary>
	public	static bool 	IsTriggerAction;
	/// <summary>
	/// Called once at the end of a field trigger and then cleared by EndFieldTrigger.
	/// </summary>
	public System.Action On_EndTrigger;

	/// <summary>
	/// True when FindCameraInScene found an A_Dummy parent or spawned a dummy rig, so the
	/// critical-skill camera clips have an Animation to play on.
	/// </summary>
	public static bool 		IsCriSkillCameraSeq()
	{
		if(a_Dummy != null)
			return true;
		return false;
	}

	#endregion
	
	//Gesture
	private bool 			isSimpleTap;
	private bool			isDoubleTap;
	/// <summary>
	/// True while the stick is touched; it blocks tap moves and pinch zoom and marks the swipe that
	/// belongs to the stick finger.
	/// </summary>
	private	bool 			isJoystickMove;
	/// <summary>
	/// Finger index of the swipe that began while the stick was held, or -1 when there is none.
	/// </summary>
	private int				joystickTouchIndex = -1;
	
	//Joystick
	public	bool			m_IsMoving;
	/// <summary>
	/// Resting joystick offset; AutoMove_ZoomIn shifts the joystick 500 to the left of it and
	/// AutoMove_ZoomOut restores it.
	/// </summary>
	public static Vector2	JoystickPosition;
	
	//OrbitCamera
	public static bool		autoMove;
	
	//Battle Camera
	private static Vector3	bOriginalPosition;
	/// <summary>
	/// Battle camera rotation captured with bOriginalPosition in FindCameraInScene;
	/// Battle_MoveCameraToOriginal returns to both.
	/// </summary>
	private static Quaternion bOriginalRotation;
	/// <summary>
	/// Helper nodes made in Awake and reused as start and end poses by the trigger flight and
	/// Battle_MoveCamera, so two moves running together overwrite each other's endpoints.
	/// </summary>
	private static Transform from;
	private static Transform to;
	/// <summary>
	/// p_Dummy pose saved by Battle_CriSkill_CameraStart and restored by Battle_CriSkill_CameraEnd.
	/// </summary>
	private static Vector3 pDummyPosition;
	private static Quaternion pDummyRotation;
	/// <summary>
	/// Clip played by the last "In" sequence; the "Out" sequence plays the same clip backwards and
	/// then clears it.
	/// </summary>
	private static string seqAnimClip = string.Empty;
	private System.Action On_StepCompleted;
	
	/// <summary>
	/// Clears IsControl so that the first Resume goes through. The helper nodes are parented to
	/// this object so they move and are destroyed with it.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		IsControl	 = false;
		
		if(followControls == null)
		{
			followControls = base.gameObject.AddComponent<FollowCamera>();
			followControls.SetActive(false);
		}
		
		from = new GameObject("Node").transform;
		to = new GameObject("Node").transform;
		
		from.parent = transform;
		to.parent = transform;
	}
	
	/// <summary>
	/// Unhooks the static input events so they no longer call into this instance once it is gone.
	/// </summary>
	public void OnDestroy()
	{
		UnsubscribeEvent();
		Destroy(gameObject);
	}

	void Update()
	{
		if(onUpdate != null)
			onUpdate();
	}
	
	//========================================================Simple Tap
	private void SimpleTabRoutine(Gesture gesture)
	{
		// Taps are ignored with no instance or hero, in battle or battle-ready state, while
		// control is paused, without a main camera, and while a dungeon boss auto-move runs.
		if(PlayerControlManager.instance == null || PlayerControlManager.instance.target == null)
			return;
		
		if(PlayerHeros.Player.IsBattleReady || BattleManager.IsBattle)
			return;
			
		if(!IsControl || Camera.main == null)
			return;
		
		if(Application.loadedLevelName.Contains("Dungeon") && DungeonPanel.IsBossAutoMove)
			return;
		
		this.isSimpleTap = true;
		
		Ray 		ray		= Camera.main.ScreenPointToRay(gesture.position);
		RaycastHit	hit;
		// Each NameToLayer index becomes one bit, so the ray only hits ground, characters, the
		// player, other objects, items and triggers.
		int			layer	= (1 << LayerMask.NameToLayer("C_Ground")) | (1 << LayerMask.NameToLayer("Character")) |
							  (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Others")) | 
							  (1 << LayerMask.NameToLayer("Item")) | (1 << LayerMask.NameToLayer("Trigger"));
	
		CHero child	 = target;
		GameObject targetObj	 = null;
	
	
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, layer))
		{
			targetObj = hit.collider.gameObject;
			// Trigger hits walk straight to the hit point and drop a move marker 0.1 above the
			// trigger's own position, not at the hit point.
			if(targetObj.layer == LayerMask.NameToLayer("Trigger"))
			{
				child.MoveToTarget(hit.point);
				
				IsTouchMove = true;
				GameObject obj = ResourceDB.GetInstance("common_movepoint", targetObj.transform.position + Vector3.up * 0.1f, Quaternion.identity);
				// Each marker removes itself after 1.2 seconds.
				if(obj != null)
					obj.AddComponent<DelayDestroy>().delayTime = 1.2f;
			}
			else if(targetObj != child.gameObject)
			{
				// Any other hit except the hero itself moves the hero by touch; the collider's
				// name and layer then add a marker, a menu or an item pickup.
				child.MoveToTouch (hit.point);
				
				IsTouchMove = true;

				// Floor colliders get the marker at the tapped point, lifted 0.1 above the ground.
				if(targetObj.name.Contains("collision_floor"))
				{
					GameObject obj = ResourceDB.GetInstance("common_movepoint", new Vector3(hit.point.x, hit.point.y + 0.1f, hit.point.z), Quaternion.identity);
					if(obj != null)
						obj.AddComponent<DelayDestroy>().delayTime = 1.2f;
				}
				else if(targetObj.layer == LayerMask.NameToLayer("Others"))
				{
					// Objects on the Others layer make the hero walk up to them and open their
					// menu.
					child.MoveAndMenu(targetObj);
					TELSAVAN.Log("Others");
				}
				else if(targetObj.layer == LayerMask.NameToLayer("Item") && ! BattleManager.IsBattle && ! PlayerHeros.Player.IsBattleReady)
				{
					TELSAVAN.LogWarning("item");
					// The item case repeats the battle checks from the top of the method before
					// the hero walks over and hits the item.
					child.MoveAndHit(hit.point, targetObj);
				}
			}
		}
		else
		{
			TELSAVAN.Log("failed!!! raycast");
		}
	}
	
	//========================================================URF Players Joystick Control
	private void JoystickMoveRoutine(MovingJoystick move)
	{
		if(PlayerHeros.Player.IsBattleReady || BattleManager.IsBattle)
			return;
		
		if(PlayerControlManager.instance.target != null)
		{
			// Builds a ground-plane basis from the follow camera: right comes from forward and
			// world up, and upward is forward flattened onto the ground.
			Vector3 forward  = followControls.CameraTransform.forward;
			Vector3 right     = Vector3.Cross(forward, Vector3.up);
			Vector3 upward    = Vector3.Cross(Vector3.up, right);
		        	
			right.Normalize();
			upward.Normalize();
			
			// Example with the camera facing +z: right is (-1,0,0) and upward is (0,0,1), so the
			// negated x makes stick right move toward +x, and axis (0,1) yields (0,0,1), straight
			// away from the camera.
			Vector3 direction = right * -move.joystickAxis.x - upward * -move.joystickAxis.y;
			
			// A direction already reported sends nothing and resets dtime to zero, so a held
			// stick pointing that way never triggers a server report.
			if(oldDirection != direction)
			{
				// dtime grows while the direction differs from the last one reported, so the
				// server is told once MoveSyncRate passes. The starting value of 1 lets the first
				// change go out at once.
				dtime += Time.deltaTime;
				
				// A report needs Normal sync, a completed lobby entry and dtime past MoveSyncRate;
				// it carries the hero's current position and the new direction.
				if(GameSetting.MoveSyncType == MoveSyncType.Normal && ClientNet.webSocket.LobbyIsCompleteEntry && dtime > ServerValueListData.MoveSyncRate)
				{
					ltime = Time.realtimeSinceStartup - ltime;
					ClientNet.webSocket.REQ_MoveByJoystick(PlayerHeros.Player.Status.CHARID, target.CurPosition, true, direction);
					dtime = 0f;
					ltime = Time.realtimeSinceStartup;
				}
				
				// The hero is steered locally on every changed frame, whether or not a report went
				// out.
				target.MoveByJoystick(direction);
				// oldDirection only advances when this direction was reported or reporting is off,
				// so an unsent change keeps adding to dtime on later frames until it is sent.
				if(dtime == 0f || GameSetting.MoveSyncType != MoveSyncType.Normal || !ClientNet.webSocket.LobbyIsCompleteEntry)
					oldDirection =  direction;
			}
			else
			{
				dtime = 0f;
			}
		}
	}
	
	/// <summary>
	/// On release, tells the server that the stick stopped (flag false, zero direction) under the
	/// same sync conditions, then stops the hero.
	/// </summary>
	private void JoystickEndRoutine(MovingJoystick move)
	{
		if(PlayerHeros.Player.IsBattleReady || BattleManager.IsBattle)
			return;
		
		if(PlayerControlManager.instance.target != null)
		{
			if(GameSetting.MoveSyncType == MoveSyncType.Normal && ClientNet.webSocket.LobbyIsCompleteEntry)
				ClientNet.webSocket.REQ_MoveByJoystick(PlayerHeros.Player.Status.CHARID, target.CurPosition, false, Vector3.zero);
			target.MoveByJoystick(Vector3.zero);
		}
	}
	
	//========================================================
	public static void StartCameraView(SceneSetting setting)
	{
		// Hands the scene's camera setting to the follow camera; a null setting is only logged.
		if(setting != null)
		{
			TELSAVAN.Log("Camera Setting data");
			followControls.SetTargetview(setting);
		}
		else
		{
			TELSAVAN.Log("Camera Setting is null");
		}
	}
	
	/// <summary>
	/// Chooses cameras by scene name. Dungeon-style scenes use F_Camera plus a B_Camera whose
	/// parent must be named A_Dummy, and they spawn the P_Dummy prefab under Battle when B_Camera
	/// is absent. Labyrinth, Crusade, Arena and GuildRaid scenes always spawn a dummy rig and use
	/// only the battle camera, and any other scene uses Camera.main.
	/// </summary>
	public void FindCameraInScene()
	{
		string loadLevelName = Application.loadedLevelName;
		
		if(loadLevelName.Contains("Dungeon") || loadLevelName.Contains("EffectTool") || loadLevelName.Contains("EffectScene") || loadLevelName.Contains("Tutorial"))
		{
			fieldCamera = GameObject.Find("F_Camera");
			if(fieldCamera == null)
				TELSAVAN.Log("F_Camera not found!!!");
			
			battleCamera = GameObject.Find("B_Camera");
			
			if(battleCamera != null)
			{
				p_Dummy = null;
				// A parent with the wrong name leaves a_Dummy null, and p_Dummy stays null as
				// well.
				a_Dummy = battleCamera.transform.parent.gameObject;
				
				if(a_Dummy.name != "A_Dummy")
				{
					a_Dummy = null;
					TELSAVAN.Log("A_Dummy not found!!!");
				}
				else
				{
					p_Dummy = a_Dummy.transform.parent.gameObject;
					
					Animation pAnimation = a_Dummy.GetComponent<Animation>();
					if(pAnimation)
						TELSAVAN.Log(pAnimation.GetClipCount());
					else
						TELSAVAN.LogError("pAnimation is null");
				}
			}
			else
			{
				GameObject parent = GameObject.Find("Battle");
				
				TELSAVAN.Log("B_Camera not found! - Attached P_Dummy Object");
				
				// The spawned rig is P_Dummy, then A_Dummy, then the camera, so the first child at
				// each level is taken.
				p_Dummy = (GameObject) Instantiate(Resources.Load("Prefabs/_Camera/P_Dummy", typeof(GameObject)));
				
				// Drops the "(Clone)" suffix that Unity adds to instantiated names.
				p_Dummy.name = p_Dummy.name.Replace("(Clone)", string.Empty);
	  			p_Dummy.transform.parent = parent.transform;
				p_Dummy.transform.localPosition = Vector3.zero;
				
				a_Dummy = p_Dummy.transform.GetChild(0).gameObject;
				battleCamera = a_Dummy.transform.GetChild(0).gameObject;
			}
			
			// This pose is the one Battle_MoveCameraToOriginal returns to.
			bOriginalPosition = battleCamera.transform.position;
			bOriginalRotation = battleCamera.transform.rotation;
			
			AutoResolution.SetResolution(fieldCamera, false);
			AutoResolution.SetResolution(battleCamera, false);
			AutoResolution.SetResolutionNGUI();
			
			// Dungeon-style scenes start on the field camera with the battle camera hidden.
			battleCamera.SetActive(false);
			curCamera = fieldCamera;
		}
		else if(loadLevelName.Contains("Labyrinth") || loadLevelName.Contains("Crusade") || loadLevelName.Contains("Arena")
			|| loadLevelName.Contains("GuildRaid") || loadLevelName.Contains("Tutorial"))
		{
			string battleName = "Battle";
			string pdummyName = "P_Dummy";
			
			// GuildRaid uses the BossBattle parent and the B_Dummy prefab instead.
			if(loadLevelName.Contains("GuildRaid"))
			{
				battleName = "BossBattle";
				pdummyName = "B_Dummy";
			}

			fieldCamera = null;
			
			GameObject parent = GameObject.Find(battleName);
			
			TELSAVAN.Log("B_Camera not found! - Attached P_Dummy Object");
			
			p_Dummy = (GameObject) Instantiate(Resources.Load("Prefabs/_Camera/"+pdummyName, typeof(GameObject)));
			
			p_Dummy.name = p_Dummy.name.Replace("(Clone)", string.Empty);
  			p_Dummy.transform.parent = parent.transform;
			p_Dummy.transform.localPosition = Vector3.zero;
			
			a_Dummy = p_Dummy.transform.GetChild(0).gameObject;
			battleCamera = a_Dummy.transform.GetChild(0).gameObject;
			
			Animation pAnimation = a_Dummy.GetComponent<Animation>();
			if(pAnimation)
				TELSAVAN.Log(pAnimation.GetClipCount());
			else
				TELSAVAN.LogError("pAnimation is null");
			
			bOriginalPosition = battleCamera.transform.position;
			bOriginalRotation = battleCamera.transform.rotation;
			
			AutoResolution.SetResolution(battleCamera, false);
			AutoResolution.SetResolutionNGUI();
			
			// Here the battle camera is the only camera, so it starts active and current.
			battleCamera.SetActive(true);
			curCamera = battleCamera;
		}
		else
		{
			// Other scenes leave battleCamera and the dummies as they were.
			fieldCamera = Camera.main.gameObject;
			curCamera = fieldCamera;
		}
	}
	
	
	/// <summary>
	/// Only locates the cameras; it needs no hero and does not touch input.
	/// </summary>
	public static void StartEffectTest()
	{
		PlayerControlManager.instance.FindCameraInScene();
	}
	
	/// <summary>
	/// Sets up the cameras and the joystick reference like StartControl but ends paused, so the
	/// input handlers stay unhooked.
	/// </summary>
	public static void StartBattle()
	{
		if(PlayerControlManager.instance.target == null)
			return;
		
		TELSAVAN.Log("Player START CONTROL!!!");
		PlayerControlManager.instance.FindCameraInScene();
		
		PlayerControlManager.instance.joystick = GameObject.Find("SceneMain").GetComponentInChildren<EasyJoystick>();
		
		Pause();
	}
	
	/// <summary>
	/// Requires a hero. Resume subscribes input before the follow camera is reset onto the field
	/// camera and the hero. With no field camera, as in battle-only scenes, the follow camera is
	/// left as it was.
	/// </summary>
	public static void StartControl()
	{
		if(PlayerControlManager.instance.target == null)
			return;
		
		TELSAVAN.Log("Player START CONTROL!!!");
		PlayerControlManager.instance.FindCameraInScene();
		
		PlayerControlManager.instance.joystick = GameObject.Find("SceneMain").GetComponentInChildren<EasyJoystick>();
		
		//Subscribe Events
		Resume();
		
		if(fieldCamera != null)
		{
			curCamera = fieldCamera;
			
			Camera camera = fieldCamera.GetComponent<Camera>();
			followControls.SetActive(true);
			followControls.ResetCamera(camera, PlayerControlManager.instance.target.transform);
		}
	}
	
	public static void EndControl()
	{			
		if(PlayerControlManager.instance.target == null)
			return;
		
		Pause();
	}
	
	//=============================================================================
	public static void ChangeCamera(CameraMode changeType)
	{
		// Exactly one camera is active and tagged MainCamera, so Camera.main resolves to it; both
		// cameras must exist.
		if(changeType == CameraMode.Field)
		{
			fieldCamera.SetActive(true);
			battleCamera.SetActive(false);
			
			fieldCamera.tag = "MainCamera";
			battleCamera.tag = "Untagged";
			
			curCamera = fieldCamera;
		}
		else
		{
			fieldCamera.SetActive(false);
			battleCamera.SetActive(true);

			
			fieldCamera.tag = "Untagged";
			battleCamera.tag = "MainCamera";
			
			curCamera = battleCamera;
		} 
	}
	
	//=============================================================================
	public static void SetFollowControl(bool active)
	{
		followControls.SetActive(active);
	}
	
	//=============================================================================
	public static void SetBattleEndView(System.Action callback)
	{
		followControls.SetBattleEndView(callback);
	}

	#region Accessor
	/// <summary>
	/// MainCamera returns the field camera, not Camera.main, and it is null in battle-only scenes.
	/// </summary>
	public static GameObject MainCamera {
		get { return fieldCamera; }
	}
	
	public static GameObject BattleCamera {
		get { return battleCamera; }
	}
	
	public static GameObject CurCamera {
		get { return curCamera; }
	}
	#endregion

	#region Control
	
	[System.Obsolete("Use 'pause/resume' instead")]
	public static void PauseControl(bool pause)
	{
	}
	
	/// <summary>
	/// Only the first call after a Resume hides the joystick, clears the move flags and unhooks the
	/// handlers; later calls return at once.
	/// </summary>
	public static void Pause()
	{
		if(!IsControl)
			return;
		
		IsControl = false;
		
		if(instance.joystick)
			instance.joystick.Visible = false;
		
		IsTouchMove = false;
		instance.isJoystickMove = false;
		
		instance.UnsubscribeEvent();
	}
	
	public static void Resume()
	{
		// 2014.12.04 전투 대기중 퀘스트 말풍선 출력 시 조이스틱이 출력되는 문제 수정
		if (ChatObject.IsChatting && Application.loadedLevelName.Contains("Dungeon"))
		{
			// While chatting in a dungeon, control and handlers come back but the joystick stays
			// hidden, and isJoystickMove and the collision flag are left alone.
			if(IsControl)
				return;
			IsControl = true;
			instance.SubscribeEvent();
			return;
		}
		
		// Guarded so the handlers are never added twice, since a second subscribe would fire every
		// handler twice per event.
		if(IsControl)
			return;

		IsControl = true;
		
		if(instance.joystick)
			instance.joystick.Visible = true;
		
		instance.isJoystickMove = false;
		
		instance.SubscribeEvent();
		
		DungeonScene.IsCollisionHit = false;
	}
	
	/// <summary>
	/// Counts hide requests. Two false calls followed by one true leave _hideCount at 1 and the
	/// joystick hidden; the second true brings it to 0 and shows the joystick if control is active.
	/// Extra true calls clamp the count at 0.
	/// </summary>
	public static void ActivateJoystick(bool active)
	{
		#region Counting Pause Execute
		if(!active)
		{
			_hideCount++;
			
			if(instance.joystick && instance.joystick.Visible)
			{
				instance.joystick.Visible = false;
				IsTouchMove = false;
			}
		}
		else
		{
			_hideCount--;
			
			if(_hideCount <= 0)
			{
				_hideCount = 0;
				
				if(!IsControl)
					return;
				//일단 축적된 상수 초기화
				//2014-09-30 일반 컨트롤을 유지하면 '조이스틱' Visible값이 true가된다.
				//미리 조이스틱 객체를 등록하여 팝업 Visible값과 활성화 판단.
				if(instance.joystick)
					instance.joystick.Visible = active;
			}
		}
		#endregion
	}
	#endregion	

	#region Joystick
	public static EasyJoystick Joystick {
		get { return instance.joystick; }
	}
	#endregion
	
	#region Main Camera Zoom
	/// <summary>
	/// Switches the field camera's Camera component on or off without deactivating its GameObject;
	/// a missing camera is only logged.
	/// </summary>
	public static void EnableMainCamera(bool enable)
	{
		if(MainCamera != null)
		{
			Camera camera = MainCamera.GetComponent<Camera>();
			
			if(camera != null)
				camera.enabled = enable;
			else
				Debug.Log ("MainCamera - Camera Component is null!!!");
		}
		else
			Debug.Log ("MainCamera is null!!!");
	}
	
	/// <summary>
	/// In saves the current distance and eases over 0.5 s to that distance minus zoom_value, so a
	/// distance of 10 with the default 4 goes to 6. Out eases back to the saved distance, and
	/// Origin snaps to it.
	/// </summary>
	public static void MainCameraZoom(CameraZoom zoom, float zoom_value = 4f)
	{
		if(IsCamerazoom) return;
		if(instance.curZoom == zoom) return;
		// Set only after both guards, so a request dropped during an animation does not change
		// curZoom.
		instance.curZoom = zoom;
		
		switch(zoom)
		{
			case CameraZoom.Origin: instance.ZoomOrigin(); break;
			case CameraZoom.In: instance.StartCoroutine(instance.ZoomIn(zoom_value)); break;
			case CameraZoom.Out: instance.StartCoroutine(instance.ZoomOut()); break;
		}
	}
	
	private void ZoomOrigin()
	{
		followControls.idealDistance = this.originDistance;
		
		followControls.ApplyImmediate();
	}
	
	private IEnumerator ZoomIn(float zoom_value)
	{
		IsCamerazoom = true;
		this.originDistance = followControls.idealDistance;
		float from = followControls.idealDistance;
		float to = followControls.idealDistance - zoom_value;
		float t = 0f;
		float p = 0f;
		// Uses scaled game time: p = t / 0.5, so after 0.25 s the distance is halfway to the
		// target.
		float time = 0.5f;
		
		while(p < 1f)
		{
			followControls.idealDistance = Mathf.Lerp(from, to, p);
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			yield return null;
		}
		
		IsCamerazoom = false;
	}
	
	private IEnumerator ZoomOut()
	{
		IsCamerazoom = true;
		
		float from = followControls.idealDistance;
		float to = originDistance;
		float t = 0f;
		float p = 0f;
		float time = 0.5f;
		
		while(p < 1f)
		{
			followControls.idealDistance = Mathf.Lerp(from, to, p);
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			yield return null;
		}
		
		IsCamerazoom = false;
	}

	#endregion
	
	#region Trigger Event
	
	/// <summary>
	/// Starts the letterbox intro after waitTime; it requires a field camera.
	/// </summary>
	public static void StartFieldTrigger(float waitTime)
	{
		IsTriggerAction = true;
		Camera camera = fieldCamera.GetComponent<Camera>();
		instance.StartCoroutine(instance.Trigger_Start(camera, waitTime));
	}
	
	/// <summary>
	/// With no trigger or an empty m_AutoFire list, the cut scene skips to Trigger_End, which
	/// restores the view and control. Otherwise the camera flies to the first auto-fire target
	/// after waitTime.
	/// </summary>
	public static void StartTriggerEvent(TriggerObject triggerObject, float waitTime)
	{
		if(triggerObject == null || triggerObject.m_AutoFire.Count == 0)
		{
			Camera camera = fieldCamera.GetComponent<Camera>();
			instance.StartCoroutine(instance.Trigger_End(camera));
			return;
		}
		
		instance.triggerObject = triggerObject;
		instance.StartCoroutine(instance.Trigger_StartMove(waitTime));
	}
	
	/// <summary>
	/// Undoes Trigger_Start by restoring the GUI, input and follow camera. On_EndTrigger fires once
	/// and is cleared so that a later trigger does not repeat it.
	/// </summary>
	private void EndFieldTrigger()
	{
		NGUIScene.ShowGUI(true);
		Resume();
		SetFollowControl(true);
		IsTriggerAction = false;
		
		if (On_EndTrigger != null) {
			On_EndTrigger();
			On_EndTrigger = null;
		}
	}
	
	//####################################################################################################
	private IEnumerator Trigger_Start(Camera camera, float waitTime)
	{
		// After waitTime, hides the GUI and pauses input and the follow camera. Over 0.6 s it then
		// narrows the field of view from 35 to 28 and squeezes the viewport into _trect.
		yield return new WaitForSeconds(waitTime);
		
		NGUIScene.ShowGUI(false);
		Pause();
		SetFollowControl(false);
		
		_vrect = new Rect(camera.rect.x, camera.rect.y, camera.rect.width, camera.rect.height);
		_trect = new Rect(0f, 0.11f, 1f, 0.78f);
		
		Rect rect = new Rect(camera.rect.x, camera.rect.y, camera.rect.width, camera.rect.height);
		
		float t = 0f;
		float p = 0f;
		float time = 0.6f;
		
		while(true)
		{
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			
			camera.fieldOfView = Mathf.Lerp(35f, 28f, p);
			
			rect.y = Mathf.Lerp(_vrect.y, _trect.y, p);
			rect.height = Mathf.Lerp(_vrect.height, _trect.height, p);
			camera.rect = rect;
			
			// Ends when the lerps hit their targets exactly, which happens once p clamps to 1
			// after 0.6 s.
			if(camera.fieldOfView == 28f && rect.y == _trect.y && rect.height == _trect.height)
				break;
			
			yield return null;
		}
	}
	
	private IEnumerator Trigger_StartMove(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		// Shows the hero's weapon before the flight starts.
		PlayerHeros.Player.SetWeaponVisible(true);
		StartCoroutine(Trigger_MoveToTarget());
	}
	
	private IEnumerator Trigger_MoveToTarget()
	{
		Camera 		camera	= fieldCamera.GetComponent<Camera>();
		// The camera flies to the gate_dummy child of the first auto-fire trigger.
		Transform 	target	= triggerObject.m_AutoFire[0].transform.FindChild("gate_dummy");
		
		if(target == null)
			TELSAVAN.Log("target is null");
		
		_position 	= camera.transform.position;
		_rotation	= camera.transform.rotation;

		float t = 0f;
		float p = 0f;
		float time = 1f;

		// Only the position is interpolated; the camera's rotation is not changed during the
		// flight.
		from.position	= camera.transform.position;
		from.rotation	= camera.transform.rotation;
		
		to.position		= target.position;
		to.rotation		= target.rotation;
		
		yield return null;
		
		while(p < 1f)
		{
			camera.transform.position 	= Vector3.Lerp(from.position, to.position, p);
			
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			
			yield return null;
		}
		
		if(triggerObject != null)
		{
			// Fires every auto-fire trigger once the camera arrives, then holds for 1.6 s before
			// flying back.
			foreach(TriggerObject aTrigger in triggerObject.m_AutoFire)
				aTrigger.OnTrigger(false);
		}
		
		yield return new WaitForSeconds(1.6f);
		
		StartCoroutine(Trigger_MoveToReturn());
	}
	
	private IEnumerator Trigger_MoveToReturn()
	{
		// Flies back over 1 s to the pose saved in Trigger_MoveToTarget, then after 0.15 s runs
		// Trigger_End.
		Camera 	camera 	= fieldCamera.GetComponent<Camera>();
		
		float t = 0f;
		float p = 0f;
		float time = 1f;

		from.position	= camera.transform.position;
		from.rotation	= camera.transform.rotation;
		
		to.position		= _position;
		to.rotation		= _rotation;
		
		while(p < 1f)
		{
			camera.transform.position 	= Vector3.Lerp(from.position, to.position, p);
			
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			yield return null;
		}
		
		yield return new WaitForSeconds(0.15f);
		instance.StartCoroutine(instance.Trigger_End(camera));
	}
	
	private IEnumerator Trigger_End(Camera camera)
	{
		// Mirrors Trigger_Start: over 0.6 s the field of view goes from 28 back to 35 and the
		// viewport from _trect to _vrect. When both are reached, it waits 0.15 s and calls
		// EndFieldTrigger.
		Rect rect = new Rect(camera.rect.x, camera.rect.y, camera.rect.width, camera.rect.height);
		
		float t = 0f;
		float p = 0f;
		float time = 0.6f;
		
		while(true)
		{
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			
			camera.fieldOfView = Mathf.Lerp(28f, 35f, p);
			
			rect.y = Mathf.Lerp(_trect.y, _vrect.y, p);
			rect.height = Mathf.Lerp(_trect.height, _vrect.height, p);
			camera.rect = rect;
			
			if(camera.fieldOfView == 35f && rect.y == _vrect.y && rect.height == _vrect.height)
			{
				yield return new WaitForSeconds(0.15f);
				EndFieldTrigger();
				break;
			}
			
			yield return null;
		}
	}
	
	#endregion
	
	#region Event Handlers
	/// <summary>
	/// Adds one delegate per handler to the static EasyTouch and EasyJoystick events.
	/// </summary>
	public void SubscribeEvent()
	{
		EasyTouch.On_SimpleTap += new EasyTouch.SimpleTapHandler(On_SimpleTap);		
		EasyTouch.On_DoubleTap += new EasyTouch.DoubleTapHandler(On_DoubleTap);
		EasyTouch.On_LongTapStart += new EasyTouch.LongTapStartHandler(On_LongTapStart);
		EasyTouch.On_LongTap += new EasyTouch.LongTapHandler(On_LongTap);
		EasyTouch.On_LongTapEnd += new EasyTouch.LongTapEndHandler(On_LongTapEnd);
		
		EasyJoystick.On_JoystickMoveStart += new EasyJoystick.JoystickMoveStartHandler(On_JoystickMoveStart);
		EasyJoystick.On_JoystickMove += new EasyJoystick.JoystickMoveHandler(On_JoystickMove);
		EasyJoystick.On_JoystickMoveEnd += new EasyJoystick.JoystickMoveEndHandler(On_JoystickMoveEnd);
		EasyJoystick.On_JoystickTouchStart += new EasyJoystick.JoystickTouchStartHandler(On_JoystickTouchStart);
		EasyJoystick.On_JoystickTap += new EasyJoystick.JoystickTapHandler( On_JoystickTap );
		EasyJoystick.On_JoystickDoubleTap += new EasyJoystick.JoystickDoubleTapHandler( On_JoystickDoubleTap);
		EasyJoystick.On_JoystickTouchUp += new EasyJoystick.JoystickTouchUpHandler(On_JoystickTouchUp);

		EasyTouch.On_SwipeStart += new EasyTouch.SwipeStartHandler(On_SwipeStart);		
		EasyTouch.On_Swipe += new EasyTouch.SwipeHandler(On_Swipe);
		EasyTouch.On_SwipeEnd += new EasyTouch.SwipeEndHandler(On_SwipeEnd);
		
		EasyTouch.On_TouchStart2Fingers += new EasyTouch.TouchStart2FingersHandler(On_TouchStart2Fingers);
		EasyTouch.On_Cancel2Fingers += new EasyTouch.Cancel2FingersHandler(On_Cancel2Fingers);
		
		EasyTouch.On_PinchIn += new EasyTouch.PinchInHandler(On_PinchIn);
		EasyTouch.On_PinchOut += new EasyTouch.PinchOutHandler(On_PinchOut);
		EasyTouch.On_PinchEnd += new EasyTouch.PinchEndHandler(On_PinchEnd);
		
	}
	
	/// <summary>
	/// Removing a newly built delegate works because delegates for the same instance method compare
	/// equal.
	/// </summary>
	public void UnsubscribeEvent()
	{
		EasyTouch.On_SimpleTap -= new EasyTouch.SimpleTapHandler(On_SimpleTap);				
		EasyTouch.On_DoubleTap -= new EasyTouch.DoubleTapHandler(On_DoubleTap);
		EasyTouch.On_LongTapStart -= new EasyTouch.LongTapStartHandler(On_LongTapStart);
		EasyTouch.On_LongTap -= new EasyTouch.LongTapHandler(On_LongTap);
		EasyTouch.On_LongTapEnd -= new EasyTouch.LongTapEndHandler(On_LongTapEnd);
		
		EasyJoystick.On_JoystickMoveStart -= new EasyJoystick.JoystickMoveStartHandler(On_JoystickMoveStart);
		EasyJoystick.On_JoystickMove -= new EasyJoystick.JoystickMoveHandler(On_JoystickMove);
		EasyJoystick.On_JoystickMoveEnd -= new EasyJoystick.JoystickMoveEndHandler(On_JoystickMoveEnd);
		EasyJoystick.On_JoystickTouchStart -= new EasyJoystick.JoystickTouchStartHandler(On_JoystickTouchStart);
		EasyJoystick.On_JoystickTap -= new EasyJoystick.JoystickTapHandler( On_JoystickTap );
		EasyJoystick.On_JoystickDoubleTap -= new EasyJoystick.JoystickDoubleTapHandler( On_JoystickDoubleTap);
		EasyJoystick.On_JoystickTouchUp -= new EasyJoystick.JoystickTouchUpHandler(On_JoystickTouchUp);
		
		EasyTouch.On_SwipeStart -= new EasyTouch.SwipeStartHandler(On_SwipeStart);		
		EasyTouch.On_Swipe -= new EasyTouch.SwipeHandler(On_Swipe);
		EasyTouch.On_SwipeEnd -= new EasyTouch.SwipeEndHandler(On_SwipeEnd);
		
		EasyTouch.On_TouchStart2Fingers -= new EasyTouch.TouchStart2FingersHandler(On_TouchStart2Fingers);
		EasyTouch.On_Cancel2Fingers -= new EasyTouch.Cancel2FingersHandler(On_Cancel2Fingers);
		
		EasyTouch.On_PinchIn -= new EasyTouch.PinchInHandler(On_PinchIn);
		EasyTouch.On_PinchOut -= new EasyTouch.PinchOutHandler(On_PinchOut);
		EasyTouch.On_PinchEnd -= new EasyTouch.PinchEndHandler(On_PinchEnd);
	}

	//#######################################################################################	
	//Simple Tap
	private void On_SimpleTap(Gesture gesture)
	{
		// Taps are ignored during a stick touch or while the joystick is hidden; the joystick
		// reference must already have been found by StartControl or StartBattle.
		if(isJoystickMove || !MonoSingleton<PlayerControlManager>.instance.joystick.Visible)
			return;
		
		SimpleTabRoutine(gesture);
	}
	
	private void On_DoubleTap(Gesture gesture)
	{

	}

	private void On_LongTapStart(Gesture gesture)
	{
		
	}
	
	private void On_LongTap(Gesture gesture)
	{

	}
	
	private void On_LongTapEnd(Gesture gesture)
	{

	}
	
	//#######################################################################################
	//Joystick Move	
	private void On_JoystickTouchStart(MovingJoystick move)
	{
		// A stick touch cancels the tap-move state and marks the stick as held.
		isJoystickMove = true;
		IsTouchMove = false;
	}

	private void On_JoystickTap(MovingJoystick move)
	{
	}

	private void On_JoystickDoubleTap(MovingJoystick move)
	{
		//인게임 프레임 수 출력
		if(GameSetting.IsFPS == true)
			GameInfoPanel.Toggle();
	}

	private void On_JoystickTouchUp(MovingJoystick move)
	{
		isJoystickMove = false;
	}

	private void On_JoystickMoveStart(MovingJoystick move)
	{
		m_IsMoving = true;
	}
	
	private void On_JoystickMove(MovingJoystick move)
	{		
		// Only the player-movement stick drives the hero; events from any other joystick are
		// ignored here.
		if(move.joystickName == "EasyJoystick_PlayerMoving")
		{
			JoystickMoveRoutine(move);
		}
	}
	
	private void On_JoystickMoveEnd(MovingJoystick move)
	{
		// The move flags clear for any joystick, but only the movement stick stops the hero.
		m_IsMoving = false;
		isJoystickMove = false;
		
		if(move.joystickName == "EasyJoystick_PlayerMoving")
		{
			JoystickEndRoutine(move);
		}
	}
	
	//#######################################################################################
	private void On_SwipeStart(Gesture gesture)
	{
		// Remembers the finger of the first swipe that starts while the stick is held; On_Swipe
		// halves its rotation and On_SwipeEnd frees it.
		if(isJoystickMove && joystickTouchIndex == -1)
		{
			joystickTouchIndex = gesture.fingerIndex;
			return;
		}
	}

	private void On_Swipe(Gesture gesture)
	{
		if(MonoSingleton<PlayerControlManager>.instance.target != null)
		{
			// Example: a delta of (20, 6) pixels rotates by (10, 3) for the stick finger and by
			// the full (20, 6) for any other finger.
			if(joystickTouchIndex == gesture.fingerIndex)
				followControls.RotationMoving(gesture.deltaPosition / 2);
			else
				followControls.RotationMoving(gesture.deltaPosition);
		}
	}
	
	private void On_SwipeEnd(Gesture gesture)
	{
		if(joystickTouchIndex == gesture.fingerIndex)
			joystickTouchIndex = -1;
	}
	
	//#######################################################################################
	private void On_TouchStart2Fingers(Gesture gesture)
	{
		// Two-finger touches allow pinch but never twist; On_Cancel2Fingers turns both off.
		EasyTouch.SetEnableTwist(false);
		EasyTouch.SetEnablePinch(true);
	}
	
	private void On_PinchIn(Gesture gesture)
	{
		if(isJoystickMove)
			return;
		
		if(Application.loadedLevelName.Contains("Dungeon") && DungeonPanel.IsBossAutoMove)
			return;
		
		if(MonoSingleton<PlayerControlManager>.instance.target != null)
		{
			// The pinch delta is scaled by the frame time; PinchIn passes it to ZoomInOut as
			// positive and PinchOut as negative.
			float d = Time.deltaTime * gesture.deltaPinch;
			followControls.ZoomInOut(d);
		}
	}
	
	private void On_PinchOut(Gesture gesture)
	{
		if(isJoystickMove)
			return;
		
		if(Application.loadedLevelName.Contains("Dungeon") && DungeonPanel.IsBossAutoMove)
			return;
		
		if(MonoSingleton<PlayerControlManager>.instance.target != null)
		{
			float d = Time.deltaTime * gesture.deltaPinch;
			followControls.ZoomInOut(-d);
		}
	}
	
	private void On_PinchEnd(Gesture gesture)
	{
	}

	private void On_Cancel2Fingers(Gesture gesture)
	{
		EasyTouch.SetEnableTwist(false);
		EasyTouch.SetEnablePinch(false);
	}
	
	#endregion
	
	public void ChangeView(ViewInfo changeView, bool smooth = true)
	{
		// Copies every ideal follow value from changeView; unless smooth is false, reaching them
		// is left to the follow camera.
		followControls.idealDistance = changeView.distance;
		followControls.idealVertical = changeView.vertical;
		followControls.idealHorizontal = changeView.horizontal;
		followControls.idealRelativeHorizontalPos = changeView.relativeHorizontalPos;
		followControls.idealRelativeVerticalPos = changeView.relativeVerticalPos;
		
		if(!smooth)
			followControls.ApplyImmediate();
	}
	
	#region OrbitCamera
	public static void AutoMove_ZoomIn ()
	{
		// Shifts the joystick 500 left of its rest offset and sets autoMove. It then starts a zoom
		// of -0.08 per frame and the back-view loop, which runs until autoMove clears.
		if(Joystick != null)
			Joystick.JoystickPositionOffset = new Vector2(JoystickPosition.x + -500f,JoystickPosition.y);
			
		autoMove = true;
		instance.StartCoroutine(instance.AutoMove_ZoomInOut(-1));
		instance.StartCoroutine(instance.AutoMove_Backview(-1));
	}
	
	public static void AutoMove_ZoomOut()
	{
		// Restores the joystick offset and zooms at +0.08 per frame; clearing autoMove ends the
		// back-view loop on its next frame.
		if(Joystick != null)
			Joystick.JoystickPositionOffset = JoystickPosition;
			
		autoMove = false;
		instance.StartCoroutine(instance.AutoMove_ZoomInOut(1));
	}
	
	private IEnumerator AutoMove_Backview(float d)
	{
		if(instance.target)
		{
			while(true)
			{
				followControls.BackView(autoMove);
				
				if(!autoMove)
					break;

				yield return null;
			}
		}
	}
	
	private IEnumerator AutoMove_ZoomInOut(float d)
	{
		// Steps ZoomInOut by 0.08 times d each frame until idealDistance leaves the 8 to 11 band.
		// The check comes after the step, so a distance already outside the band stops after one
		// step.
		float delta		= 0.08f;
		float dMin		= 8f;
		float dMax		= 11f;
		delta *= d;
		
		if(instance.target)
		{
			while(true)
			{
				followControls.ZoomInOut(delta);
				
				if(followControls.idealDistance <= dMin || followControls.idealDistance >= dMax)
					break;
				
				yield return null;
			}
		}
		
		// Clears the stick flag when the zoom ends, whether or not a hero exists.
		isJoystickMove = false;
	}
	
	public static void ReleaseAutoMove()
	{
		// Only acts during auto-move: it stops it, clears the stick flag and returns the follow
		// camera to its scene view.
		if(autoMove == false)
			return;
		
		autoMove = false;
		instance.isJoystickMove = false;
		
		if(instance.target)
			followControls.SceneView();
	}
	#endregion
	
	#region BattleCamera
	private static IEnumerator _MoveOrbit(Transform moveCamera, Transform moveNode, CActor target, float time)
	{
		isMoveOk = false;
		// Origin position
		Vector3 from	= moveCamera.position;
		Vector3 to		= moveNode.position;
		
		// The look-at point is read once, so the camera keeps facing where the target's body was
		// at the start.
		Vector3 lookPos = target.GetPosition("body");
		
		float t = 0f;
		float p = 0f;
				
		// A zero duration becomes 1 ms, so p reaches 1 after the first frame.
		if(time == 0f) time = 0.001f;
		
		while(p < 1f)
		{
			// Both ends are taken relative to a point one unit below their midpoint and slerped,
			// so the path arcs upward. Example: from (0,0,0) to (4,0,0) the centre is (2,-1,0),
			// and halfway the camera is at (2, 1.24, 0).
			Vector3 center 	= (from + to) * 0.5f;
			center			-= Vector3.up;
			
			Vector3 start 	= from - center;
			Vector3 end 	= to - center;
			
			moveCamera.position	= Vector3.Slerp(start, end, p);
			moveCamera.position	+= center;
			moveCamera.LookAt(lookPos);
			
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			
			yield return null;
		}
		
		isMoveOk = true;
	}
	
	public static IEnumerator Battle_MoveOrbit(Transform moveCamera, Transform moveNode, CActor target, float time)
	{
		// Runs _MoveOrbit on the singleton, so callers can yield on it from any coroutine.
		yield return instance.StartCoroutine(_MoveOrbit(moveCamera, moveNode, target, time));
	}
	
	/// <summary>
	/// Blends position linearly and rotation spherically from the camera's current pose to
	/// moveNode's over time seconds, using the shared from/to nodes.
	/// </summary>
	public static IEnumerator Battle_MoveCamera(Transform moveCamera, Transform moveNode, float time)
	{
		isMoveOk = false;
		
		from.position	= moveCamera.position;
		from.rotation	= moveCamera.rotation;
		
		to.position		= moveNode.position;
		to.rotation		= moveNode.rotation;
		
		float t = 0f;
		float p = 0f;
		
		if(time == 0f) time = 0.001f;
		
		while(p < 1f)
		{
			moveCamera.position 	= Vector3.Lerp(from.position, to.position, p);
			moveCamera.rotation		= Quaternion.Slerp(from.rotation, to.rotation, p);
			
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			yield return null;
		}
		
		isMoveOk = true;
	}
	
	public static IEnumerator Battle_MoveCameraToOriginal(float time)
	{
		from.position	= battleCamera.transform.position;
		from.rotation	= battleCamera.transform.rotation;
		
		to.position		= bOriginalPosition;
		to.rotation		= bOriginalRotation;
		
		float t = 0f;
		float p = 0f;
		
		if(time == 0f) time = 0.001f;
		
		while(p < 1f)
		{
			battleCamera.transform.position 	= Vector3.Lerp(from.position, to.position, p);
			battleCamera.transform.rotation		= Quaternion.Slerp(from.rotation, to.rotation, p);
			
			t += Time.deltaTime;
			p =  Mathf.Clamp01(t / time);
			yield return null;
		}
		
		// Sets the pose exactly, since the last loop frame writes the blend from the step before p
		// reached 1.
		battleCamera.transform.position = bOriginalPosition;
		battleCamera.transform.rotation	= bOriginalRotation;
	}

	private static string Battle_CriSkill_CameraStart(CActor attackMember)
	{
		ActiveSkillInfo skillInfo = null;

		if(skillInfo == null)
			TELSAVAN.Log("skillInfo is null!!!");
		
		string seqAnimClip = skillInfo != null ? skillInfo.Skill_Camera : string.Empty;
		if(seqAnimClip == string.Empty)
		{
			seqAnimClip = attackMember.Status.IFF + "_Active_01";
			TELSAVAN.Log("seqAnimClip is null!!! = " + (skillInfo != null ? (object)skillInfo.Id : null));
		}
		else
		{
			seqAnimClip = attackMember.Status.IFF + "_Active_01";
		}
		
		// Saves p_Dummy's pose so the "Out" step can put it back, then moves the rig to the
		// attacker's foot dummy so the clip plays around that actor.
		pDummyPosition = p_Dummy.transform.position;
		pDummyRotation = p_Dummy.transform.rotation;
		
		//Move Player Pos
		p_Dummy.transform.position = attackMember.GetDummy("foot").transform.position;
		
		// Returns a clip named from the attacker's IFF followed by "_Active_01".
		return seqAnimClip;
	}

	private static void Battle_CriSkill_CameraEnd()
	{
		p_Dummy.transform.position = pDummyPosition;
		p_Dummy.transform.rotation = pDummyRotation;
	}

	public static IEnumerator Battle_CriSkill_CameraSequence(string sequence, CActor attackMember, float speed = 1f, System.Action On_StepCompleted = null)
	{
		// "In" is tested first, so a name that holds both words counts as In. Out restores the rig
		// before playing the stored clip backwards.
		if(sequence.Contains("In"))
		{
			seqAnimClip = Battle_CriSkill_CameraStart(attackMember);
			yield return instance.StartCoroutine(instance.State_CameraIn(seqAnimClip, speed));
		}
		else if(sequence.Contains("Out"))
		{
			Battle_CriSkill_CameraEnd();
			yield return instance.StartCoroutine(instance.State_CameraOut(seqAnimClip, speed));
			seqAnimClip = string.Empty;
		}
		else
		{
			TELSAVAN.Log("wrong sequence = " + sequence);
		}
	}
	
	public static IEnumerator Battle_LabyrinthClear(System.Action On_Callback = null)
	{
		// Plays Win_Camera_01 on A_Dummy at normal speed, then calls the callback once.
		yield return instance.StartCoroutine(instance.State_CameraIn("Win_Camera_01", 1f));
		
		if (On_Callback != null) {
			On_Callback();
			On_Callback = null;
		}
	}
	
	private IEnumerator State_CameraIn(string seqAnimClip, float speed)
	{
		Animation pAnimation = a_Dummy.GetComponent<Animation>();
		
		// After starting the clip, waits its length in seconds of game time.
		pAnimation[seqAnimClip].speed = speed;
		pAnimation.Play(seqAnimClip);
		
		float t = 0f;
		float l = pAnimation[seqAnimClip].length;
		
		while(true)
		{
			t += Time.deltaTime;
			
			if(t >= l)
				break;
			
			yield return null;
		}
	}
	
	private IEnumerator State_CameraOut(string seqAnimClip, float speed)
	{
		Animation pAnimation = a_Dummy.GetComponent<Animation>();
		
		// Plays in reverse with a negative speed from the clip's end and finishes when its time
		// reaches 0; at speed 1 a 2 s clip runs from time 2 down to 0.
		pAnimation[seqAnimClip].speed = -speed;
		pAnimation[seqAnimClip].time = pAnimation[seqAnimClip].length;
		pAnimation.Play(seqAnimClip);
		
		float t = 0f;
		
		while(true)
		{
			t = pAnimation[seqAnimClip].time;
			
			if(t <= 0f)
				break;
			
			yield return null;
		}
	}
	#endregion
}
