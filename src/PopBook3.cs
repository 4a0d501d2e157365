/*
 * Runs the monster book screen. It hides the player, main camera and joystick, lists ally monsters
 * by attribute tab, and shows the selected monster as a 3D model with its info. Selecting a
 * monster replaces the model, moves the model's camera under a temporary root and plays a camera
 * animation, after which mouse drags turn the model. Close runs OnClose once, fades out, restores
 * the player and controls, and destroys the model and the pop-up. The static instance is set in
 * Awake and cleared in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PopBook3 : Panel {
	public static PopBook3 instance = null;
	public static PopBook3 Pop() {
		GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/Book/PopBook3", false);
		PopBook3 popBook = obj.GetComponent<PopBook3>();
		
		return popBook;
	}
	
	public UIToggle[] toggleTabs = new UIToggle[6];

	private string setType = string.Empty;

	public Action OnClose;

	private Action<string> backupPrevCallback = null;

	public UILabel ItemCount;

	private Camera _camera;
	private Vector3 _saveCamPos;
	private Quaternion _saveCamRot;
	private Transform _cameraParent;
	private GameObject _tmpCameraRoot;
	public BookMonInfo bookMonInfo;
	public BookMonList bookMonList;

	private MonsterAllyInfo monInfo;
	private CMonster showsMonster;

	private Vector3 _dragOrigin = Vector3.zero;

	private CActor _actor = null;

	void Awake() {
		instance = this;
		WriteItemCount(PlayerInventory.CostumeItemList.Count, CostumeData.CostumeInfoList.Count);

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
		
		PlayerHeros.Player.SetActive(false);
		PlayerControlManager.EnableMainCamera(false);
		PlayerControlManager.ActivateJoystick(false);
		
		if(LobbyMain.instance != null) {
			LobbyMain.instance.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);
		}
		
		// The Total tab is built before SetMonsterInfo so that GetFirstMon already has an entry,
		// because the list coroutine adds the first one before StartCoroutine returns.
		bookMonList.SetData();
		OnClick_Total();
		SetMonsterInfo(bookMonList.GetFirstMon());
	}

	/// <summary>
	/// Plays a camera animation forward or backward and calls onComplete when it ends. Forward play
	/// adds frame deltas until the clip length is reached, and each frame it sets _actor to the
	/// shown monster, which enables drag rotation in Update. Reverse play starts the clip at its
	/// end with speed -1 and waits for its time to reach 0. The book_camera clip is added to the
	/// camera only when it is missing.
	/// </summary>
	IEnumerator userFocusCamera(Camera cam, bool isReverse, string aniName, Action onComplete) {
		Camera pcamera = cam;
		AutoResolution.SetResolution(pcamera);
		Animation pAnimation = pcamera.GetComponent<Animation>();
		if (pAnimation == null) {
			pAnimation = pcamera.gameObject.AddComponent<Animation>();
		}

		if (pAnimation.GetClip("book_camera") == null) {
			AnimationClip clip = Resources.Load<AnimationClip>("Anim/book_camera");
			if (clip != null) {
				pAnimation.AddClip(clip, "book_camera");
			} else {
				TELSAVAN.LogError("animation clip is null");
			}
		}

		if (isReverse) {
			pAnimation[aniName].speed = -1;
		} else {
			pAnimation[aniName].speed = 1;
		}
		pAnimation.Play(aniName);

		float animTime = 0.0f;
		float aniLen =  pAnimation[aniName].length;

		if (isReverse) {
			pAnimation[aniName].time = aniLen;
			while (true) {
				animTime  = pAnimation[aniName].time;

				if (animTime <= 0.0f) {
					if(onComplete != null) {
						onComplete.Invoke();
					}
					break;
				}				

				yield return null;
			}
		} else {
			while (true) {
				_actor = showsMonster;
				animTime += Time.deltaTime;

				if (animTime >= aniLen) {
					if(onComplete != null) {
						onComplete.Invoke();
					}
					break;
				}
				
				yield return null;
			}
		}
	}

	public void SetCamera(Camera cam) {
		if (cam == null) {
			TELSAVAN.LogError("camera is null");
			return;
		}

		// 카메라를 셋팅
		_camera = cam;
		_camera.farClipPlane = 120f;
		_camera.clearFlags = CameraClearFlags.Skybox;
		// Only the Player and Default layers are drawn, which includes the Player layer the shown
		// monster is moved to.
		_camera.cullingMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Default"));
		_camera.enabled = true;

		_cameraParent = _camera.transform.parent;
		_saveCamPos = _camera.transform.localPosition;
		_saveCamRot = _camera.transform.localRotation;
		// The camera moves under a new root placed at its old parent's pose, so it keeps its place
		// while detached; ResetCamera restores the saved local pose later.
		_tmpCameraRoot = new GameObject("tmpCameraRoot");
		_tmpCameraRoot.transform.rotation = _cameraParent.rotation;
		_tmpCameraRoot.transform.position = _cameraParent.position;
		_camera.transform.parent = _tmpCameraRoot.transform;
	}
	
	/// <summary>
	/// Undoes SetCamera by putting the camera back under its parent at the saved pose, disabling it
	/// and destroying the temporary root; it does nothing if no camera was set.
	/// </summary>
	public void ResetCamera() {
		if (_camera != null) {
			_camera.transform.parent = _cameraParent;
			_camera.farClipPlane = 20f;
			_camera.transform.localPosition = _saveCamPos;
			_camera.transform.localRotation = _saveCamRot;
			_camera.enabled = false;
			_saveCamPos = Vector3.zero;
			Destroy(_tmpCameraRoot);
		}
	}

	void OnDestroy() {
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
		
		// Lobby items are shown again only when no NPC dialog box is present.
		if(UI_Utill.GetComponentFromRoot<NPCDialogBox>(false) == null) {
			if(LobbyMain.instance != null) {
				LobbyMain.instance.HideItem((int)LobbyMain.HideType.SHOW_ALL);
			}
		}
		instance = null;
	}

	void WriteItemCount(int count, int max){
		ItemCount.text = string.Format("({0}/{1})", count, max);
	}
	
	public void On_BtnClose() {
		Close();
	}

	void Close() {
		if(OnClose != null) {
			OnClose();
			// OnClose is cleared after the call, so a second Close does not run it again.
			OnClose = null;
		}

		WaitPrgs.show(false, false);
		// Restoring the player, controls and camera and destroying the model and pop-up all happen
		// in the first callback passed to the fade; the second callback hides the progress
		// indicator.
		AutoFade.StartFade(Color.black, null,
		                   () => {
			PlayerHeros.Player.SetActive(true);	

			if(PlayerHeros.Player.talkNPC != null)
				PlayerHeros.Player.talkNPC.TalkTo();
			
			PlayerControlManager.EnableMainCamera(true);
			PlayerControlManager.ActivateJoystick(true);

			if (showsMonster != null) {
				ResetCamera();
				Destroy(showsMonster.gameObject);
			}
			Destroy(gameObject);
		},
		() => {
			WaitPrgs.hide();
		}
		);

		if(ChatObject.IsOpened) {
			ChatObject.CloseChat();
		}
	}

	void SetMonsterInfo(MonsterAllyInfo monInfo) {
		if (monInfo == null) {
			TELSAVAN.LogError("monInfo is null");
			return;
		}

		// show monster
		if (showsMonster != null) {
			ResetCamera();
			Destroy(showsMonster.gameObject);
		}
		// _actor is cleared so that dragging does nothing until the new camera animation sets it
		// again.
		_actor = null;

		showsMonster = ActorManager.CreateAllyMonster(monInfo.Id, true);
		if (showsMonster != null) {
			showsMonster.SetActive(true);
			showsMonster.ChangeLayerMask("Player");
			showsMonster.transform.position = PlayerHeros.Player.transform.position;
			showsMonster.transform.rotation = PlayerHeros.Player.transform.rotation;
			showsMonster.SetMyInfoPose();
			showsMonster.PCamera.clearFlags = CameraClearFlags.Skybox;
			showsMonster.PCamera.cullingMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Default"));
			showsMonster.PCamera.enabled = true;
			SetCamera(showsMonster.PCamera);
			StartCoroutine(userFocusCamera(_camera, false, "book_camera", null));
		}

		bookMonInfo.SetData(monInfo);
	}

	public void OnClickMonster(InvenCharacter selected) {
		if(selected._monAllyInfo != null) {
			SetMonsterInfo(selected._monAllyInfo);
		} else {
			TELSAVAN.LogError("Ally Monster Info is null!");
		}
	}

	public void SelectedTab(string type) {
		// Choosing the tab already shown does nothing and the list is not rebuilt; setType starts
		// empty, so the first call always builds the list.
		if (setType == type) {
			return;
		}
		setType = type;
		
		switch(setType) {
		case "Total":
			toggleTabs[0].value = true;
			break;
		case "Fire":
			toggleTabs[1].value = true;
			break;
		case "Water":
			toggleTabs[2].value = true;
			break;
		case "Earth":
			toggleTabs[3].value = true;
			break;
		case "Light":
			toggleTabs[4].value = true;
			break;
		case "Dark":
			toggleTabs[5].value = true;
			break;
		}

		bookMonList.ResetList(setType);
	}
	
	public void OnClick_Total() {
		SelectedTab("Total");
	}
	public void OnClick_Fire() {
		SelectedTab("Fire");
	}
	public void OnClick_Water() {
		SelectedTab("Water");
	}
	public void OnClick_Earth() {
		SelectedTab("Earth");	
	}
	public void OnClick_Light() {
		SelectedTab("Light");
	}
	public void OnClick_Dark() {
		SelectedTab("Dark");
	}

	void Update() {
		if (_actor == null)
			return;

		if (Input.GetMouseButtonDown(0)) {
			_dragOrigin = Input.mousePosition;
		} else if (Input.GetMouseButton(0)) {
			// A zero origin means no drag is in progress. The origin is reset on release, and a
			// press that began while _actor was null is ignored.
			if (_dragOrigin == Vector3.zero)
				return;
			
			float speed = 20f;
			// Only the movement since the last frame is converted, because the origin is moved to
			// the current mouse position right after.
			Vector3 rota = PlayerHeros.Player.ICamera.ScreenToViewportPoint(Input.mousePosition - _dragOrigin);
			_dragOrigin = Input.mousePosition;
			Transform ptransform = null;
			
			ptransform = _actor.transform;
			
			if (ptransform != null) {
				// Horizontal drag in viewport units times 20 gives degrees; a drag across half the
				// screen (0.5) turns the model 10 degrees.
				ptransform.Rotate(Vector3.up, -rota.x * speed);
			}
		} else {
			_dragOrigin = Vector3.zero;
		}
	}
}
