/*
 * Opens and closes the lobby bag screen, which shows the player's hero in 3D beside its detail
 * panel and item list. pop zooms the main camera and fades to black; inside the fade it builds the
 * prefab, calls SetData, swaps the main camera for the hero's own camera and hides lobby widgets.
 * OnClick_Close reverses this and destroys the object, which runs OnDestroy. SetData moves the
 * hero camera under a temporary root through SetCamera, and ResetCamera puts it back. While the
 * screen is open, Update turns the hero by horizontal mouse drags that start outside NGUI widgets.
 */
using UnityEngine;
using System.Collections.Generic;

public class LobbyMyBag : MonoBehaviour
{
    // Hero Detail Info
    public ActorInfo _myHeroInfo;
    public MyBagItemList _myBagList;

    /// <summary>
    /// Saved by SetCamera so ResetCamera can restore the camera's parent and local pose. A
    /// _saveCamPos of Vector3.zero means nothing is saved.
    /// </summary>
    Camera _camera;
    Vector3 _saveCamPos;
    Quaternion _saveCamRot;
    Transform _cameraParent;
    GameObject _tmpCameraRoot;

    /// <summary>
    /// Screen point of the last drag sample; Vector3.zero means no drag is active.
    /// </summary>
    Vector3 _dragOrigin = Vector3.zero;


