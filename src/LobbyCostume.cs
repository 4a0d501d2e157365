/*
 * Runs the lobby costume panel. ShowCostume loads the prefab, wires up list selection and requests
 * the costume list; the reply runs CheckShowable and SetData, which save the player's pose, fill
 * the list and select the worn costume or the first one. Selecting a costume previews it on the
 * player, and the server's equip and unequip replies update the player, the list icons and the
 * equipped icon. While the panel is open, it puts its own handler in place of LobbyCostumeTimer's
 * expiry callback and restores the old one in OnDestroy. Closing runs OnClose, which re-applies
 * the costume slot's equipped item over any preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyCostume : Panel
{
    public Action OnClose;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; SelectCostumeInfo uses it to send equip and unequip
    /// replies to this panel.
    /// </summary>
    [HideInInspector]
    public static LobbyCostume instance = null;
    public UILabel ItemCount;
   
    public CostumeList costumeList;

    public SelectCostumeInfo selectCostumeInfo;
    [HideInInspector]
    public bool isRecvCostumeList = false;
    private CostumeInfo costumeInfo = null;

    public CostumeIcon equippedCostume;

    void Awake()
    {
        instance = this;
        // Shows the count before the server data arrives; On_ResCostumeList writes it again later.
        WriteItemCount(PlayerInventory.CostumeItemList.Count, CostumeData.CostumeInfoList.Count);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
        OnClose += ReturnCostume;
        // Keeps the timer's previous callback so OnDestroy can put it back.
        backupPrevCallback = LobbyCostumeTimer.costumeEndCallback;
        LobbyCostumeTimer.costumeEndCallback = On_CostumeTimeOver;

        if (PlayerHeros.Player != null)
        {
            SetCamera(PlayerHeros.Player.ICamera);
            StartCoroutine(userFocusCamera(_camera, false, "icamera_03", null));
        }
    }

    /// <summary>
    /// Plays a camera clip forward or backward and waits for it to finish. Forward play adds up
    /// frame time until it reaches the clip length, then sets _actor, which turns on drag rotation
    /// in Update. Reverse play starts the clip at its end and waits for its time to reach zero.
    /// onComplete may be null.
    /// </summary>
    private IEnumerator userFocusCamera(Camera cam, bool isReverse, string aniName, Action onComplete)
    {
        Camera pcamera = cam;

        AutoResolution.SetResolution(pcamera);

        Animation pAnimation = pcamera.GetComponent<Animation>();
        if (isReverse)
        {
            // Negative speed plays the clip backward, which is why the reverse branch below sets
            // the clip time to its end.
            pAnimation[aniName].speed = -1;
        }
        else
        {
            pAnimation[aniName].speed = 1;
        }

        pAnimation.Play(aniName);

        float t = 0f;
        float length = pAnimation[aniName].length;
        if (isReverse)
        {
            pAnimation[aniName].time = length;

            while (true)
            {
                t = pAnimation[aniName].time;
                if (t <= 0.0f)
                {
                    if (onComplete != null)
                        onComplete();
                    break;
                }

                yield return null;
            }
        }
        else
        {
            while (true)
            {
                t += Time.deltaTime;
                if (t >= length)
                {
                    _actor = PlayerHeros.Player;
                    if (onComplete != null)
                        onComplete();
                    break;
                }
                yield return null;
            }
        }
    }

    public void SetCamera(Camera cam)
    {
        _camera = cam;
        _camera.farClipPlane = 120;
        _camera.clearFlags = CameraClearFlags.Skybox;
        // The camera draws only the Player and Default layers; the ChangeLayerMask("Player") calls
        // elsewhere keep the player on a layer this mask includes.
        _camera.cullingMask = 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Default");
        _camera.enabled = true;

        _saveCamPos = _camera.transform.localPosition;
        _saveCamRot = _camera.transform.localRotation;

        _cameraParent = _camera.transform.parent;
        // The camera is moved under a new root placed at its old parent's position and rotation,
        // so it keeps its place in the world while no longer following that parent.
        _tmpCameraRoot = new GameObject("tmpCameraRoot");
        _tmpCameraRoot.transform.rotation = _cameraParent.rotation;
        _tmpCameraRoot.transform.position = _cameraParent.position;

        _camera.transform.parent = _tmpCameraRoot.transform;
    }

    public void ResetCamera()
    {
        if (_camera != null)
        {
            // The saved local position and rotation are applied under the player's transform.
            _camera.transform.parent = PlayerHeros.Player.transform;
            _camera.farClipPlane = 20;
            _camera.transform.localPosition = _saveCamPos;
            _camera.transform.localRotation = _saveCamRot;
            _camera.enabled = false;
            _saveCamPos = Vector3.zero;
        }
    }

    void OnDestroy()
    {
        LobbyCostumeTimer.costumeEndCallback = backupPrevCallback;

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
        // The player's pose is put back only if SetData saved one.
        if (_poseSaved)
        {
            PlayerHeros.Player.transform.position = _position;
            PlayerHeros.Player.transform.rotation = _rotation;
        }
        instance = null;
    }

    // 코스튬 배치창 생성
    static public LobbyCostume ShowCostume()
    {
        string path = "Prefabs/UI/lobby/Costume/LobbyCostume";
        GameObject pObj = NGUIScene.AddChild(path, false);
        LobbyCostume costume = pObj.GetComponent<LobbyCostume>();
        costume.costumeList.On_Select += costume.OnSelectCostume;

        ClientNet.webServer.REQ_CostumeList((rcode, data) =>
        {
            // The flag is set before CheckShowable, which does nothing until it is true.
            costume.isRecvCostumeList = true;
            costume.CheckShowable();
            costume.SetData();
        });

        return costume;
    }

    // 코스튬 정보 리스트 받기
    public void On_ResCostumeList(int rcode, JSONObject data)
    {
        costumeList.SetData();
        selectCostumeInfo.SetData(costumeInfo);
        WriteItemCount(PlayerInventory.CostumeItemList.Count, CostumeData.CostumeInfoList.Count);
    }

    public void CheckShowable()
    {
        if (isRecvCostumeList)
        {
            SetData();
            // The worn costume is selected if there is one, so the preview starts on it; otherwise
            // the first icon is selected.
            InvenItem equipCostume = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
            if (equipCostume != null)
                costumeList.Select(equipCostume.Id);
            else
                costumeList.SelectFirstIcon();
        }
    }

    public void SetData()
    {
        /// 원래 캐릭터 위치 저장
        _position = PlayerHeros.Player.transform.position;
        _rotation = PlayerHeros.Player.transform.rotation;
        // Tells OnDestroy that _position and _rotation hold a real pose; OnSelectCostume also
        // returns the player to this pose after each preview.
        _poseSaved = true;
        costumeList.SetData();

        /// 현재 장착한 코스튬 표시
        InvenItem item = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        if (item != null)
            equippedCostume.SetFace(item.GetStaticInfo().Icon);
        else
            equippedCostume.SetFace(string.Empty);

        LocalizeManager.PrefabTranslate(gameObject);
    }

    public void On_BtnClose()
    {
        Close();
    }

    void Close()
    {
        if (OnClose != null)
            OnClose();
        // OnClose is cleared after it runs, so ReturnCostume runs at most once even if Close is
        // called again.
        OnClose = null;

        LobbyMain.instance.CloseCostume();

        if (ChatObject.IsOpened)
            ChatObject.CloseChat();
    }

    // 장착하지 않고 나갈 시 예전 코스튬으로 변경
    void ReturnCostume()
    {
        // Re-applies the item the player reports for the costume slot, or empties the slot if
        // there is none, and then returns the player to the layer the camera draws.
        InvenItem orginalItem = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        if (orginalItem != null)
            PlayerHeros.Player.EquipDecoration(orginalItem, true);
        else
            PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Costume);

        PlayerHeros.Player.ChangeLayerMask("Player");
    }

    // 갯수 출력
    void WriteItemCount(int count, int max)
    {
        // For example, 3 owned out of 12 shows "(3/12)".
        ItemCount.text = string.Format("({0}/{1})", count, max);
    }

    // 코스튬 선택
    public void OnSelectCostume(CostumeInfo info)
    {
        costumeInfo = info;
        selectCostumeInfo.SetData(info);

        PlayerHeros.Player.PreviewDecoration(DecorationSlot.Costume, info.Id);
        PlayerHeros.Player.ChangeLayerMask("Player");

        // Returns the player to the pose saved in SetData, which also undoes any drag rotation
        // made in Update.
        PlayerHeros.Player.transform.position = _position;
        PlayerHeros.Player.transform.rotation = _rotation;
    }

   
    // 코스튬 장착
    public void On_ResCostumeEquip(int rcode, JSONObject data)
    {
        // A nonzero rcode leaves the player and UI unchanged.
        if (rcode != 0) return;

        // 이전에 장착했던 코스튬 아이디 저장
        InvenItem item = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        string prevEquipCostume = string.Empty;
        if (item != null)
        {
            prevEquipCostume = item.Id;
        }

        // 새로운 코스튬 장착
        var dressItem = PlayerInventory.GetCostumeItemByID(costumeInfo.Id);
        PlayerHeros.Player.EquipDecoration(dressItem, true);
        PlayerHeros.Player.ChangeLayerMask("Player");
        selectCostumeInfo.SetData(costumeInfo);
        costumeList.UpdateIcon(costumeInfo.Id);

        equippedCostume.SetFace(costumeInfo.Icon);

        // 이전에 착용했던 아이템이 있었다면 아이콘 갱신
        if (prevEquipCostume != string.Empty)
        {
            costumeList.UpdateIcon(prevEquipCostume);
        }
    }

    // 코스튬 해제
    public void On_ResCostumeUnEquip(int rcode, JSONObject data)
    {
        if (rcode != 0) return;

        PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Costume);
        PlayerHeros.Player.ChangeLayerMask("Player");
        selectCostumeInfo.SetData(costumeInfo);
        costumeList.UpdateIcon(costumeInfo.Id);
        equippedCostume.SetFace(string.Empty);

        
        // After an unequip caused by expiry, the list is fetched again and reselected. The flag is
        // cleared right away, before that reply arrives.
        if (isTimeOverUnEquip == true)
        {
            ClientNet.webServer.REQ_CostumeList((rc, da) =>
            {
                isRecvCostumeList = true;
                CheckShowable();
            });
            isTimeOverUnEquip = false;
        }
    }

    private bool isTimeOverUnEquip = false;

    // 코스튬 시간 끝났을 때 처리 할 부분 등록. 인게임에 들어가게될 경우 해제된 코스튬으로 표시하기 위함
    private System.Action<string> backupPrevCallback = null;
    /// <summary>
    /// LobbyCostumeTimer calls this with an expired costume id. It acts only when the id matches
    /// the worn costume: it asks the server to empty the "Body" slot and marks the reply as caused
    /// by expiry.
    /// </summary>
    public void On_CostumeTimeOver(string id)
    {
        InvenItem equipCostume = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        if (equipCostume == null)
            return;

        if (equipCostume.Id != id)
            return;

        ClientNet.webServer.REQ_CostumeEquip(string.Empty, "Body", On_ResCostumeUnEquip, true);

        isTimeOverUnEquip = true;
    }

    private Camera _camera;
    private Vector3 _saveCamPos;
    private Quaternion _saveCamRot;
    private Transform _cameraParent;
    private GameObject _tmpCameraRoot;
    private CActor _actor = null;

    Vector3 _position;
    Quaternion _rotation;
    bool _poseSaved = false;
    Vector3 _dragOrigin = Vector3.zero;

    void Update()
    {
        if (_actor == null)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            _dragOrigin = Input.mousePosition;
        }
        else if (Input.GetMouseButton(0))
        {
            // A zero origin means no press was recorded here, for example a press that began
            // before _actor was set, so rotation starts only with a new press.
            if (_dragOrigin == Vector3.zero)
                return;

            float RotateFalf = 20.0f;

            // Turns the mouse movement since the last frame into viewport units, so dragging
            // across half the screen width in one frame turns the actor by 10 degrees.
            Vector3 pos = PlayerHeros.Player.ICamera.ScreenToViewportPoint(Input.mousePosition - _dragOrigin);
            Transform obj = null;

          
            obj = _actor.transform;

            if (obj != null)
                obj.Rotate(Vector3.up, -pos.x * RotateFalf);
            // The origin moves every frame, so rotation follows each frame's movement rather than
            // the total drag distance.
            _dragOrigin = Input.mousePosition;
     
        }
        else
            _dragOrigin = Vector3.zero;

    }
}
