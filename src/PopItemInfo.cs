/*
 * Shows a single-item info popup and reuses the existing one if it is already open. pop finds or
 * creates the popup, and SetData places it by type and passes the item on to ItemInfo. While it is
 * open, the hero skill grid in LobbyMyBag is hidden and the back key closes it. OnDestroy shows
 * the grid again, unregisters the back key and dispatches "ItemInfoPopClose".
 */
using UnityEngine;

public class PopItemInfo : MonoBehaviour 
{
	public UISprite _sprBg;

	public ItemInfo _itemInfo;

	/// <summary>
	/// When a popup already exists it is only refilled, so repeated calls update one popup.
	/// </summary>
	public static PopItemInfo pop(InvenItem itm, string tag, CActor curActor)
	{
		PopItemInfo info = UI_Utill.GetComponentFromRoot<PopItemInfo>(false);
		if (info == null)
		{
			GameObject ob;
			// The branches differ only in the second argument passed to AddChild.
			if (tag == "gacha")
			{
				ob = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemInfo", true);
			}
			else
			{
				ob = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemInfo", false);
			}
			
			info = ob.GetComponent<PopItemInfo>();
		}

		info.SetData(itm, tag, curActor);
		return info;
	}

	void Start()
	{
		var helpPanel = transform.Find("HelpPanel");
		if(helpPanel != null)
		{
			helpPanel.gameObject.SetActive(false);
		}

		LobbyMyBag myBag = UI_Utill.GetComponentFromRoot<LobbyMyBag>(false);
		if(myBag != null)
		{
			myBag._myHeroInfo._skillGrid.gameObject.SetActive(false);
		}

		// Fades the popup in when it first starts.
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0.0f, 1f);
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

	public void init()
	{

	}

	void OnDestroy()
	{
		LobbyMyBag myBag = UI_Utill.GetComponentFromRoot<LobbyMyBag>(false);
		if (myBag != null)
		{
			myBag._myHeroInfo._skillGrid.gameObject.SetActive(true);
		}
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
        EventManager.dispatchEvent("ItemInfoPopClose", null);
    }

	public void OnClickClose()
	{
		TELSAVAN.Log("OnClickClose");
		// Steps the camera sequence before destroying; OnDestroy then does the rest of the
		// cleanup.
		CNPC.CameraSequence(CNPC.PCameraStep.Step2_r);
		NGUITools.Destroy(gameObject);
	}

	public void UpdateAfterActive()
	{
		_itemInfo.UpdateAfterActive();
	}


	/// <summary>
	/// "MyBag" places the popup at (-430, -4) and skips SetAdjustBg; "gacha" centers it at (0, -9);
	/// any other type uses (-31, -9). The z position is kept.
	/// </summary>
	public void SetData(InvenItem itemInfo, string type, CActor curActor)
    {
		if (type == "MyBag")
		{
			Vector3 pos = gameObject.transform.localPosition;
			pos.x = -430f;
			pos.y = -4f;
			gameObject.transform.localPosition = pos;
		}
		else if (type == "gacha")
		{
			Vector3 pos = gameObject.transform.localPosition;
			pos.x = 0f;
			pos.y = -9f;
			gameObject.transform.localPosition = pos;
			_itemInfo.SetAdjustBg(_sprBg);

		}
		else
		{
			Vector3 pos = gameObject.transform.localPosition;
			pos.x = -31f;
			pos.y = -9f;
			gameObject.transform.localPosition = pos;
			_itemInfo.SetAdjustBg(_sprBg);
		}
		_itemInfo.SetData(itemInfo, type, curActor);

        RedDotMgr.instance.UpdateRedDot(gameObject);
    }
}
