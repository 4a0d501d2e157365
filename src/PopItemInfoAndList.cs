/*
 * Pairs an ItemInfo detail panel with an ItemSelectList of item icons. pop creates at most one
 * popup, tracked in _instance, and reloads the list on every call. Awake publishes g_Inst and
 * resets InitListData. OnDestroy clears both statics so the next pop builds a fresh popup.
 * UpdateData refreshes one item after it changes, as the reinforce flow does after a successful
 * upgrade.
 */
using UnityEngine;

public class PopItemInfoAndList : MonoBehaviour
{
    public UIButton m_btnEnchant;
    public ItemInfo _itemInfo;
    public ItemSelectList _itemSelectList;

	private static PopItemInfoAndList _instance;
	public static PopItemInfoAndList g_Inst;

	public static bool InitListData = false;


	/// <summary>
	/// Checks only icons whose item Id is in HaveList. An equipped icon becomes the candidate but
	/// the scan goes on, while the icon with the tutorial's default weapon Id wins at once. For
	/// example, equipped at index 0 and default at 3 returns index 3; with no default, the last
	/// equipped match is returned; with neither, null.
	/// </summary>
	public InvenItemInfo GetTutoTargetItem()
	{
		string id = TutorialManager.GetTutorialDefaultWeapon(PlayerHeros.Player.Status.ID);

		InvenItemInfo tempInven = null;
		InvenItemInfo targetInven = null;

		for (int i = 0; i < _itemSelectList._InvenItemUIList.Count; i++)
		{
			tempInven = _itemSelectList._InvenItemUIList[i];

			if (ItemSelectList.HaveList.Contains(tempInven._itemInfo.Id))
			{
				TELSAVAN.Log("@tuto SummonItem = " + tempInven._itemInfo.Id + " - " + id);

				if (tempInven.isEqupped())
				{
					targetInven = tempInven;
				}
				else if (tempInven._itemInfo.Id == id)
				{
					targetInven = tempInven;
					break;
				}
			}
		}

		return targetInven;
	}

	public static PopItemInfoAndList pop(string type, string Class, CActor curActor)
	{
		if (_instance == null)
		{
			GameObject ob = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemInfoAndList");
			_instance = ob.GetComponent<PopItemInfoAndList>();
		}

		_instance.SetData(type, Class, curActor);
		return _instance;
	}

	void Awake()
	{
		InitListData = false;
		g_Inst = this;
	}

	void Start()
	{
		var helpPanel = transform.Find("HelpPanel");
		if (helpPanel != null)
		{
			helpPanel.gameObject.SetActive(false);
		}

		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0.0f, 1f);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

	void OnDestroy()
	{
        g_Inst = null;
		_instance = null;

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
        EventManager.dispatchEvent("ItemInfoPopClose", null);
    }

	public void OnClickClose()
	{
		TELSAVAN.Log("OnClickClose");

        NGUITools.Destroy(gameObject);
	}

	public void SetData(string type, string Class, CActor curActor)
    {
		// The actor is stored on the detail panel before the list loads.
		_itemInfo._curActor = curActor;

		_itemSelectList.SetData(type, Class, curActor);
	}
	
	/// <summary>
	/// Updates the level on the first icon with the same UID. The detail panel is refilled, keeping
	/// its type and actor, only when it shows that same item, so _itemInfo._invItem must be set.
	/// </summary>
	public void UpdateData(InvenItem inven)
	{
		for (int i = 0; i < _itemSelectList._InvenItemUIList.Count; i++)
		{
			if (_itemSelectList._InvenItemUIList[i]._invenItem != null)
			{
				if (_itemSelectList._InvenItemUIList[i]._invenItem.UID == inven.UID)
				{
					_itemSelectList._InvenItemUIList[i].SetEquipItemLevel(inven);
					break;
				}
			}
		}

		if (_itemInfo._invItem.UID == inven.UID)
		{
			_itemInfo.SetData(inven, _itemInfo._type, _itemInfo._curActor);
		}
	}
}