    public static void pop(System.Action onPop)
    {
        PlayerControlManager.MainCameraZoom(CameraZoom.In, 4f);
        // All setup runs in the delegate passed to StartFade, so the scene swap happens under the
        // black fade.
        AutoFade.StartFade(0f, 0.4f, 0.15f, Color.black, null, delegate()
        {
            GameObject prefThis = NGUIScene.AddChild("Prefabs/UI/lobby/MyBag/LobbyMyBag", false);
            LobbyMyBag uiThis = prefThis.GetComponent<LobbyMyBag>();
            uiThis.SetData();

            PlayerControlManager.EnableMainCamera(false);
            Camera playerCamera = PlayerHeros.Player.ICamera;

	        // A depth-only clear keeps what earlier cameras drew and renders the hero over it.
	        // Culling is limited to SnapShot and Default, and the hero is moved onto SnapShot so
	        // this camera shows it.
	        playerCamera.clearFlags = CameraClearFlags.Depth;
			playerCamera.cullingMask = (1 << LayerMask.NameToLayer("SnapShot"));
            playerCamera.cullingMask |= (1 << (int)LayerMask.NameToLayer("Default"));
			playerCamera.enabled = true;

	        PlayerHeros.Player.ChangeLayerMask("SnapShot");
            LobbyMain lobby = UI_Utill.GetComponentFromRoot<LobbyMain>(false);
            lobby.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);

            // Both lookups are null-checked, so the bag still opens when these objects are absent.
            Transform comp = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
            if (comp != null) comp.gameObject.SetActive(false);
            GameObject nameLables = GameObject.Find("NameLabels");
            if (nameLables != null) nameLables.SetActive(false);

            // onPop runs only after the bag is built and the cameras are swapped.
            if (onPop != null) onPop();
        });
    }



	void Start ()
	{
        PlayerControlManager.ActivateJoystick(false);
        // The back key is bound here and unbound in OnDestroy, so both the key and the button
        // close through the same fade.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);
	}

	void OnDestroy()
	{
        // ResetCamera zeroes _saveCamPos whenever it has a camera, so the restore block below runs
        // only when no camera was ever set.
        ResetCamera();
        gameObject.SetActive(false);
        UI_Utill.Destroy<PopItemInfo>();
        if (_saveCamPos != Vector3.zero)
        {
            Camera cam = PlayerHeros.Player.ICamera;
            cam.transform.localPosition = _saveCamPos;
            cam.transform.localRotation = _saveCamRot;
        }
        PlayerInventory.NewItemIdList.Clear();
        PlayerAllyMonList.NewMonsterIdList.Clear();

        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);
	}

    public void SetCamera(Camera cam)
    {
        _camera = cam;
        // The far clip is 120 while the bag is open; ResetCamera sets it to 20.
        _camera.farClipPlane = 120f;
        _camera.clearFlags = CameraClearFlags.Depth;
        _camera.cullingMask = (1 << LayerMask.NameToLayer("SnapShot") | 1 << LayerMask.NameToLayer("Default"));
        _camera.enabled = true;

        _saveCamPos = _camera.transform.localPosition;
        _saveCamRot = _camera.transform.localRotation;

        _cameraParent = _camera.transform.parent;
        // The temporary root copies the parent's world pose, so the camera's view doesn't jump
        // when it is reparented. ResetCamera destroys this root.
        _tmpCameraRoot = new GameObject("tmpCameraRoot");
        _tmpCameraRoot.transform.rotation = _cameraParent.rotation;
        _tmpCameraRoot.transform.position = _cameraParent.position;
        _camera.transform.parent = _tmpCameraRoot.transform;
    }

    public void ResetCamera()
    {
        if (_camera != null)
        {
            _camera.transform.parent = _cameraParent;
            _camera.farClipPlane = 20f;
            _camera.transform.localPosition = _saveCamPos;
            _camera.transform.localRotation = _saveCamRot;
            _camera.enabled = false;

            // Zeroing marks the saved pose as consumed.
            _saveCamPos = Vector3.zero;
            Destroy(_tmpCameraRoot);
        }
    }

	void Update()
	{
		if(Input.GetMouseButtonDown(0))
		{
			// A press over an NGUI widget doesn't start a drag, so buttons and the item list don't
			// turn the hero.
			if(false == NGUIScene.IsTouchHoverNGUI(Input.mousePosition))
			{
				_dragOrigin = Input.mousePosition;
			}
		}
		else if(Input.GetMouseButton(0))
		{
			// A drag origin of Vector3.zero means no drag is active. The rotation is measured from
			// the last frame's point, so holding still does not turn the hero.
			if(_dragOrigin != Vector3.zero)
			{
				float speed = 20f;
				// For a full-screen camera 1000 pixels wide, a 100-pixel move to the right gives x
				// = 0.1, which turns the hero by -2 degrees.
				Vector3 pos = _camera.ScreenToViewportPoint(Input.mousePosition - _dragOrigin);
				_dragOrigin = Input.mousePosition;
				Transform hero = null;
                // No rotation happens while the player's object is inactive.
                if (PlayerHeros.Player.gameObject.activeSelf)
                    hero = PlayerHeros.Player.transform;
				if(hero != null)
				{
					hero.Rotate(Vector3.up, -pos.x * speed);
				}
			}
		}
		else
		{
			_dragOrigin = Vector3.zero;
		}
	}

    public void SetData()
    {
        gameObject.SetActive(true);
        // The hero's rotation is reset each time the bag opens, so drag rotation from an earlier
        // visit doesn't carry over.
        PlayerHeros.Player.transform.rotation = Quaternion.identity;
        // Snaps the detail panel to its shown state, with no animation and no callback.
        _myHeroInfo.Show(true, null, true);
        _myHeroInfo.SetData(PlayerHeros.Player);

        // The inventory is sorted by the type picked in _sortList before the list for the current
        // tab is built.
        _myBagList._curSortType = _myBagList._sortList.value;
        PlayerInventory.Sort(_myBagList._curSortType, true);
        _myBagList.Remove(null);
        _myBagList.SetData(_myBagList._type);

        // Saved only when nothing is saved yet; SetCamera below saves from the same camera again.
        if (_saveCamPos == Vector3.zero)
        {
            Camera cam = PlayerHeros.Player.ICamera;
            _saveCamPos = cam.transform.localPosition;
            _saveCamRot = cam.transform.localRotation;
        }

		Transform helpTF = transform.Find("btnHelp");
		if(helpTF != null)
		{
			helpTF.gameObject.SetActive(true);
		}
		

        SetCamera(PlayerHeros.Player.ICamera);

        AnalyticsManager.Get().SendView("LobbyMyBag", string.Empty);
    }

    public void OnClick_Close()
    {
        // Mirrors pop: zoom out, then undo the camera, layer and widget changes under the fade.
        PlayerControlManager.MainCameraZoom(CameraZoom.Out, 4f);
        AutoFade.StartFade(Color.black, null, delegate()
        {
            PlayerControlManager.Resume();
            PlayerControlManager.EnableMainCamera(true);
            PlayerHeros.Player.ChangeLayerMask("Character");

            Camera playerCamera = PlayerHeros.Player.ICamera;
            playerCamera.enabled = false;

            GameObject nameLables = UI_Utill.findGameObjectRecursivelyFromRoot("NameLabels");
            if (nameLables != null) nameLables.SetActive(true);
            Transform comp = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
            if (comp != null) comp.gameObject.SetActive(true);
            LobbyMain lobby = UI_Utill.GetComponentFromRoot<LobbyMain>(false);
            lobby.HideItem((int)LobbyMain.HideType.SHOW_ALL);

            if (ChatObject.IsOpened)
            {
                ChatObject.CloseChat();
            }
            // Destroying the object runs OnDestroy, which restores the camera, re-enables the
            // joystick and drops the back-key binding.
            Destroy(gameObject);
        });
    }

    public void OnClick_ToggleWeapon()
    {
        // Each tab repeats the same Remove(null) then SetData pair that SetData uses, with a fixed
        // type name.
        _myBagList.Remove(null);
        _myBagList.SetData("Weapon");
    }

    public void OnClick_ToggleEquip()
    {
        _myBagList.Remove(null);
        _myBagList.SetData("Equip");
    }

    public void OnClick_ToggleETC()
    {
        _myBagList.Remove(null);
        _myBagList.SetData("ETC");
    }
}
