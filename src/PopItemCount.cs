/*
 * Lets the player pick how many of one inventory item to act on, between 1 and the item's stack
 * count, and shows a label with that count times the item's sell price. Pop instantiates the
 * prefab and calls SetData. OnPlus and OnMinus change the count, which is stored on the item icon
 * rather than in a field here. OnOK, OnCancel or the back key destroys the popup and passes the
 * chosen count to the matching callback.
 */
using UnityEngine;

public class PopItemCount : Panel
{       
    System.Action<int> _okFunc;
    System.Action<int> _cancelFunc;
    public InvenItemInfo _itemIcon;
    public UILabel _msg;
    string _text;
    InvenItem _item;

    /// <summary>
    /// Each call instantiates a new popup; nothing here checks for one already open.
    /// </summary>
    public static PopItemCount Pop(string text, InvenItem item, System.Action<int> On_Ok=null, System.Action<int> On_Cancel=null, object transferdata=null)
    {
        PopItemCount ret;
        var childObj = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemCount", true);
        ret = childObj.GetComponent<PopItemCount>();

        ret.SetData(text, item, On_Ok, On_Cancel);

        return ret;
    }

    void Awake()
    {
        // Joystick input stays off while the popup exists and the back key routes to OnCancel;
        // OnDestroy reverses both.
        PlayerControlManager.ActivateJoystick(false);
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnCancel);
    }

    void OnDestroy()
    {
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnCancel);
    }

    public void SetData(string text, InvenItem item, System.Action<int> On_Ok = null, System.Action<int> On_Cancel = null)
    {
        _text = text;
        _item = item;

        _itemIcon.SetData(item, gameObject, "icon");
        _itemIcon.setCount(1);
        _itemIcon.setBottomString("+" + 1);

        SetMsg();

        if (On_Ok != null)
        {
            _okFunc = On_Ok;
        }
        if (On_Cancel != null)
        {
            _cancelFunc = On_Cancel;
        }
    }

    public void OnOK()
    {
        NGUITools.Destroy(gameObject);

        if(_okFunc != null)
        {
            // The count is read from the icon after destruction is requested; Unity removes the
            // object at the end of the frame.
            _okFunc(_itemIcon.getCount());
        }
    }
    public void OnCancel()
    {
        NGUITools.Destroy(gameObject);

        if (_cancelFunc != null)
        {
            _cancelFunc(_itemIcon.getCount());
        }
    }

    void SetMsg()
    {
        // With SellPrice 50 and a count of 3 the label reads the text followed by " : 150".
        _msg.text = _text + " : " + _itemIcon.getCount() * _item.SellPrice;
    }
    public void OnPlus()
    {
        int count = _itemIcon.getCount() + 1;

        // Stops at the stack size: with Count 5, pressing plus at 5 leaves the count and label
        // unchanged.
        if (count > _item.Count)
        {
            return;
        }
        _itemIcon.setCount(count);
        _itemIcon.setBottomString("+" + count);

        SetMsg();

    }

    public void OnMinus()
    {
        int count = _itemIcon.getCount() - 1;

        if (count < 1)
        {
            
            return;
        }
        _itemIcon.setCount(count);
        _itemIcon.setBottomString("+" + count);

        SetMsg();
    }
}
