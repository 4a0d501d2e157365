/*
 * Runs a popup for browsing the party: Start hides the UserProperty bar, turns off follow control
 * in the Lobby and the joystick, fades in and binds the back key, and OnDestroy reverses the bar,
 * follow-control, joystick and back-key changes. SetData saves the player's pose and fills the
 * ally list and currency labels; ChangeCharacter then shows the chosen actor at that pose and
 * refreshes the buttons and core progress bar. Update moves the actor's own camera onto a
 * temporary root through SetCamera, restoring it with ResetCamera, and turns the actor with
 * horizontal mouse drags.
 */
using UnityEngine;

public class PopPartyManagerOld : MonoBehaviour {
	public UIButton _btnGrow = null;
	public UIButton _btnHelmet = null;
	public UIButton _btnReinforce = null;

	[HideInInspector]
	public CActor _actor = null;
	public CharInfo _myHeroInfo = null;
	public CharList _myAllyList = null;
	public CharFrame3D _charFrame3D = null;
    public UIGrid _gridSkill = null;
	public UISlider _prgsBarPiece = null;
	public UILabel _lblPrgsBar = null;

	/// <summary>
	/// Set from the player in SetData; every actor shown is placed at this pose, and OnClick_Close
	/// returns the player to it.
	/// </summary>
	private Vector3 _position;
	private Quaternion _rotation;
    public UserPropertyUnit Unit_Crystal,Unit_Gold;

    /// <summary>
    /// Local pose of the actor camera before SetCamera, restored by ResetCamera.
    /// </summary>
    private Vector3 _saveCamPos;
    private Quaternion _saveCamRot;

    private Camera _camera = null;
    private Transform _cameraParent;
    private GameObject _tmpCameraRoot;
    private Vector3 _dragOrigin = Vector3.zero;

	// Use this for initialization
	void Start () {

		UserProperty userProperty = UI_Utill.GetComponentFromRoot<UserProperty> (false);
        if (userProperty != null)
        {
            userProperty.gameObject.SetActive(false);
		}

		if (Application.loadedLevelName == "Lobby")
        {
            PlayerControlManager.SetFollowControl(false);
        }

        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f);
        PlayerControlManager.ActivateJoystick(false);

