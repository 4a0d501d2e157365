/*
 * Shows a payment confirmation popup with public labels for the caller to fill. OK and Cancel
 * close it first, then run their callbacks. The back key always cancels.
 */
using UnityEngine;
using System;

public class popPayMsgBox : Panel
{
    public System.Action _okFunc;
    public System.Action _cancelFunc;
    public UILabel _lblTitle;
    public UILabel _lblMsg1;
    public UILabel _lblMsg2;
    public UILabel _lblPayType;
    public UILabel _lblPayCount;
    public UILabel _lblOkBtn;
    public UISprite _sprMsgBg;
    public GameObject _dimmed;

    /// <summary>
    /// Instantiates the prefab and returns it; callbacks are attached afterwards with SetData or
    /// the public fields.
    /// </summary>
    public static popPayMsgBox Pop(Action On_Ok = null, Action On_Cancel = null)
    {
        popPayMsgBox popBox;
        GameObject kWindow = NGUIScene.AddChild("Prefabs/UI/etc/popPayMsgBox", true);
        popBox = kWindow.GetComponent<popPayMsgBox>();

        return popBox;
    }

    void Awake()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackKey);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackKey);
    }

    public override void Close()
    {
        NGUITools.Destroy(this.gameObject);
    }

    public void SetBoardSize(int nHeight)
    {
        _sprMsgBg.height = nHeight;
    }

    public void SetData(Action On_Ok = null, Action On_Cancel = null)
    {
        // Null arguments keep the callbacks already set.
        if (On_Ok != null)
            _okFunc = On_Ok;

        if (On_Cancel != null)
            _cancelFunc = On_Cancel;
    }

    public void OnOK()
    {
        Close();
        if (_okFunc != null)
            _okFunc();
    }

    public void OnCancel()
    {
        Close();
        if (_cancelFunc != null)
            _cancelFunc();
    }

    public void OnClickBackKey()
    {
        OnCancel();
    }
}
