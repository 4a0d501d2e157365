/*
 * A two-button message popup whose OK and Cancel handlers destroy the popup and then run callbacks
 * stored by Pop through SetData. Awake subscribes the back key to the cancel path and OnDestroy
 * removes it, so each popup listens only while it exists.
 */
using UnityEngine;
using System;

public class popCompMsgBox : Panel
{
    public Action       _okFunc;
    public Action       _cancelFunc;

    public UILabel      _lblTitle;
    public UILabel      _lblMsg1;
    public UILabel      _lblMsg2;
    public UILabel      _lblPayType;
    public UILabel      _lblPayCount;
    public UISprite     _sprPayIcon;
    public UILabel      _lblOkBtn;
    public UISprite     _sprMsgBg;
    public GameObject   _dimmed;

    //-----------------------------------------------------------------------
    public static popCompMsgBox Pop(Action On_Ok = null, Action On_Cancel = null)
    {
        popCompMsgBox   ret;
        GameObject      obj = NGUIScene.AddChild("Prefabs/UI/etc/popCompMsgBox", true);
        ret                 = obj.GetComponent<popCompMsgBox>();
        ret.SetData(On_Ok, On_Cancel);
        return ret;
    }

    //-----------------------------------------------------------------------
    void    Awake()
    {
        // The back key goes through OnCancel, so it runs the cancel callback as well as closing.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup,
            OnClickBackKey);
    }

    void    OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup,
            OnClickBackKey);
    }

    public void OnClickBackKey()
    {
        OnCancel();
    }

    //-----------------------------------------------------------------------
    public override void Close()
    {
        NGUITools.Destroy(gameObject);
    }

    public void SetBoardSize(int nHeight)
    {
        // Sets the background sprite height in pixels.
        _sprMsgBg.height    = nHeight;       
    }


    //-----------------------------------------------------------------------
    public void SetData(Action On_Ok = null, Action On_Cancel = null)
    {
        // Null arguments keep whatever callback is already stored rather than clearing it.
        if (On_Ok != null) { _okFunc    = On_Ok; }
        if (On_Cancel != null) { _cancelFunc  = On_Cancel; }
    }

    //-----------------------------------------------------------------------
    public void OnOK()
    {
        // The popup is closed before the callback runs, and the callback runs even though the
        // close has been requested.
        Close();

        if (_okFunc != null) { _okFunc(); }
    }

    //-----------------------------------------------------------------------
    public void OnCancel()
    {
        Close();

        if (_cancelFunc != null) { _cancelFunc(); }
    }
}