        // The back key runs OnClick_Close, which destroys this object and so leads into OnDestroy.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);
	}

	void OnDestroy()
    {
        UserProperty userProperty = UI_Utill.GetComponentFromRoot<UserProperty>(false);
        if (userProperty != null)
        {
            userProperty.gameObject.SetActive(true);
        }

        if (Application.loadedLevelName == "Lobby")
        {
            PlayerControlManager.SetFollowControl(true);
        }

        PlayerAllyMonList.NewMonsterIdList.Clear();
        PlayerInventory.NewItemIdList.Clear();
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);

        // Puts the actor camera back under its original parent and pose and destroys the temporary
        // root built in SetCamera.
        ResetCamera();

        // Actors other than the player are hidden again; the player stays active.
        if (_actor != PlayerHeros.Player)
            _actor.SetActive(false);
	}

	public void SetData() {
		gameObject.SetActive (true);
        // Clearing _actor makes the next ChangeCharacter treat any actor as a new one.
        this._actor = null;

		_position = PlayerHeros.Player.transform.position;
		_rotation = PlayerHeros.Player.transform.rotation;

		PlayerAllyMonList.Sort(LocalizeManager.Translate("획득순"), true);
		_myAllyList.gameObject.SetActive (true);
		_myAllyList.SetData();

        Unit_Crystal.Value = PlayerHeros.Crystal.ToString();
        Unit_Gold.Value = PlayerHeros.Gold.ToString();
        AnalyticsManager.Get().SendView("PopPartyManagerOld", string.Empty);
    }

	private void SetPrgsBar()
	{
		MaterialInfo Material = null;
		// Heroes use the shared "LeaderCore" material; a monster uses its own ID plus "Core", e.g.
		// "Slime" gives "SlimeCore".
		if (_actor is CHero) {
			Material = MaterialData.GetData("LeaderCore");
		} else {
			Material = MaterialData.GetData(_actor.Status.ID + "Core");
		}

		if (Material != null) {
			int count = 0;
			MaterialItem itemBase = PlayerInventory.GetItemByID(Material.Id, false) as MaterialItem;
			if (itemBase != null) {
				count = itemBase.Count;
			}

			EvolveGradeInfo info = null;
			info = EvolveData.GetGradeinfo(_actor.Status.CLASS, _actor.Status.GRADE);

			if (info != null) {
				// The float casts avoid integer division: 3 cores against a CoreCount of 10 give
				// 0.3 and the label "3/10", where int division would give 0.
				_prgsBarPiece.value = (float)count / (float)info.CoreCount;
				_lblPrgsBar.text = count.ToString() + "/" + info.CoreCount;
			}
		}
	}

	public void ChangeCharacter(CActor actor)
	{
		if (actor == null)
			return;

		// Reselecting the same actor skips the swap but still refreshes the core bar and red dot.
		if (actor != _actor) {
			if (_actor != null)
            {
                // The old actor goes back to the Character layer and is hidden; the new one takes
                // the saved pose and the Player layer.
                _actor.ChangeLayerMask("Character");
				_actor.SetActive (false);
			}

			_actor = actor;
			_actor.SetActive (true);
			_actor.transform.position = _position;
			_actor.transform.rotation = _rotation;
            _actor.ChangeLayerMask("Player");

            _charFrame3D.setActor (null, _actor);

			// Growth is unavailable for the hero, so the button is disabled and grayed; monsters
			// get it back.
			if (_actor is CHero) {
				_btnGrow.isEnabled = false;
				_btnGrow.GetComponent<UISprite> ().GrayScale (true);
			} else {
				_btnGrow.isEnabled = true;
				_btnGrow.GetComponent<UISprite> ().GrayScale (false);
			}

			UpdateHelmetButton ();
		}

		SetPrgsBar ();

        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);

    }

	public void UpdateData(AllyMonster actor) {
		_myHeroInfo.UpdateData (actor);
		_myAllyList.UpdateSelectedSlot (actor);
	}

	public void OnClick_Close() {
		if (_actor != null) {
			_actor.ChangeLayerMask("Character");
			_actor.SetActive (false);
		}

        if (PlayerHeros.Player != null)
        {
            PlayerHeros.Player.SetActive (true);
		    PlayerHeros.Player.transform.position = _position;
		    PlayerHeros.Player.transform.rotation = _rotation;
        }

		Destroy (gameObject);
	}

	public void OnClick_Book() {
		AutoFade.StartFade(Color.black, null, () =>
        {
            OnClick_Close();
            PopBook3.Pop();
        }, null);
	}

	public void OnClick_Reinforce() {
		TELSAVAN.Log ("OnClick_Reinforce");
		// Reinforce only opens for a monster that PlayerAllyMonList still holds under the actor's
		// CHARID.
		if (_actor is CMonster) {
			AllyMonster monster = PlayerAllyMonList.GetMon (_actor.Status.CHARID, false);

			if (monster != null) {
				GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/PopAllyMonReinforce", false);
				PopAllyMonReinforce script = obj.GetComponent<PopAllyMonReinforce> ();
				script.SetData (monster);
			}
		}
	}

    public void OnClick_Evolution() {
        TELSAVAN.Log("OnClick_Evolution");
        if (_actor is CMonster) {
            AllyMonster monster = PlayerAllyMonList.GetMon(_actor.Status.CHARID, false);

            if (monster != null)
            {
                // Evolution opens only when EvolveData has grade info for the current class and
                // grade.
                EvolveGradeInfo info = EvolveData.GetGradeinfo(monster.Class, monster.Grade);

                if (info != null)
                {
                    PopAllyMonEvolution.pop(monster);
                }
            }
        }
        else if (_actor is CHero) {
            EvolveGradeInfo info = EvolveData.GetGradeinfo(_actor.Status.CLASS, _actor.Status.GRADE);
            if (info != null)
            {
                PopAllyMonEvolution.pop(_actor as CHero);
            }
        }
    }

    public void OnClickHelmet()
    {
        // cmd carries the requested new state, the opposite of the current IsHelmet.
        string cmd = "true";

        if (PlayerHeros.Player.Feature.IsHelmet) {
            cmd = "false";
        }

        ClientNet.webServer.REQ_SetHelmet(cmd, delegate(int rcode, JSONObject data) {
            PlayerHeros.Player.Feature.IsHelmet = !PlayerHeros.Player.Feature.IsHelmet;

            // With a costume the flag is flipped straight back, so IsHelmet ends unchanged and
            // neither the model nor the button is updated.
            if (PlayerHeros.Player.Feature.CostumeId.Length > 0) {
                // 코스튬 착용시 헬멧 무시함.
                PlayerHeros.Player.Feature.IsHelmet = !PlayerHeros.Player.Feature.IsHelmet;
                return;
            }
            else {
                PlayerHeros.Player.UseHelmet(PlayerHeros.Player.Feature.IsHelmet);
            }
            PlayerHeros.Player.ChangeLayerMask(PlayerHeros.Player.GetLayerMask());
            UpdateHelmetButton ();
        });
    }

	public void OnClick_CharPiece() {
		TELSAVAN.Log ("OnClick_CharPiece");

        MaterialInfo info = null;
        if (_actor is CHero) {
            info = MaterialData.GetData("LeaderCore");
        } else {
            info = MaterialData.GetData(_actor.Status.ID + "Core");
        }

        if (info != null)
        {
            UI_Utill.popPlaceDetect(info);
        }
	}

	public void UpdateHelmetButton()
	{
		if (_btnHelmet == null)
			return;

		// The player gets the helmet button and other actors the reinforce button; the label names
		// the action: hide while the helmet is shown, show while it is hidden.
		if (_actor != PlayerHeros.Player) {
			_btnHelmet.gameObject.SetActive (false);
			_btnReinforce.gameObject.SetActive (true);
		} else {
			_btnHelmet.gameObject.SetActive (true);
			_btnReinforce.gameObject.SetActive (false);

			string btnTxtmsg = string.Empty;

			if (PlayerHeros.Player.Feature.IsHelmet) {
				btnTxtmsg = LocalizeManager.Translate ("숨기기");
			} else {
				btnTxtmsg = LocalizeManager.Translate ("보이기");
			}

			UILabel lbl = UI_Utill.GetComponentRecursively<UILabel>(_btnHelmet.gameObject, false);
			lbl.text = btnTxtmsg;
		}
	}

    public void SetCamera(Camera cam)
    {
        _camera = cam;
        // While the popup uses the camera its far clip is 120 and it renders only the SnapShot
        // layer; ResetCamera sets the far clip back to 20 and disables it.
        _camera.farClipPlane = 120f;

        _camera.clearFlags = CameraClearFlags.Skybox;
        _camera.cullingMask = 1 << LayerMask.NameToLayer("SnapShot");
        _camera.enabled = true;

        _saveCamPos = _camera.transform.localPosition;
        _saveCamRot = _camera.transform.localRotation;

        _cameraParent = _camera.transform.parent;

        // 카메라 코드에서 회전 시킬 빈 오브젝트 생성
        _tmpCameraRoot = new GameObject("tmpCameraRoot");
        // The temporary root copies the parent's world pose, so moving the camera under it leaves
        // its view unchanged.
        _tmpCameraRoot.transform.rotation = _cameraParent.rotation;
        _tmpCameraRoot.transform.position = _cameraParent.position;
        _camera.transform.parent = _tmpCameraRoot.transform;    
    }

    public void ResetCamera()
    {
        _camera.transform.parent = _cameraParent;
         _camera.farClipPlane = 20f;
        _camera.transform.localPosition = _saveCamPos;
        _camera.transform.localRotation = _saveCamRot;

        _camera.enabled = false;

        _saveCamPos = Vector3.zero;
        Destroy(_tmpCameraRoot);
    }

    void Update()
    {
        if (_actor == null)
            return;

        // When the shown actor brings a different camera, the previous one is restored before the
        // new one is taken over.
        if (_actor.PCamera != _camera)
        {
            if (_camera != null)
            {
                ResetCamera();
            }
            SetCamera(_actor.PCamera);
        }

        // A press records the drag origin, releasing clears it to Vector3.zero, and while held
        // each frame rotates from the last mouse position, so the origin moves along with the
        // mouse.
        if (Input.GetMouseButtonDown(0))
        {
            _dragOrigin = Input.mousePosition;
            return;
        }

        if (!Input.GetMouseButton(0))
        {
            _dragOrigin = Vector3.zero;
            return;
        }

        if (_dragOrigin == Vector3.zero)
            return;


        float dragFactor = 20f;
        // The screen delta becomes a viewport fraction scaled by 20, e.g. dragging right a tenth
        // of the screen width gives pos.x 0.1 and a 2 degree turn in the negative direction about
        // the up axis.
        Vector3 pos = PlayerHeros.Player.ICamera.ScreenToViewportPoint(Input.mousePosition - _dragOrigin);
        _dragOrigin = Input.mousePosition;
        
        Transform t = null;

        t = _actor.transform;
        if (t != null)
        {
            t.Rotate(Vector3.up, -pos.x * dragFactor);
        }
    }
}
