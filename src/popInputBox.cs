/*
 * A text-entry popup: Pop creates it from a prefab and sets the message, starting value and
 * callbacks. OK strips symbols from the input, closes, then passes the text to the OK callback;
 * Cancel and the back key close and run the cancel callback.
 */
using UnityEngine;
using System;

public class popInputBox : Panel
{
    /// <summary>
    /// Gets the cleaned input text; left null if Pop was given none.
    /// </summary>
    private Action<string>  _okFunc;
    private Action       _cancelFunc;

    public UILabel      _msg;
    public UIButton     _btnOk;
    public UIButton     _btnCancle;
    public UIInput      _uiInput;

    //-----------------------------------------------------------------------
    void Awake()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup,
            OnCancel);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup,
            OnCancel);
    }

    //-----------------------------------------------------------------------
    public override void Close()
    {
        NGUITools.Destroy(gameObject);
    }

    //-----------------------------------------------------------------------
    public void SetData(string text, string startingValue, Action<string> On_Ok, Action On_Cancel = null)
    {
        _msg.text       = text;
        // Prefills the field so the user edits an existing value.
        _uiInput.value  = startingValue;

        // A null argument keeps any callback already stored.
        if (On_Ok != null) { _okFunc    = On_Ok; }
        if (On_Cancel != null) { _cancelFunc  = On_Cancel; }
    }

    //-----------------------------------------------------------------------
    public void OnOK()
    {
        // The value is read and stripped of NGUI markup symbols before Close, so the callback gets
        // plain text.
        string inputValue   = NGUIText.StripSymbols(_uiInput.value);

        Close();

        if (_okFunc != null) { _okFunc(inputValue); }
    }

    public void OnCancel()
    {
        // The back key reaches here as well through the Awake subscription.
        Close();

        if (_cancelFunc != null) { _cancelFunc(); }
    }

    //-----------------------------------------------------------------------
    public static popInputBox Pop(string text, string startingValue, Action<string> On_Ok, Action On_Cancel = null)
    {
        GameObject      obj = NGUIScene.AddChild("Prefabs/UI/etc/popInputBox", true);
        popInputBox     ret = obj.GetComponent<popInputBox>();
        ret.SetData(text, startingValue, On_Ok, On_Cancel);
        return ret;
    }
}
