/*
 * Drives a popup that walks a chain of items, showing either the combine/upgrade panel
 * (_itemUpgrade) or the drop-place panel (_placeDetect) and a breadcrumb row of visited entries
 * kept in _itemGradeList. The static pop methods reuse a popup already under the UI root or
 * instantiate the prefab, then call a Set method that pushes the item and fixes _type on first
 * use. Clicking a material pushes it onto the breadcrumb, while clicking a breadcrumb slot
 * truncates the list back to that entry and reloads the panel for the new last entry. Reinforce
 * and combine requests go to the web server, and their callbacks update currency and inventory,
 * play result effects and refresh other open popups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopItemUpgrade : MonoBehaviour
{
  public UISprite _sprBG;
  public UIWidget _gradeItemRoot;
  public UIGrid _gridGradeItem;

  /// <summary>
  /// Breadcrumb, oldest first; entries may be InvenItem, ItemBase, MonsterAllyInfo or
  /// MonsterEnemyInfo, and the last entry is the one the active panel shows. SetGradeItem appends
  /// to it and OnClickItemGrade truncates it.
  /// </summary>
  public List<System.Object> _itemGradeList = new List<System.Object>();

  public ItemUpgrade _itemUpgrade;
  public PlaceDetect _placeDetect;
  public spriteAnim _reinforceAnim;
  public ItemReinforceResult _reinforceResult;
  public ItemReinforceFail _reinforceFail;

  /// <summary>
  /// Set by ReinforceItem or PayedReinforce so On_ReinforceRecv can read it; null when the passed
  /// item is not an EquipItem.
  /// </summary>
  EquipItem _reinforceItm = null;
  ComposeItemInfo _composeItemInfo = null;
  /// <summary>
  /// "compose", "upgrade" or "placeDetect"; only the first Set call on a popup assigns it, so a
  /// reused popup keeps its root mode. OnClickItemGrade reads it when the list is back to one
  /// entry.
  /// </summary>
  string _type = string.Empty;

  public static PopItemUpgrade popCompose(ItemBase itm)
  {
    ComposeItemInfo data = null;
    data = ComposeItemData.GetData(itm.Id);

    // An item with no combine recipe opens the drop-place view, and the caller gets null back.
    if (data == null)
    {
      popPlaceDetect(itm);
      return null;
    }

    // An existing popup is reused, so a second call appends to that popup's breadcrumb instead of
    // opening another window.
    PopItemUpgrade pop = UI_Utill.GetComponentFromRoot<PopItemUpgrade>(false);
    if (pop == null)
    {
      GameObject child = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemUpgrade", false);
      pop = child.GetComponent<PopItemUpgrade>();
    }
    pop.SetDataCompose(itm);
    return pop;
  }

  public static PopItemUpgrade popUpgrade(InvenItem itm)
  {
    ItemUpgradeInfo data = null;
    data = ItemUpgradeData.GetData(itm);

    // Without upgrade info no popup is created; a message box with no buttons is shown and null is
    // returned.
    if (data == null)
    {
      popMsgBox.Pop(LocalizeManager.Translate("업그레이드 정보를 찾을 수 없습니다."), popMsgBox.MT_NO_BTN);
      return null;
    }

    PopItemUpgrade pop = UI_Utill.GetComponentFromRoot<PopItemUpgrade>(false);

    if (pop == null)
    {
      GameObject child = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemUpgrade", false);
      pop = child.GetComponent<PopItemUpgrade>();
    }

    pop.SetUpgradeData(itm);
    return pop;
  }

  public static PopItemUpgrade popPlaceDetect(ItemBase item)
  {
    return popPlaceDetect(ItemBase.GetType(item), item.Id);
  }

  public static PopItemUpgrade popPlaceDetect(string clear_type, string clear_id)
  {
    PopItemUpgrade pop = UI_Utill.GetComponentFromRoot<PopItemUpgrade>(false);
    if (pop == null)
    {
      GameObject child = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemUpgrade", false);
      pop = child.GetComponent<PopItemUpgrade>();
    }
    // Standalone drop-place layout: the breadcrumb row is hidden and the place panel and
    // background get fixed position and height values.
    pop._gradeItemRoot.gameObject.SetActive(false);

    Vector3 pos = pop._placeDetect.gameObject.transform.localPosition;
    pos.y = 9;
    pop._placeDetect.gameObject.transform.localPosition = pos;
    pop._sprBG.height = 538;

    pop.SetPlaceDetect(clear_type, clear_id);
    
    return pop;
  }

  /// <summary>
  /// Appends o when given, then rebuilds the row from the list; calling with no argument only
  /// redraws. Only the last four entries get slots: with 6 entries start is 2, so indices 2 to 5
  /// are drawn. Entries of any other type get no slot.
  /// </summary>
  public void SetGradeItem(object o = null)
  {
    if (o != null)
      _itemGradeList.Add(o);

    // Only active children are destroyed, so inactive children under the grid are left in place.
    for (int i = 0; i < _gridGradeItem.transform.childCount; i++)
    {
      GameObject go = _gridGradeItem.transform.GetChild(i).gameObject;
      if (go != null && go.activeSelf)
        UnityEngine.Object.Destroy(go.gameObject);        
    }

    int start = 0;
    if (_itemGradeList.Count > 4)
    {
      start = _itemGradeList.Count - 4;
    }

    for (int i = start; i < _itemGradeList.Count; i++)
    {
      if (_itemGradeList[i] is InvenItem)
      {
        GameObject item = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        InvenItem slot = _itemGradeList[i] as InvenItem;
        GameObject uiPrefab = NGUITools.AddChild(_gridGradeItem.gameObject, item);
        InvenItemInfo itemUI = uiPrefab.GetComponent<InvenItemInfo>();
        itemUI.SetData(slot, gameObject, "itemGrade");
      }
      else if (_itemGradeList[i] is ItemBase)
      {
        GameObject item = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        ItemBase slot = _itemGradeList[i] as ItemBase;
        GameObject uiPrefab = NGUITools.AddChild(_gridGradeItem.gameObject, item);
        InvenItemInfo itemUI = uiPrefab.GetComponent<InvenItemInfo>();
        itemUI.SetData(slot, 1, gameObject, "itemGrade");
      }
      else if (_itemGradeList[i] is MonsterAllyInfo)
      {
        GameObject item = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
        MonsterAllyInfo slot = _itemGradeList[i] as MonsterAllyInfo;
        GameObject uiPrefab = NGUITools.AddChild(_gridGradeItem.gameObject, item);
        InvenCharacter charUI = uiPrefab.GetComponent<InvenCharacter>();
        charUI.SetMonsterAllyInfo(slot, gameObject, "itemGrade");
      }
      else if (_itemGradeList[i] is MonsterEnemyInfo)
      {
        GameObject item = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
        MonsterEnemyInfo slot = _itemGradeList[i] as MonsterEnemyInfo;
        GameObject uiPrefab = NGUITools.AddChild(_gridGradeItem.gameObject, item);
        InvenCharacter charUI =  uiPrefab.GetComponent<InvenCharacter>();
        charUI.SetMonsterEnemyInfo(slot, gameObject, "itemGrade");
      }

    }

    // Object.Destroy takes effect at the end of the frame, so repositioning at once would still
    // lay out the old slots; the short delay runs it after. No reposition happens while the row is
    // hidden.
    if (_gradeItemRoot.gameObject.activeSelf)
      DelayedCall.delayCall(_gridGradeItem.gameObject, 0.01f, _gridGradeItem.Reposition);
  }

  /// <summary>
  /// obj is either an InvenItemInfo slot from the row or a list entry itself, as passed from
  /// On_CompositeItemRecv. With one entry there is nothing to step back to.
  /// </summary>
  public void OnClickItemGrade(System.Object obj)
  {
    if (_itemGradeList.Count == 1)
      return;

    // Clicking the slot of the current last entry changes nothing.
    if (obj is InvenItemInfo)
    {
      var itemUI = obj as InvenItemInfo;
      var lastItem = _itemGradeList[_itemGradeList.Count -1];

      if ((object)itemUI == lastItem
        || (object)itemUI._itemInfo == lastItem
        || (object)itemUI._invenItem == lastItem
        )
      {
        return;
      }
    }

    _itemUpgrade.gameObject.SetActive(true);
    _placeDetect.gameObject.SetActive(false);

    // Everything after the clicked entry is dropped. Example: list [A, B, C, D], click B at i = 1,
    // RemoveRange(2, 2) leaves [A, B]. If no entry matches, the list stays as it is and the panel
    // reloads for its current last entry.
    for (int i = 0; i < _itemGradeList.Count; i++)
    {
      if (obj is InvenItemInfo)
      {
        var itemUI = obj as InvenItemInfo;
        if (_itemGradeList[i] == (object)itemUI._itemInfo || _itemGradeList[i] == (object)itemUI._invenItem)
        {
          if (i + 1 == _itemGradeList.Count)
            return;

          _itemGradeList.RemoveRange(i + 1, _itemGradeList.Count - (i + 1));
          break;
        }
      }
      else
      {
        if (_itemGradeList[i] == obj)
        {
          if (i + 1 == _itemGradeList.Count)
            return;

          _itemGradeList.RemoveRange(i + 1, _itemGradeList.Count - (i + 1));
          break;
        }
      }
    }

    // The panel can only be reloaded for ItemBase or InvenItem entries; a monster entry logs and
    // stops before the row is redrawn.
    System.Object last = _itemGradeList[_itemGradeList.Count - 1];
    ItemBase last_ItemBase = null;

    if (last is ItemBase)
    {
      last_ItemBase = last as ItemBase;
    }
    else if (last is InvenItem)
    {
      last_ItemBase = (last as InvenItem).GetStaticInfo();
    }
    else
    {
      TELSAVAN.Log("error!!!!");
      return;
    }

    // Back at the root the view follows _type: "upgrade" reloads upgrade data, using the inventory
    // instance when the root is an InvenItem; every other mode loads combine data.
    if (_itemGradeList.Count == 1)
    {
      if (_type == "upgrade")
      {
        if (last is InvenItem)
          _itemUpgrade.SetUpgradeItemData(last as InvenItem);
        else
          _itemUpgrade.SetUpgradeInfoData(last_ItemBase);
      }
      else
      {
        _itemUpgrade.SetComposeItemData(last_ItemBase);
      }
    }
    else
    {
      // Deeper entries show the combine view when a recipe exists for the item, otherwise the
      // upgrade info view.
      ComposeItemInfo data = null;
      data = ComposeItemData.GetData(last_ItemBase.Id);
      if (data != null)
      {
        _itemUpgrade.SetComposeItemData(last_ItemBase);
      }
      else
      {
        _itemUpgrade.SetUpgradeInfoData(last_ItemBase);
      }
    }

    // Redraws the row to match the truncated list.
    SetGradeItem();
  }

  public void OnClickMaterial(InvenItemInfo item)
  {
    //재료가 월드맵에서 획득할 수 있는 아이템이면
    if (WorldMapData.GetContains(item._itemInfo).Count > 0)
    {
      // 획득 처 팝업.
      _itemUpgrade.gameObject.SetActive(false);
      _placeDetect.gameObject.SetActive(true);
      // The slot's inventory instance is pushed when it has one, so the breadcrumb keeps
      // owned-item data rather than only static info.
      _placeDetect.SetData(ItemBase.GetType(item._itemInfo), item._itemInfo.Id);
      if (item._invenItem != null)
        SetGradeItem(item._invenItem);
      else
        SetGradeItem(item._itemInfo);
    }
    else
    {
      // 합성 정보 하위 아이템으로 변경.
      ComposeItemInfo composeData = ComposeItemData.GetData(item._itemInfo.Id);

      // With neither a world-map source nor a recipe, SetPlaceDetect shows the drop place and
      // pushes the item itself.
      if (composeData == null)
      {
        SetPlaceDetect(ItemBase.GetType(item._itemInfo), item._itemInfo.Id);
        return;
      }

      _itemUpgrade.SetComposeItemData(item._itemInfo);
      if (item._invenItem != null)
        SetGradeItem(item._invenItem);
      else
        SetGradeItem(item._itemInfo);
    }

  }

  private void Start()
  {
    // Fades in, disables the joystick and binds the back key to close; OnDestroy undoes the last
    // two, so the pair must stay matched.
    UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1);
    PlayerControlManager.ActivateJoystick(false);
    BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
  }

  private void OnDestroy()
  {
    PlayerControlManager.ActivateJoystick(true);
    BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    // The item info popup underneath is refreshed once this popup goes away.
    var popItemInfo = UI_Utill.GetComponentFromRoot<PopItemInfo>(false);
    if (popItemInfo != null)
      popItemInfo.UpdateAfterActive();
  }

  public void OnClickClose()
  {
    TELSAVAN.Log("OnClickClose");
    NGUITools.Destroy(gameObject);
  }

  /// <summary>
  /// Switches to the drop-place panel, hides all reinforce views and pushes the looked-up entry
  /// when one is found.
  /// </summary>
  public void SetPlaceDetect(string clear_type, string clear_id)
  {
    if (string.IsNullOrEmpty(_type))
      _type = "placeDetect";

    _itemUpgrade.gameObject.SetActive(false);
    _placeDetect.gameObject.SetActive(true);

    _reinforceAnim.gameObject.SetActive(false);
    _reinforceResult.gameObject.SetActive(false);
    _reinforceFail.gameObject.SetActive(false);

    // A monster id without ally data falls back to its material: id "X" becomes type "Material"
    // with id "XCore", and nothing is pushed in that case.
    if (clear_type == "Monster")
    {
      var monsterAllyInfo = MonsterAllyData.GetData(clear_id);
      if (monsterAllyInfo != null)
        SetGradeItem(monsterAllyInfo);
      else
      {
        clear_type = "Material";
        clear_id = clear_id + "Core";
      }
    }
    else
    {
      // For other types an unknown id pushes nothing, but the place panel is still filled.
      var itemBase = ItemBase.GetStaticInfo(clear_type, clear_id);
      if (itemBase != null)
        SetGradeItem(itemBase);
    }

    _placeDetect.SetData(clear_type, clear_id);
  }

  /// <summary>
  /// Combine mode: hides reinforce views, shows the upgrade panel with the recipe and pushes the
  /// item.
  /// </summary>
  public void SetDataCompose(ItemBase itemInfo)
  {
    if (string.IsNullOrEmpty(_type))
      _type = "compose";

    _reinforceAnim.gameObject.SetActive(false);
    _reinforceResult.gameObject.SetActive(false);
    _reinforceFail.gameObject.SetActive(false);

    _itemUpgrade.gameObject.SetActive(true);
    _placeDetect.gameObject.SetActive(false);

    _itemUpgrade.SetComposeItemData(itemInfo);
    SetGradeItem(itemInfo);
  }

  /// <summary>
  /// Upgrade mode for an owned instance; the ItemBase overload below does the same from static
  /// info.
  /// </summary>
  public void SetUpgradeData(InvenItem item)
  {
    if (string.IsNullOrEmpty(_type))
      _type = "upgrade";

    _reinforceAnim.gameObject.SetActive(false);
    _reinforceResult.gameObject.SetActive(false);
    _reinforceFail.gameObject.SetActive(false);

    _itemUpgrade.gameObject.SetActive(true);
    _placeDetect.gameObject.SetActive(false);

    _itemUpgrade.SetUpgradeItemData(item);
    SetGradeItem(item);
  }

  public void SetUpgradeData(ItemBase itemInfo)
  {
    if (string.IsNullOrEmpty(_type))
      _type = "upgrade";

    _reinforceAnim.gameObject.SetActive(false);
    _reinforceResult.gameObject.SetActive(false);
    _reinforceFail.gameObject.SetActive(false);

    _itemUpgrade.gameObject.SetActive(true);
    _placeDetect.gameObject.SetActive(false);

    _itemUpgrade.SetUpgradeInfoData(itemInfo);
    SetGradeItem(itemInfo);
  }

  /// <summary>
  /// Gold reinforce; the server reply goes to On_ReinforceRecv.
  /// </summary>
  public void ReinforceItem(InvenItem itm)
  {
    TELSAVAN.Log("OnClickReinforce");

    _reinforceItm = itm as EquipItem;

    if (_reinforceItm == null)
      TELSAVAN.LogError("_reinforceItm==null");

    ClientNet.webServer.REQ_UserItemUp(
      itm
      , "Gold"
      // NA는 구매 강화가 없어서 0
      , 0
      , On_ReinforceRecv);
  }

  /// <summary>
  /// Crystal reinforce in two steps: the server first returns today's count and price, then the pay
  /// box's OK sends the upgrade request. A nonzero rcode from the price request shows no box.
  /// </summary>
  public void PayedReinforce(InvenItem itm)
  {
    TELSAVAN.Log("OnClickPayedReinforce");

    _reinforceItm = itm as EquipItem;

    if (_reinforceItm == null)
      TELSAVAN.LogError("_reinforceItm==null");


    // 결제체크. 성공하면.
    ClientNet.webServer.REQ_ImmediatePrice(
      itm.UID
      , "Equip"
      , (int rcode, JSONObject jsonObj) =>
      {

        if (rcode == 0)
        {
          var count = (int)jsonObj["up_count"].n;
          var price = (int)jsonObj["total_price"].n;
          // 메세지 팝업
          var msg = popPayMsgBox.Pop(null, null);
          msg._lblTitle.text = LocalizeManager.Translate("즉시강화");
          msg._lblOkBtn.text = LocalizeManager.Translate("즉시강화");
          msg._lblMsg1.text = LocalizeManager.Translate("오늘 즉시강화 회수 : [ffff66]{0}[-] 회", count);
          msg._lblPayType.text = LocalizeManager.Format("{0}:", "강화비용");
          msg._lblPayCount.text = "X " + price.ToString();
          msg._lblMsg2.text = LocalizeManager.Translate("즉시강화 설명");
          msg._okFunc = () =>
          {
            ClientNet.webServer.REQ_UserItemUp(
              itm
              , "Crystal"
              // 결제강화시 강화횟수 0. 성공판단 기준임.
              , 0
              , On_ReinforceRecv);
          };
        }

      }
      );


  }

  /// <summary>
  /// Runs only on rcode 0; any other code leaves the popup as it is.
  /// </summary>
  public void On_ReinforceRecv(int rcode, JSONObject data)
  {
    if (rcode == 0)
    {
      _itemUpgrade.gameObject.SetActive(false);

      ItemUpgradeInfo UpgradeData = null;
      // Upgrade data is read before the item is updated from the response below.
      UpgradeData = ItemUpgradeData.GetData((InvenItem)_reinforceItm);

      // A gold reply sets gold and removes each listed material by its count from the inventory; a
      // crystal reply only sets the crystal balance.
      if (data.HasField("gold"))
      {
        int gold = (int)data["gold"].n;
        PlayerHeros.Gold = gold;

        for (int i = 0; i < UpgradeData.MaterialList.Count; i++)
        {
          _Material mtrl = UpgradeData.MaterialList[i];
          int count = mtrl.Count;
          PlayerInventory.RemoveMaterialItemByID(mtrl.Id, count);
        }
      }
      else if (data.HasField("crystal"))
      {
        int crystal = (int)data["crystal"].n;
        int diff = crystal - PlayerHeros.Crystal;
         PlayerHeros.Crystal = crystal;
      }

      InvenItem itmRecv = null;

      // The before snapshot must be taken before the JSON update below changes the item.
      _reinforceResult.SetBeforeData(_reinforceItm);

      int nCurrentLV = _reinforceItm.ItemLv;
      if (_reinforceItm is WeaponItem)
        itmRecv = PlayerHeros.JsonToWeaponItem(data["weapon"], _reinforceItm as WeaponItem);
      else if (_reinforceItm is ArmorItem)
        itmRecv = PlayerHeros.JsonToArmorItem(data["armor"], _reinforceItm as ArmorItem);
      else if (_reinforceItm is AccessoryItem)
        itmRecv = PlayerHeros.JsonToAccessoryItem(data["accessory"], _reinforceItm as AccessoryItem);


      // nRecvLV rereads _reinforceItm after the JSON call; success is judged by nCurrentLV <
      // nRecvLV.
      int nRecvLV = _reinforceItm.ItemLv;

      _reinforceResult.SetAfterData(itmRecv, _reinforceItm);

      _reinforceResult.gameObject.SetActive(false);
      _reinforceFail.gameObject.SetActive(false);
      _itemUpgrade.SetUpgradeItemData(_reinforceItm);
      NGUITools.SetActive(_itemUpgrade.gameObject, false);
      NGUITools.SetActive(_reinforceAnim.gameObject, true);
      WaitPrgs.show(false, false);

      // Counts calls of the SetFrame callback; on the call where it is 3, the fourth, the
      // animation stops and the success or fail effect is shown.
      int roopCount = 0;

      string[] clips = {
      "ani_reinforcement1",
      "ani_reinforcement2",
      "ani_reinforcement3",
      "ani_reinforcement4"
      };

      _reinforceAnim.SetFrame(clips, 8, ()=> {
        if (roopCount == 3)
        {
          _reinforceAnim.start(false);
          NGUITools.SetActive(_reinforceAnim.gameObject, false);

          GameObject efff = null;
          if (nCurrentLV < nRecvLV)
          {
            efff = NGUIScene.AddChild("Prefabs/_Effects/EF_IconSuccess", false);
          }
          else
          {
            efff = NGUIScene.AddChild("Prefabs/_Effects/EF_IconFail", false);
          }

          // Render queue 4000 draws the effect above the popup.
          UI_Utill.setRenderQ(efff, 4000);
          var itemInfo = efff.GetComponentInChildren<InvenItemInfo>();
          itemInfo.SetData(_reinforceItm, this.gameObject, string.Empty);

          // After 3 seconds the effect is removed, the result or fail view is shown with its
          // sound, red dots update and the wait indicator hides.
          DelayedCall.delayCall(this.gameObject, 3f, () => {
            UnityEngine.Object.Destroy(efff.gameObject);

            if (nCurrentLV < nRecvLV)
            {
              PopItemInfoAndList popInfo = UI_Utill.GetComponentFromRoot<PopItemInfoAndList>(false);
              if (popInfo)
                popInfo.UpdateData(itmRecv);

              // No argument, so the row only redraws with the updated item.
              SetGradeItem();

              NGUITools.SetActive(_reinforceResult.gameObject, true);
              AudioLive.PlayClip("UI_Reinforcement_O", true);
            }
            else
            {
              NGUITools.SetActive(_reinforceFail.gameObject, true);
              AudioLive.PlayClip("UI_Reinforcement_X", true);

            }

            MonoSingleton<RedDotMgr>.instance.UpdateRedDot(null);
            WaitPrgs.hide();
          });

        }

        roopCount++;

      });

      _reinforceAnim.start();
      AudioLive.PlayClip("UI_Reinforcement", true);
    }
  }

  public void CompositeItem(ItemBase itm)
  {
    _composeItemInfo = null;
    // The recipe for the item is sent to the server; On_CompositeItemRecv gets the reply.
    _composeItemInfo = ComposeItemData.GetData(itm.Id);

    TELSAVAN.Log("OnClickReinforce");
    ClientNet.webServer.REQ_ItemCreated(
      _composeItemInfo
      , On_CompositeItemRecv);
  }

  public void On_CompositeItemRecv(int rcode, JSONObject data)
  {
    if (rcode == 0)
    {
      // itm stays null when the reply holds none of armor, weapon or accessory.
      InvenItem itm = null;
      // 값을 주는 데이터와 주지 않는 데이터가 있다.
      if (data.HasField("armor"))
        itm = PlayerHeros.JsonToArmorItem(data["armor"], null);
      else if (data.HasField("weapon"))
        itm = PlayerHeros.JsonToWeaponItem(data["weapon"], null);
      else if (data.HasField("accessory"))
        itm = PlayerHeros.JsonToAccessoryItem(data["accessory"], null);

      if (data.HasField("gold"))
        PlayerHeros.Gold = (int)data["gold"].n;

      PlayerInventory.AddItemCheckQuest(itm);
      QuestManager.updateQuestWithTemporary();

      // Refreshes every open inventory view that lists the new item and closes the item info
      // popup.
      PopItemInfoAndList popInfo = UI_Utill.GetComponentFromRoot<PopItemInfoAndList>(false);
      if (popInfo != null)
      {
        popInfo._itemSelectList.UpdateData();
      }

      var popMyBag = UI_Utill.GetComponentFromRoot<PopMyBag>(false);
      if (popMyBag != null)
        popMyBag.UpdateData();

      var lobbyMyBag = UI_Utill.GetComponentFromRoot<LobbyMyBag>(false);
      if (lobbyMyBag != null)
        lobbyMyBag.SetData();

      UI_Utill.Destroy<PopItemInfo>();

      // 합성 가능 재료 표시.
      MonoSingleton<RedDotMgr>.instance.UpdateRedDot();

      // After the gacha effect a single-entry popup closes; otherwise it steps back one entry.
      // Example: [A, B] calls OnClickItemGrade(A), leaving [A] and reloading the root view.
      GachaEffect.pop(itm, () =>
      {
        if (_itemGradeList.Count == 1)
        {
          OnClickClose();
        }
        else if (_itemGradeList.Count > 1)
        {
          OnClickItemGrade(_itemGradeList[_itemGradeList.Count - 2]);
        }
      });
    }
  }

}
