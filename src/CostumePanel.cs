/*
 * Runs the costume wardrobe popup. ShowCostume creates it inactive and requests the costume list,
 * and CheckShowable fills it only once the list reply and the camera-move flag are both set.
 * Selecting a costume previews it on the player, while equip and unequip replies update the
 * player, the icon cells and the equipped face. While alive, it takes over CostumeTimer's expiry
 * callback and restores the previous one on destroy. Closing re-applies the costume that is
 * actually worn, so a preview does not remain.
 */
using UnityEngine;
using System;

public class CostumePanel : Panel
{
    public static CostumePanel instance = null;

    public Action OnClose;
    public UILabel ItemCount;
    
    public CostumeList costumeList;
    public SelectCostumeInfo selectCostumeInfo;

    [HideInInspector]
    public bool isRecvCostumeList = false;
    [HideInInspector]
    public bool isEndCameraMove = false;

    private CostumeInfo costumeInfo;

    public CostumeIcon equippedCostume;

    private bool isTimeOverUnEquip = false;
    private Action<string> backupPrevCallback;

    void Awake()
    {
        instance = this;

        // Owned costume items over total costume definitions, e.g. "(3/12)".
        WriteItemCount(PlayerInventory.CostumeItemList.Count, CostumeData.CostumeInfoList.Count);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);

        OnClose += ReturnCostume;

        // The previous callback is kept so OnDestroy can put it back.
        backupPrevCallback = CostumeTimer.costumeEndCallback;
        CostumeTimer.costumeEndCallback = On_CostumeTimeOver;
    }

    void OnDestroy()
    {
        CostumeTimer.costumeEndCallback = backupPrevCallback;
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
        instance = null;
    }

    public static CostumePanel ShowCostume()
    {
        GameObject node = NGUIScene.AddChild("Prefabs/UI/lobby/MyBag/CostumePanel", false);

        CostumePanel cmp = node.GetComponent<CostumePanel>();

        cmp.ReqCostumeList(cmp.On_ResCostumeList_First);

        node.SetActive(false);

        cmp.costumeList.On_Select += cmp.OnSelectCostume;

        return cmp;
    }

    public void ReqCostumeList(Action<int, JSONObject> action)
    {
        ClientNet.webServer.REQ_CostumeList(action);
    }

    public void On_ResCostumeList_First(int rcode, JSONObject data)
    {
        // The reply data is not read here; this only marks the list as received.
        isRecvCostumeList = true;
        CheckShowable();
    }

    /// <summary>
    /// Refresh used after a timed-out costume is unequipped; it keeps the current selection's info.
    /// </summary>
    public void On_ResCostumeList(int rcode, JSONObject data)
    {
        costumeList.SetData();
        selectCostumeInfo.SetData(costumeInfo);

        WriteItemCount(PlayerInventory.CostumeItemList.Count, CostumeData.CostumeInfoList.Count);
    }
    // 명함 처럼 여러 서버에서 정보를 받아서 보여줄 때 하나의 Flag 를 체크하는 방식
    // 데이터를 다 받았을 때 창이 보인다.
    public void CheckShowable()
    {
        if (isEndCameraMove && isRecvCostumeList)
        {
            SetData();

            var item = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
            if (item != null)
            {
                // Selects the worn costume, or the first cell when nothing is worn.
                costumeList.Select(item.Id);
            }
            else
            {
                costumeList.SelectFirstIcon();
            }
        }
    }

    public void SetData()
    {
        costumeList.SetData();

        InvenItem item = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        if (item != null)
        {
            equippedCostume.SetFace(item.GetStaticInfo().Icon);
        }
        else
        {
            equippedCostume.SetFace(string.Empty);
        }

        var uiRoot = GameObject.Find("UI Root");
        // Localizes the whole UI Root after the new cells exist.
        LocalizeManager.PrefabTranslate(uiRoot);
    }

    //
    // 창 액션
    //

    public void On_BtnClose()
    {
        Close();
    }

    private void Close()
    {
        // OnClose runs once and is then cleared before the object is destroyed.
        if (OnClose != null)
        {
            OnClose();
        }

        OnClose = null;
        Destroy(gameObject);
    }

    private void ReturnCostume()
    {
        InvenItem item = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        if (item != null)
        {
            PlayerHeros.Player.EquipDecoration(item, true);
        }
        else
        {
            PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Costume);
        }

        PlayerHeros.Player.ChangeLayerMask("Player");
    }

    private void WriteItemCount(int count, int max)
    {
        ItemCount.text = string.Format("({0}/{1})", count, max);
    }

    /// <summary>
    /// 코스튬 선택 
    /// </summary>
    /// <param name="info"></param>
    public void OnSelectCostume( CostumeInfo info )
    {
        // Preview only; nothing is sent to the server until an equip request replies.
        costumeInfo = info;

        selectCostumeInfo.SetData(costumeInfo);

        PlayerHeros.Player.PreviewDecoration(DecorationSlot.Costume, info.Id);
        PlayerHeros.Player.ChangeLayerMask("Player");
    }

    /// <summary>
    /// 착용
    /// </summary>
    /// <param name="rcode"></param>
    /// <param name="data"></param>
    public void On_ResCostumeEquip( int rcode, JSONObject data )
    {
        // A nonzero rcode leaves every state unchanged.
        if (rcode != 0)
            return;

        // The previously worn id is captured before equipping, so its cell can be refreshed too.
        var unequipItem = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);

        string befId = string.Empty;
        if (unequipItem != null) 
            befId = unequipItem.Id;

        // Equips the currently selected costume, so the selection must still be the requested one
        // when the reply arrives.
        var equipItem = PlayerInventory.GetCostumeItemByID(costumeInfo.Id);

        // 내부정보
        PlayerHeros.Player.EquipDecoration(equipItem, true);
        PlayerHeros.Player.ChangeLayerMask("Player");

        selectCostumeInfo.SetData(costumeInfo);

        costumeList.UpdateIcon(costumeInfo.Id);
        equippedCostume.SetFace(costumeInfo.Icon);

        if (befId != string.Empty) 
            costumeList.UpdateIcon(befId);
    }

    public void On_ResCostumeUnEquip( int rcode, JSONObject data )
    {
        if (rcode != 0)
            return;

        // 데이타 정리
        PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Costume);
        PlayerHeros.Player.ChangeLayerMask("Player");

        selectCostumeInfo.SetData(costumeInfo);

        costumeList.UpdateIcon(costumeInfo.Id);

        equippedCostume.SetFace(string.Empty);

        // Only the timeout path reloads the list.
        if (isTimeOverUnEquip)
        {
            ReqCostumeList(On_ResCostumeList);
            isTimeOverUnEquip = false;
        }
    }

    public void On_CostumeTimeOver(string id)
    {
        var costume = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        // Reacts only when the expired id is the worn costume. It then sends an equip request with
        // an empty id for "Body" and marks the unequip as caused by a timeout.
        if (costume == null || costume.Id != id)
        {
            return;
        }

        ClientNet.webServer.REQ_CostumeEquip(string.Empty, "Body", On_ResCostumeUnEquip, true);
        isTimeOverUnEquip = true;
    }
}
