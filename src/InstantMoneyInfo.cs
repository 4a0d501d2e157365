/*
 * Keeps one shared popup that shows an item icon and an amount with its unit near the mouse. pop
 * creates it on first use and shows it; when given an item it also fills it, places it beside the
 * cursor within ±360 vertically and fades it in. hide only deactivates it.
 */
using UnityEngine;

public class InstantMoneyInfo : MonoBehaviour {

	public UISprite _icon;
	public UILabel _desc;
	public UISprite _bg;

	private static InstantMoneyInfo _inst;

	public static InstantMoneyInfo pop(InvenItemInfo invenItem, string type, int value)
	{
		if(_inst == null)
		{
			GameObject inst = NGUIScene.AddChild("Prefabs/UI/etc/InstantMoneyInfo", false);
			_inst = inst.GetComponent<InstantMoneyInfo>();
		}

		_inst.gameObject.SetActive(true);
		
		if(invenItem != null){
			_inst.SetData(invenItem, type, value);
		
            Vector3 _pos = Vector3.zero;
            _pos = UI_Utill.GetMouseScreenPos();

			Vector3 localPos = _inst.transform.localPosition;
            
			// Opens toward the screen centre: to the right of the cursor in the left half and to
			// the left in the right half, pushed further out as the item's scale grows.
			if (_pos.x > 0.0f)
			{
				localPos.x = _pos.x - 190.0f - 65.0f*invenItem.transform.localScale.x;
			}
			else
			{
				localPos.x = _pos.x + 190.0f + 65.0f*invenItem.transform.localScale.x;
			}

			float _screenPos = 360.0f;
			float _height = _inst._bg.height/2;
			float _targetPosTop = _pos.y + _height;
			float _targetPosBottom = _pos.y - _height;

			_pos.y += _height;
			localPos.y = _pos.y;

			// Clamps using half the background height: with height 200 and mouse y 300, the top
			// edge 400 passes 360, so y becomes 360; at mouse y -300 it becomes -360 + 200 = -160.
			if (_targetPosTop > _screenPos)
			{
				localPos.y = _screenPos;
			}
			if (_targetPosBottom < -_screenPos)
			{
				localPos.y = -_screenPos + _height * 2.0f;
			}
			_inst.transform.localPosition = localPos;

			UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0.0f, 1.0f, null);
		}

		return _inst;
	
	}

	public void SetData(InvenItemInfo invenItem, string type,int value)
	{
		_icon.spriteName = invenItem._itemIcon.spriteName;
		_icon.atlas = invenItem._itemIcon.atlas;
	    _desc.text = value.ToString() + " " + GetUnit(type);
	}

    string GetUnit(string type)
    {
        switch (type.ToLower())
        {
            case "gold":
                return "Gold";
            case "crystal":
                return "Crystal";
            default:
                return string.Empty;
        }
    }

	public static void hide()
	{
		if(_inst != null) {
			_inst.gameObject.SetActive(false);
		}
	}
}
