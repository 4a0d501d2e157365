/*
 * Runs the party management popup, which shows the hero or an ally monster as a 3D model the user
 * can spin, along with progress bars, tabs and buttons that open reinforce, evolution, book and
 * material popups. SetData saves the player's pose and fills the ally list. ChangeCharacter then
 * moves the chosen actor into that pose, and Update takes over the actor's camera and turns the
 * actor on mouse drag. Start hides the lobby menu, joystick and follow control; OnDestroy undoes
 * those changes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PopPartyManager : MonoBehaviour
{
    public UIButton _btnHelmet;
    public UIButton _btnReinforce;
    public CharInfo _myHeroInfo;
    public CharList _myAllyList;

    public CharFrame3D _charFrame3D;

    public UISlider _prgsBarExp;
    public UILabel _lblExpPrgsBar;

    public UISlider _prgsBarPiece;
    public UILabel _lblPrgsBar;

    public UserPropertyUnit Unit_Crystal;
    public UserPropertyUnit Unit_Gold;

    public GameObject _tabTrain;
    public GameObject _tabInfo;
    public GameObject _tabSkill;

	public UIButton m_btnClose;
	public UIButton m_btnTran;
	public UIButton m_btnEvol;

	public InvenItemInfo m_InvenItem;

    // 보유 아이템 팝업창
    PopItemInfoAndList popItemInfoList;
    // 아이템 강화 팝업창
    PopItemReinforce popItemRein;

    // 보유 몬스터 강화 팝업
    PopAllyMonReinforce popAllyMonRein;
    // 보유 몬스터 각성 팝업
    PopAllyMonEvolution popAllyMonEvol;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; SetTutorialData dereferences it for several steps, so
    /// those steps need this popup open.
    /// </summary>
    public static PopPartyManager g_Inst = null;

	/// <summary>
	/// Maps a tutorial step name to the UI element TutorialManager should highlight. Steps inside
	/// sub-popups read those popups' own static instances, so the matching popup must already be
	/// open. The three close steps all point at this popup's close button, and an unknown name does
	/// nothing.
	/// </summary>
	public static void SetTutorialData(string prgsEvent)
	{
		InvenCharacter invenChar = null;
		InvenItemInfo invenItem = null;

		
		switch (prgsEvent)
		{
		case "MonTran_AllyMonFocus":
			invenChar = CharList.GetFirstChar();
			TutorialManager.SetFocusData(invenChar);
			break;
		case "MonTran_TranBtn1":
			TutorialManager.SetFocusData(g_Inst.m_btnTran);
			break;
		case "MonTran_Item_Focus":
			invenItem = PopAllyMonReinforce.g_Inst.GetInvenItem("Wing_Apple");
			TutorialManager.SetFocusData(invenItem);
			break;
		case "MonTran_TranBtn2":
			TutorialManager.SetFocusData(PopAllyMonReinforce.g_Inst.m_btnReinforce);
			break;
		case "MonTran_CloseBtn1":
			TutorialManager.SetFocusData(PopAllyMonReinforce.g_Inst.m_btnClose);
			break;
		case "MonEvol_AllyMonFocus":
			invenChar = CharList.GetFirstChar();
			TutorialManager.SetFocusData(invenChar);
			break;
		case "MonEvol_EvolBtn1":
			TutorialManager.SetFocusData(g_Inst.m_btnEvol);
			break;
		case "MonEvol_EvolBtn2":
			TutorialManager.SetFocusData(PopAllyMonEvolution.g_Inst.m_btnEvol);
			break;
		case "MonEvol_CloseBtn1":
			TutorialManager.SetFocusData(PopAllyMonEvolution.g_Inst.m_btnClose);
			break;
		case "ItemTran_SlotFocus":
			TutorialManager.SetFocusData(g_Inst.m_InvenItem);
			break;
		case "ItemTran_ItemFocus":
			invenItem = PopItemInfoAndList.g_Inst.GetTutoTargetItem();
			TutorialManager.SetFocusData(invenItem);
			break;
		case "ItemTran_ItemEquip":
			GameObject btnEquipObj = UI_Utill.findGameObjectRecursively(PopItemInfoAndList.g_Inst.gameObject, "btnEquip");
			TutorialManager.SetFocusData(btnEquipObj.GetComponent<UIButton>());
			break;
		case "ItemTran_EnchantBtn1":
			TutorialManager.SetFocusData(PopItemInfoAndList.g_Inst.m_btnEnchant);
			break;
		case "ItemTran_EnchantBtn2":
			TutorialManager.SetFocusData(PopItemReinforce.g_Inst.m_btnEnchant);
			break;
		case "ItemTran_CloseBtn1":
			TutorialManager.SetFocusData(PopItemReinforce.g_Inst.m_btnClose);
			break;
		case "MonTran_CloseBtn":
		case "MonEvol_CloseBtn":
		case "ItemTran_CloseBtn":
			TutorialManager.SetFocusData(g_Inst.m_btnClose);
			break;
		}

		
	}

    void Awake()
    {
        g_Inst = this;
    }

    // Use this for initialization
    void Start()
    {
        // Each change made here, from hiding the lobby menu down to binding the back key, has a
        // matching undo in OnDestroy.
        LobbyMain lobbyMain = UI_Utill.GetComponentFromRoot<LobbyMain>();
        if (lobbyMain != null)
            lobbyMain.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY); //hidemenu

        OnClick_TabTrain();
        if (Application.loadedLevelName == "Lobby")
        {
            PlayerControlManager.SetFollowControl(false);
        }

        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1);

        PlayerControlManager.ActivateJoystick(false);

        // The back key goes through OnClick_Close so the actor and player are restored before
        // destruction; OnDestroy unsubscribes the same handler.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);
    }

    void OnDestroy()
    {
        LobbyMain lobbyMain = UI_Utill.GetComponentFromRoot<LobbyMain>();
        if (lobbyMain != null)
        {
            // WORLD_HEAD_ONLY shows the menu on the world map, and SHOW_ALL shows it elsewhere.
            // LOBBY_HEAD_ONLY in Start hides it.
            if (Application.loadedLevelName == "Worldmap")
                lobbyMain.HideItem((int)LobbyMain.HideType.WORLD_HEAD_ONLY); //showmenu
            else
                lobbyMain.HideItem((int)LobbyMain.HideType.SHOW_ALL);  // 0은 보여줌
        }
        if (Application.loadedLevelName == "Lobby")
        {
            PlayerControlManager.SetFollowControl(true);
        }

        PlayerAllyMonList.NewMonsterIdList.Clear();         // 신규 몬스터 표시 초기화
        PlayerInventory.NewItemIdList.Clear();              // 신규 아이템 표시 초기화

        PlayerControlManager.ActivateJoystick(true);

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);


        // Returns the borrowed camera to its original parent before the popup goes away; the last
        // shown actor is hidden unless it is the player, who must stay in the scene.
        ResetCamera();
        // recover actor layer
        if (_actor != PlayerHeros.Player)
            _actor.SetActive(false);

        g_Inst = null;
    }

    /// <summary>
    /// Player pose saved by SetData; each shown actor is moved here, and the player is put back
    /// here on close.
    /// </summary>
    Vector3 _position;
    Quaternion _rotation;

    // 액터테 대한 데이터
    [HideInInspector]
    public CActor _actor = null;

    /// <summary>
    /// Clearing _actor makes the next ChangeCharacter treat any actor as new. The player's pose is
    /// saved for placing models, and the ally list is re-sorted with the translated sort label
    /// before it is filled.
    /// </summary>
    public void SetData()
    {
        gameObject.SetActive(true);//팝업 창 띄우기
        _actor = null;

        _position = (PlayerHeros.Player).transform.position;
        _rotation = (PlayerHeros.Player).transform.rotation;

		PlayerAllyMonList.Sort(LocalizeManager.Translate("획득순"), true);

        _myAllyList.gameObject.SetActive(true);
        _myAllyList.SetData();


        Unit_Crystal.Value = PlayerHeros.Crystal.ToString();
        Unit_Gold.Value = PlayerHeros.Gold.ToString();

        AnalyticsManager.Get().SendView("PopPartyManager");
    }

    /// <summary>
    /// The hero's core material is LeaderCore, and a monster's is its status ID plus Core. With 3
    /// owned and a grade needing 10, the piece bar reads 0.3 and its label 3/10; a missing
    /// inventory item counts as 0.
    /// </summary>
    void SetPrgsBar()
    {
        MaterialInfo matInfo = null;
        if (_actor is CHero)
        {
            matInfo = MaterialData.GetData("LeaderCore");
        }
        else
        {
            matInfo = MaterialData.GetData(_actor.Status.ID + "Core");
        }
        if (matInfo != null)
        {
            int count = 0;
            MaterialItem matItem = PlayerInventory.GetItemByID(matInfo.Id) as MaterialItem;
            if (matItem != null)
            {
                count = matItem.Count;
            }
            
            EvolveGradeInfo gradeInfo = null;
            gradeInfo = EvolveData.GetGradeinfo(_actor.Status.CLASS, _actor.Status.GRADE);
            if (gradeInfo != null)
            {
                _prgsBarPiece.value = (float)count / gradeInfo.CoreCount;
                _lblPrgsBar.text = count + "/" + gradeInfo.CoreCount;
            }
        }
        if (_actor is CHero)
        {
            LevelExpInfo levelInfo = LevelExpData.GetData(PlayerHeros.Player.Status.LV);
            // Acc_Exp minus Req_Exp is the total experience at the start of the level, so levelStd
            // is experience earned within it; with Acc_Exp 500, Req_Exp 200 and EXP 420 it is 120,
            // giving a bar of 0.6 and the label 120/201.
            int levelStd = PlayerHeros.EXP - (levelInfo.Acc_Exp - levelInfo.Req_Exp);
			
            _prgsBarExp.value = (float)levelStd / levelInfo.Req_Exp;
            _lblExpPrgsBar.text = levelStd.ToString() + "/" + (levelInfo.Req_Exp + 1);
            // The hero's bar uses the player's own level and experience, and m_btnTran is disabled
            // for the hero while monsters enable it.
            UI_Utill.ButtonEnable(m_btnTran, false);
        }
        else
        {
            AllyMonster allyMon = PlayerAllyMonList.GetMon(_actor.Status.CHARID);
            LevelExpInfo levelInfo = LevelExpData.GetData(_actor.Status.LV);
            int levelStd = allyMon.EXP - (levelInfo.Acc_Exp - levelInfo.Req_Exp);
            _prgsBarExp.value = (float)levelStd / levelInfo.Req_Exp;
            _lblExpPrgsBar.text = levelStd.ToString() + "/" + (levelInfo.Req_Exp + 1);
            UI_Utill.ButtonEnable(m_btnTran, true);
        }
    }

    /// <summary>
    /// Null is ignored. On a switch, the previous actor goes back to the Character layer and is
    /// hidden, and the new one is placed at the saved pose on the Player layer. The bars and red
    /// dots refresh even when the same actor is passed again.
    /// </summary>
    public void ChangeCharacter(CActor actor)
    {
        if (actor == null)
        {
            return;
        }

        if (actor != _actor)
        {
            if (_actor != null)
            {
                _actor.ChangeLayerMask("Character");
                _actor.SetActive(false);
            }
            _actor = actor;
            _actor.SetActive(true);
            _actor.transform.position = _position;
            _actor.transform.rotation = _rotation;
            _actor.ChangeLayerMask("Player");

            _charFrame3D.setActor(null, _actor);

            UpdateHelmetButton();
        }

        SetPrgsBar();

        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(this.gameObject);
    }

    public void UpdateData(AllyMonster actor = null)
    {
        _myHeroInfo.UpdateData(actor);
        _myAllyList.UpdateSelectedSlot(actor);
    }

    /// <summary>
    /// The shown actor is hidden before the player is re-enabled, so if they are the same the
    /// player ends up visible at the saved pose; destroying the object then runs OnDestroy's
    /// cleanup.
    /// </summary>
    public void OnClick_Close()
    {
        // recover actor layer
        if (_actor != null)
        {
            _actor.ChangeLayerMask("Character");
            _actor.SetActive(false);
        }
        if (PlayerHeros.Player != null)
        {
            PlayerHeros.Player.SetActive(true);
            PlayerHeros.Player.transform.position = _position;
            PlayerHeros.Player.transform.rotation = _rotation;
        }

        Destroy(gameObject);
    }

    public void OnClick_Book()
    {
        AutoFade.StartFade(Color.black, null, delegate()
        {
            OnClick_Close();
            PopBook3.Pop();
        }, null);
    }

	/// <summary>
	/// Only monsters that still have an ally record can be reinforced; the hero and unknown IDs do
	/// nothing.
	/// </summary>
	public void OnClick_Reinforce()
	{
		TELSAVAN.Log("OnClick_Reinforce");

        if (_actor is CMonster)
        {
            AllyMonster allymon = PlayerAllyMonList.GetMon(_actor.Status.CHARID);
			if (allymon != null)
			{
				GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/PopAllyMonReinforce");
				PopAllyMonReinforce popReinforce = obj.GetComponent<PopAllyMonReinforce>();
				popReinforce.SetData(allymon);
			}
        }
	}

    /// <summary>
    /// Monsters take their class and grade from the ally record, and the hero takes them from its
    /// status; the popup opens only when evolve data exists for that pair.
    /// </summary>
    public void OnClick_Evolution()
    {
        TELSAVAN.Log("OnClick_Evolution");

        if (_actor is CMonster)
        {
            AllyMonster allymon = PlayerAllyMonList.GetMon(_actor.Status.CHARID);
            if (allymon != null)
            {
                EvolveGradeInfo gradeInfo = EvolveData.GetGradeinfo(allymon.Class, allymon.Grade);
                if (gradeInfo != null)
                    PopAllyMonEvolution.pop(allymon);
            }
        }
        else if (_actor is CHero)
        {
            EvolveGradeInfo gradeInfo =
                EvolveData.GetGradeinfo(_actor.Status.CLASS, _actor.Status.GRADE);
            if (gradeInfo != null)
                PopAllyMonEvolution.pop(_actor as CHero);
        }
    }

    /// <summary>
    /// Asks the server for the opposite of the current helmet flag. The reply handler toggles the
    /// local flag, but if a costume is worn it toggles the flag back and returns with the model
    /// unchanged; otherwise it refreshes the helmet, the layers and the button label.
    /// </summary>
    public void OnClickHelmet()
    {
        string helmet = "true";
        if (PlayerHeros.Player.Feature.IsHelmet) helmet = "false";

        ClientNet.webServer.REQ_SetHelmet(helmet, (rcode, data) =>
        {
            PlayerHeros.Player.Feature.IsHelmet = !PlayerHeros.Player.Feature.IsHelmet;
            if (PlayerHeros.Player.Feature.CostumeId.Length > 0)
            {
                PlayerHeros.Player.Feature.IsHelmet = !PlayerHeros.Player.Feature.IsHelmet;
                return;
            }
            PlayerHeros.Player.UseHelmet(PlayerHeros.Player.Feature.IsHelmet);
            PlayerHeros.Player.ChangeLayerMask(PlayerHeros.Player.GetLayerMask());
            UpdateHelmetButton();
        });
    }

    /// <summary>
    /// Uses the same core material rule as SetPrgsBar and opens the place-detect popup for that
    /// material when it exists.
    /// </summary>
    public void OnClick_CharPiece()
    {
        TELSAVAN.Log("OnClick_CharPiece");
        MaterialInfo matInfo = null;
        if (_actor is CHero)
        {
            matInfo = MaterialData.GetData("LeaderCore");
        }
        else
        {
            matInfo = MaterialData.GetData(_actor.Status.ID + "Core");
        }
        if (matInfo != null)
        {
            UI_Utill.popPlaceDetect(matInfo);
        }
    }

    /// <summary>
    /// Each tab handler activates exactly one of the three tab objects.
    /// </summary>
    public void OnClick_TabTrain()
    {
        TELSAVAN.Log("OnClick_TabTrain");
        _tabTrain.gameObject.SetActive(true);
        _tabInfo.gameObject.SetActive(false);
        _tabSkill.gameObject.SetActive(false);
    }

    public void OnClick_TabInfo()
    {
        TELSAVAN.Log("OnClick_TabInfo");
        _tabTrain.gameObject.SetActive(false);
        _tabInfo.gameObject.SetActive(true);
        _tabSkill.gameObject.SetActive(false);
    }

    public void OnClick_TabSkills()
    {
        TELSAVAN.Log("OnClick_TabSkills");
        _tabTrain.gameObject.SetActive(false);
        _tabInfo.gameObject.SetActive(false);
        _tabSkill.gameObject.SetActive(true);
        // The skill list is refilled with the current actor each time this tab opens.
        _tabSkill.GetComponent<SkillList>().SetData(_actor);

    }

    /// <summary>
    /// Only the player gets the helmet toggle, whose label key follows IsHelmet; any other actor
    /// shows the reinforce button instead.
    /// </summary>
    public void UpdateHelmetButton()
    {
        if (_btnHelmet == null)
        {
            return;
        }

        if (_actor != PlayerHeros.Player)
        {
            _btnHelmet.gameObject.SetActive(false);
            _btnReinforce.gameObject.SetActive(true);
            return;
        }
        _btnHelmet.gameObject.SetActive(true);
        _btnReinforce.gameObject.SetActive(false);
        string text = string.Empty;
        if (PlayerHeros.Player.Feature.IsHelmet == true)
        {
            text = LocalizeManager.Translate("숨기기");
        }
        else
        {
            text = LocalizeManager.Translate("보이기");
        }

        UILabel lbl = UI_Utill.GetComponentRecursively<UILabel>(_btnHelmet.gameObject);
        lbl.text = text;
    }

    /// <summary>
    /// Sets up the actor's camera for the preview so it draws only the SnapShot layer over a
    /// skybox, out to 120 units. Its local pose and parent are saved, and it is moved under a
    /// temporary root at the parent's world pose, which keeps the view but stops it from following
    /// the parent.
    /// </summary>
    public void SetCamera(Camera cam)
    {
        _camera = cam;

        if (_camera == null)
        {
            return;
        }

        _camera.farClipPlane = 120f;

        _camera.clearFlags = CameraClearFlags.Skybox;
        _camera.cullingMask = 1 << LayerMask.NameToLayer("SnapShot");
        _camera.enabled = true;

        _saveCamPos = _camera.transform.localPosition;
        _saveCamRot = _camera.transform.localRotation;
        _cameraParent = _camera.transform.parent;

        _tmpCameraRoot = new GameObject("tmpCameraRoot");
        _tmpCameraRoot.transform.rotation = _cameraParent.rotation;
        _tmpCameraRoot.transform.position = _cameraParent.position;
        _camera.transform.parent = _tmpCameraRoot.transform;
    }

    /// <summary>
    /// Undoes SetCamera: the camera goes back to its parent and saved local pose with a far clip of
    /// 20, it is disabled, and the temporary root is destroyed.
    /// </summary>
    public void ResetCamera()
    {
        if (_camera == null)
        {
            return;
        }
        _camera.transform.parent = _cameraParent;
        _camera.farClipPlane = 20f;
        _camera.transform.localPosition = _saveCamPos;
        _camera.transform.localRotation = _saveCamRot;

        _camera.enabled = false;
        _saveCamPos = Vector3.zero;
        Destroy(_tmpCameraRoot);
    }

    private Camera _camera = null;
    Vector3 _saveCamPos;
    Quaternion _saveCamRot;
    Transform _cameraParent;
    GameObject _tmpCameraRoot = null;

    static Dictionary<string, int> bnz;

    /// <summary>
    /// While an actor is shown, the borrowed camera follows the actor's own camera, and the old
    /// camera is reset before a new one is set. Holding the left mouse button turns the actor
    /// around the vertical axis.
    /// </summary>
    void Update()
    {
        if (_actor == null)
        {
            return;
        }

        if (_actor.PCamera != _camera)
        {
            if (_camera != null)
            {
                ResetCamera();
            }
            SetCamera(_actor.PCamera);
        }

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

        // A zero origin means no drag is in progress; it is set whenever the button is up.
        if (_dragOrigin == Vector3.zero)
        {
            return;
        }

        float speed = 20f;
        // The drag is measured frame to frame, at 20 degrees per viewport width.
        Vector3 position = PlayerHeros.Player.ICamera.ScreenToViewportPoint(Input.mousePosition - _dragOrigin);
        _dragOrigin = Input.mousePosition;
        Transform actor = null;
        actor = _actor.transform;
        if (actor != null)
        {
            actor.Rotate(Vector3.up, -position.x * speed);
        }


        
    }

    Vector3 _dragOrigin = Vector3.zero;
}
