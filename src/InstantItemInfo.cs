/*
 * Shows one shared item-detail tooltip beside the mouse pointer. pop and popByInfo create the
 * panel from a prefab on first use and keep it in the static instance. Each call then reactivates
 * the panel, fills it through a SetData overload, places it next to the pointer and fades it in.
 * hide only deactivates the panel, so later calls reuse it. Each SetData overload puts the inner
 * item view into its no-button mode and gives it the background sprite before passing the item on.
 */
using UnityEngine;

public class InstantItemInfo : MonoBehaviour
{
    public UISprite _sprBg;
    public ItemInfo _itemInfo;

	static InstantItemInfo _inst=null;

	public static InstantItemInfo pop(InvenItemInfo itmUI=null, string type="", JSONObject stat=null) {

		// A slot that holds no item returns null before anything is created or shown. A null slot
		// instead shows the panel without new data or a new position.
		if(itmUI!=null && itmUI._itemInfo==null)
			return null;
		
		if(_inst==null) {
            GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/InstantItemInfo");
            _inst = obj.GetComponent<InstantItemInfo>();
        }
        _inst.gameObject.SetActive(true);

		if(itmUI!=null){
			PopPartyManager popManager = UI_Utill.GetComponentFromRoot<PopPartyManager>();
			
			if(popManager!=null)
				_inst.SetData(itmUI, type,  popManager._actor);
			else
				_inst.SetData(itmUI, type,  null);

			if(stat != null) {
				_inst.SetStat(stat);
			}

			Vector3 mousePos = new Vector3();
			mousePos = UI_Utill.GetMouseScreenPos();
			Vector3 popPos = _inst.transform.localPosition;

			// The panel goes to the side away from the pointer's half of the screen, offset by 190
			// plus 65 times the slot's scale. Example: pointer x 200 with slot scale 1 gives x =
			// 200 - 255 = -55.
			if(mousePos.x>0)
				popPos.x = (mousePos.x - (190 + 65 *itmUI.transform.localScale.x));
			else
				popPos.x = (mousePos.x + (190 + 65 *itmUI.transform.localScale.x));
			
			float topDisp = 360;
			float HalfSizeY = _inst._sprBg.height/ 2;
			float topEdge = mousePos.y + HalfSizeY;
			float bottomEdge = mousePos.y - HalfSizeY;
			mousePos.y+=HalfSizeY;

			// popPos.y is the panel's top edge, half a height above the pointer, and it is kept
			// within ±360. Example: height 200 and pointer y -300 give a bottom edge of -400, so y
			// becomes -360 + 200 = -160 and the bottom sits exactly at -360.
			popPos.y = mousePos.y;

			if(topEdge>topDisp)
				popPos.y = topDisp;
			if(bottomEdge<-(topDisp))
				popPos.y = -(topDisp) + (HalfSizeY *2) ;

			_inst.transform.localPosition = popPos;

			UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0f, 1.0f, null);
		}
		
		return _inst;
	}

	/// <summary>
	/// Same flow for a bare item, except that the horizontal offset uses a fixed 65, as if the slot
	/// scale were 1, and no stat is applied.
	/// </summary>
	public static InstantItemInfo popByInfo(ItemBase itmInfo, string type) {
		
		if(_inst==null) {
            GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/InstantItemInfo");
            _inst = obj.GetComponent<InstantItemInfo>();
        }
        _inst.gameObject.SetActive(true);

		if(itmInfo != null){
			PopPartyManager popManager = UI_Utill.GetComponentFromRoot<PopPartyManager>();
			
			if(popManager!=null)
				_inst.SetData(itmInfo, type,  popManager._actor);
			else
				_inst.SetData(itmInfo, type,  null);

			Vector3 mousePos = new Vector3();
			mousePos = UI_Utill.GetMouseScreenPos();
			Vector3 popPos = _inst.transform.localPosition;

			if(mousePos.x>0)
				popPos.x = (mousePos.x - (190 + 65));
			else
				popPos.x = (mousePos.x + (190 + 65));
			
			float topDisp = 360;
			float HalfSizeY = _inst._sprBg.height/ 2;
			float topEdge = mousePos.y + HalfSizeY;
			float bottomEdge = mousePos.y - HalfSizeY;
			mousePos.y+=HalfSizeY;

			popPos.y = mousePos.y;

			if(topEdge>topDisp)
				popPos.y = topDisp;
			if(bottomEdge<-(topDisp))
				popPos.y = -(topDisp) + (HalfSizeY *2) ;

			_inst.transform.localPosition = popPos;

			UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0f, 1.0f, null);
		}
		
		return _inst;
	}

    public static void hide()
    {
        if(_inst != null)
            _inst.gameObject.SetActive(false);
    }

   
    public void SetData(InvenItemInfo itemUI, string type, CActor curActor) {
        _inst._itemInfo.SetNoBtn(true);
        _inst._itemInfo.SetAdjustBg(_sprBg);

        // A slot that holds an inventory item passes it straight on; otherwise the slot's
        // _itemInfo goes through the matching overload.
        if (itemUI._invenItem != null)
            _itemInfo.SetData(itemUI._invenItem, type, curActor);
        else
            SetData(itemUI._itemInfo, type, curActor);
    }

    public void SetData(InvenItem itemInfo, string type, CActor curActor) {
        _inst._itemInfo.SetNoBtn(true);
        _inst._itemInfo.SetAdjustBg(_sprBg);
        _itemInfo.SetData(itemInfo, type, curActor);
    }

    public void SetData(ItemBase item, string type, CActor curActor) {
        _inst._itemInfo.SetNoBtn(true);
        _inst._itemInfo.SetAdjustBg(_sprBg);
        _itemInfo.SetData(item, type, curActor);
    }

	public void SetStat(JSONObject statData) {
		_itemInfo.SetStat(statData);
	}
}
