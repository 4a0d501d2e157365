/*
 * Shows the player's inventory as a scroll grid filtered by a toggle. SetData sorts the inventory,
 * clears all rows and starts a coroutine that adds one row per frame, then removes rows whose
 * items have left the inventory. _InvenItemUIList holds the row components, and Remove,
 * UpdateCount and UpdateData keep it in step with the grid. Clicking a row either feeds an open
 * batch-sell popup or opens the item info popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopMyBag : MonoBehaviour
{
  public TELSAVANScrollView _scrollView;
  public UIGrid _scrollGrid;
  public UILabel _labelTitle;
  public UIPanel _disablePanel;
  [HideInInspector]
  public InvenItemInfo _selected = null;

  [HideInInspector]
  public List<InvenItemInfo> _InvenItemUIList = new List<InvenItemInfo>();

  /// <summary>
  /// Current filter name; SetData ignores a repeat of it, and UpdateData clears it to force a
  /// rebuild.
  /// </summary>
  string _currentType = string.Empty;

  private void Start()
  {
    AnalyticsManager.Get().SendView("PopMyBag");
    UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1);
    PlayerControlManager.ActivateJoystick(false);
    BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClickClose);
    _labelTitle.text = LocalizeManager.Translate("가방");

    // Chat is hidden while the bag is open and shown again in OnDestroy.
    var chat = UI_Utill.GetComponentFromRoot<ChatObject>(false);
    if (chat != null)
      chat.gameObject.SetActive(false);
  }

  private void OnDestroy()
  {
    // Closing the bag clears the new-item list and closes the item info and batch-sell popups
    // opened from it.
    PlayerInventory.NewItemIdList.Clear();
    PlayerControlManager.ActivateJoystick(true);
    BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClickClose);
    UI_Utill.Destroy<PopItemInfo>();
    UI_Utill.Destroy<PopBatchSell>();

    var chat = UI_Utill.GetComponentFromRoot<ChatObject>(false);
    if (chat != null)
      chat.gameObject.SetActive(true);
  }

  public void SetDisable(bool isDisable)
  {
    _disablePanel.gameObject.SetActive(isDisable);
  }

  public InvenItemInfo GetItem(InvenItem item)
  {
    if (item is MaterialItem)
    {
      for (int i = 0; i < _InvenItemUIList.Count; i++)
      {
        var InvenItemUI = _InvenItemUIList[i];
        if (InvenItemUI._invenItem.UID == item.UID)
          return InvenItemUI;
      }
    }


    return GetItem(item.UID);
  }

  /// <summary>
  /// Linear search by UID; returns null when no row matches.
  /// </summary>
  public InvenItemInfo GetItem(string UID)
  {
    for (int i = 0; i < _InvenItemUIList.Count; i++)
    {
      var InvenItemUI = _InvenItemUIList[i];
      if (InvenItemUI._invenItem.UID == UID)
        return InvenItemUI;
    }

    return null;
  }

  /// <summary>
  /// Same filter returns at once. StopCoroutine by name only stops coroutines started by name,
  /// which is why SetDataCo is started with a string. Remove() with no uid destroys every row, so
  /// the coroutine rebuilds from scratch.
  /// </summary>
  public void SetData(string type)
  {
    if (_currentType == type)
      return;

    _currentType = type;

    PlayerInventory.Sort("등급순", true);

    StopCoroutine("SetDataCo");
    Remove();

    StartCoroutine("SetDataCo");

  }

  IEnumerator SetDataCo()
  {
    MonoSingleton< RedDotMgr>.instance.RemoveRedDot(this.gameObject);

    _scrollView.isEnumerating = true;

    var wlMat = _scrollView.panel.transform.worldToLocalMatrix;

    for (int i = 0; i < PlayerInventory.InvenItemList.Count; ++i)
    {
      var item = PlayerInventory.InvenItemList[i];

      // 장비 일 때,
      if (_currentType == "CheckEquip")
      {
        if (item.Type != "Armor"
          && item.Type != "Weapon"
          && item.Category != ItemCategory.Accessory
          )
          continue;
      }
      // 강화재료 일 때,
      else if (_currentType == "CheckPiece")
      {
        if (!item.Type.Contains("Core"))
          continue;
      }
      // 기타템/소모품일때
      else if (_currentType == "CheckEtc")
      {
        if (item.Type == "Armor"
          || item.Type == "Weapon"
          || item.Category == ItemCategory.Accessory
          || item.Type.Contains("Core"))
          continue;
      }

      InvenItemInfo itemUI = GetItem(item);
      if (itemUI != null)
      {
        if (PlayerInventory.GetEquiper(item) != null)
          itemUI.setEquip(true);
        else
          itemUI.setEquip(false);

        if (item is EquipItem)
          itemUI.SetEquipItemLevel(item);
        else
          itemUI.setCount(item.Count);
      }
      else
      {
        if (PlayerInventory.GetEquiper(item) != null)
          itemUI = AddItem(item, true);
        else
          itemUI = AddItem(item, false);
      }



      // 옵젝트가 한번에 너무 많으면 렉이 생긴다. 
      yield return null;

      // The grid is laid out after each added row so the list grows visibly frame by frame.
      _scrollGrid.Reposition();
    }

    // remove item.
    for (int i = 0; i < _InvenItemUIList.Count; i++)
    {
      var itemUI = _InvenItemUIList[i];
      if (PlayerInventory.GetItem(itemUI._invenItem) == null)
      {
        if (itemUI.gameObject != null)
          NGUITools.Destroy(itemUI.gameObject);

        _InvenItemUIList.Remove(itemUI);
        i--;
      }
    }

    // Final layout, scrollbars and bounds are applied after all rows are in place.
    _scrollView.isEnumerating = false;
    _scrollGrid.Reposition();
    _scrollView.UpdateScrollbars(true);
    _scrollView.RestrictWithinBounds(false);

    UpdateEquipMark();

    MonoSingleton<RedDotMgr>.instance.UpdateRedDot(this.gameObject);
  }

  /// <summary>
  /// A toggle's object name is the filter name; only the toggle that turns on triggers a rebuild.
  /// </summary>
  public void ToggleChange()
  {
    if (UIToggle.current == null)
      return;

    if (UIToggle.current.value)
    {
      SetData(UIToggle.current.gameObject.name);
    }

  }

  public void OnClickClose()
  {
    TELSAVAN.Log("OnClickClose");
    UnityEngine.Object.Destroy(this.gameObject);

    if (ChatObject.IsOpened)
    {
      ChatObject.CloseChat();
    }

  }

  public void OnClickBatchSell()
  {
    TELSAVAN.Log("OnClickBatchSell");

    if (UI_Utill.GetComponentFromRoot<PopBatchSell>(false) == null)
    {
      NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopBatchSell");
    }
  }

  /// <summary>
  /// Only one row is highlighted at a time. With batch sell open the click selects for selling;
  /// otherwise it opens item info.
  /// </summary>
  public void OnClickInven(InvenItemInfo clicked)
  {
    TELSAVAN.Log("OnClickInven");
    if (_selected != null)
    {
      _selected.setSelected(false);
    }
    _selected = clicked;
    _selected.setSelected(true);

    PopBatchSell batchSell = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
    if (batchSell != null)
      batchSell.ClickItemInMyBag(clicked);
    else
      PopItemInfo.pop(clicked._invenItem, "MyBag", PlayerHeros.Player);
  }

  // 혹시 Null값이 들어로면 모든 자식을 지운다.
  public void Remove(string uid = null)
  {
    // With a uid, only the first matching row is destroyed, then the grid is laid out again and
    // the method returns.
    for (int i = 0; i < _InvenItemUIList.Count; i++)
    {
      var item = _InvenItemUIList[i];
      if (uid != null)
      {
        if (item._invenItem != null && uid == item._invenItem.UID)
        {
          NGUITools.Destroy(item.gameObject);
          _InvenItemUIList.Remove(item);
          Reposition();
          return;
        }
      }
      else
      {
        if (item != null)
          NGUITools.Destroy(item.gameObject);
      }
    }

    if (uid == null)
      _InvenItemUIList.Clear();
  }

  public void Reposition()
  {
    // Every row is reactivated before the grid lays them out.
    for (int i = 0; i < _InvenItemUIList.Count; i++)
    {
      var item = _InvenItemUIList[i];
      item.gameObject.SetActive(true);
    }

    _scrollGrid.Reposition();
  }

  public InvenItemInfo AddItem(InvenItem info, bool isEquiped)
  {

    GameObject item = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
    item = NGUITools.AddChild(_scrollGrid.gameObject, item);
    InvenItemInfo itemInfo = item.GetComponent<InvenItemInfo>();
    itemInfo.SetData(info, this.gameObject, "myInfo");

    // 획득한 재료면 new표시.
    if (ItemUpgrade.isComposible(info as MaterialItem))
    {
      itemInfo.AddRedDot("itemIconComposible", true);
    }

    if (info.GetStaticInfo().Type == "MonsterCore")
    {
      var monsterId = info.GetStaticInfo().Id.Replace("Core", "");
      var monAllyInfo = MonsterAllyData.GetData(monsterId);

      if (monAllyInfo != null && RedDotMgr.isCreateMonster(monAllyInfo))
      {
        itemInfo.AddRedDot("itemIconComposible", true);
      }
    }



    _InvenItemUIList.Add(itemInfo);

    if (isEquiped)
      itemInfo.setEquip(true);

    // 판매 팝업이면
    PopBatchSell batchSell = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
    // Rows rebuilt while batch sell is open stay checked when their UID is already selected.
    if (batchSell != null)
    {
      // 이미 선택된 아이템이면 셋셀렉트 처리
      for (int i = 0; i < batchSell._selectedItems.Count; i++)
      {
        var selectedItem = batchSell._selectedItems[i];
        if (selectedItem._invenItem.UID == info.UID)
        {
          itemInfo.setCheck(true);
          break;
        }
      }
    }

    return itemInfo;
  }

  public void UpdateEquipMark()
  {
    for (int i = 0; i < _InvenItemUIList.Count; i++)
    {
      var item = _InvenItemUIList[i];

      if (PlayerInventory.GetEquiper(item._invenItem) != null)
        item.setEquip(true);
      else
        item.setEquip(false);
    }
  }

  /// <summary>
  /// Rows are rebound to the live inventory entry. A row whose item is gone is removed and the loop
  /// visits the row that moves into its place.
  /// </summary>
  public void UpdateCount()
  {
    for (int i = 0; i < _InvenItemUIList.Count; i++)
    {
      var infoUI = _InvenItemUIList[i];
      var realInfo = PlayerInventory.GetItem(infoUI._invenItem);
      if (realInfo == null)
      {
        Remove(infoUI._invenItem.UID);
        i--;
        continue;
      }

      infoUI.SetData(realInfo, this.gameObject, "myInfo");
    }
  }

  public void UpdateData()
  {
    // Clearing _currentType first stops SetData from skipping, so the same filter is rebuilt.
    var e = _currentType;
    _currentType = string.Empty;
    SetData(e);
  }
}
