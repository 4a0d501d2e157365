/*
 * Shows a modal message box from a prefab through Pop or CheckSamePop. SetData chooses the layout
 * from a type string. MT_OK centres the OK button and hides cancel. MT_NO_BTN hides both buttons
 * and fades the box out, then runs the OK callback. MT_OK_CANCEL keeps both buttons. Boxes with
 * buttons disable the joystick, and OnDestroy re-enables it. OK and Cancel close the box first,
 * then pass _transferData to their callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class popMsgBox : Panel
{
    public static string MT_OK             = "MT_OK";
    public static string MT_OK_CANCEL      = "MT_OK_CANCEL";
    public static string MT_NO_BTN         = "MT_NO_BTN";

	/// <summary>
	/// Returns the first box under the GUI root whose label text equals msg, or null if none
	/// matches.
	/// </summary>
	public static popMsgBox GetMsgBox(string msg) {
		List<popMsgBox> list = UI_Utill.GetComponentsRecursively<popMsgBox>(NGUIScene.guiRoot, false);
		for (int i = 0; i < list.Count; i++) {
			if (list[i]._msg.text == msg) {
				return list [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Counter appended to each popped box's object name, so the first box gets "0" and the next
	/// "1".
	/// </summary>
	private static int _nIndex = 0;
    private Action<object> _okFunc;
    private Action<object> _cancelFunc;

    public UILabel _msg;
    public UIWidget _iconBtnWidget;         // 보드위젯을 교체하는 새로운 버튼
    public UIWidget _btnWidget;     // 앞이 원래버튼
    public UISprite _sprBtnIcon;            // 버튼에 들어갈 이미지.
    public UISprite _sprMsgBg;
    public UIButton _btnOkIcon;
    public UIButton _btnOk;
    public UIButton _btnCancle;
    public GameObject _dimmed;

    public object _transferData;

    /// <summary>
    /// Points at the most recently awakened box and is cleared whenever any box is destroyed.
    /// </summary>
    public static popMsgBox g_Inst = null;

    void Awake()
    {
        g_Inst = this;

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackKey);

        _iconBtnWidget.gameObject.SetActive(false);
        _btnWidget.gameObject.SetActive(true);
    }

    void OnDestroy()
    {
        g_Inst = null;
        // Mirrors SetData: only boxes with buttons disabled the joystick, so only they re-enable
        // it.
        if(_type != MT_NO_BTN)
            PlayerControlManager.ActivateJoystick(true);

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackKey);
    }

    public override void Close()
    {
        NGUITools.Destroy(this.gameObject);
    }

    public void SetBoardSize(int nHeight)
    {
        _sprMsgBg.height=nHeight;
    }

    public void SetDimmedImg(bool isShow)
    {
        UISprite spr = _dimmed.GetComponent<UISprite>();
        UIButton btn = _dimmed.GetComponent<UIButton>();

        if (isShow)
        {
            UI_Utill.setTexture(spr, "MsgBox", "dimmed", true);
            btn.normalSprite = "dimmed";
        }
        else
        {
            UI_Utill.setTexture(spr, "MsgBox", "translucent", true);
            btn.normalSprite = "translucent";
        }
    }

    private string _type;
    public void SetData(string text, string type="MT_OK", Action<object> On_Ok=null, Action<object> On_Cancel=null)
    {
        if (type != MT_NO_BTN)
            PlayerControlManager.ActivateJoystick(false);
        _type = type;
        _msg.text = text;
        if (type == popMsgBox.MT_OK)
        {
            Vector3 pos = this._btnOk.gameObject.transform.localPosition;
            pos.x = 0;

            _btnOk.gameObject.transform.localPosition = pos;
            _btnCancle.gameObject.SetActive(false);
        }
        else if (type == popMsgBox.MT_NO_BTN)
        {
            Vector3 pos = this._msg.gameObject.transform.localPosition;
            pos.y = 20;
            _msg.gameObject.transform.localPosition = pos;

            _btnOk.gameObject.SetActive(false);
            _btnCancle.gameObject.SetActive(false);

            // Fades alpha from 1 to 0 over 2.6 s, then closes and runs the OK callback. Because
            // this runs later, it sees the _transferData that Pop sets after SetData.
            UI_Tweener.TweenAlpha(gameObject, 2.6f, 1f, 0f, ()=>{
                Close();
                if (_okFunc != null) _okFunc(this._transferData);
            });
        }

        // A null callback leaves any earlier one in place.
        if (On_Ok != null)
            _okFunc = On_Ok;

        if (On_Cancel != null)
            _cancelFunc = On_Cancel;
    }

    public void OnOK()
    {
        // The callback still runs after Close and receives _transferData.
        Close();
        if (_okFunc != null)
            _okFunc(this._transferData);
    }

    public void OnCancel()
    {
        Close();
        if (_cancelFunc != null)
            _cancelFunc(this._transferData);
    }

    public static popMsgBox CheckSamePop(string text, string type = "MT_OK", Action<object> On_Ok = null, Action<object> On_Cancel = null, object transferdata = null)
    {
        // Only the one box returned here is compared. If text and type both match, it is returned
        // as it is, keeping its old callbacks and data.
        popMsgBox existPop = UI_Utill.GetComponentFromRoot<popMsgBox>(false);
        if (existPop != null && existPop._msg.text == text && existPop._type == type)
        {
            return existPop;
        }

        return Pop(text, type, On_Ok, On_Cancel, transferdata);
    }

    public static popMsgBox Pop(string text, string type = "MT_OK", Action<object> On_Ok=null, Action<object> On_Cancel=null, object transferdata=null)
    {
		popMsgBox popBox;
        GameObject kWindow = NGUIScene.AddChild("Prefabs/UI/etc/popMsgBox", true);
        popBox = kWindow.GetComponent<popMsgBox>();
        popBox.SetData(text, type, On_Ok, On_Cancel);
        popBox.gameObject.name += _nIndex.ToString();
        popBox._transferData = transferdata;
        _nIndex++;
        return popBox;
    }

    // 버튼 전환형 메시지
    public void SetIconBtn(string txt1, string txt2, string iconAtlas, string iconTxtr)
    {
        // Swaps the standard button row for the icon row; the OK labels are the children named
        // "LabelFront" and "LabelBack".
        _iconBtnWidget.gameObject.SetActive(true);
        _btnWidget.gameObject.SetActive(false);
        UILabel frontLabel=UI_Utill.findGameObjectRecursively(_btnOkIcon.gameObject, "LabelFront").GetComponent<UILabel>();
        UILabel backLabel=UI_Utill.findGameObjectRecursively(_btnOkIcon.gameObject, "LabelBack").GetComponent<UILabel>();

        frontLabel.text = txt1;
        backLabel.text = txt2;

        UI_Utill.setTexture(_sprBtnIcon, iconAtlas, iconTxtr, true);
    }

    public void SetOkButtonLabel(string text)
    {
        UILabel lbl = UI_Utill.GetComponentRecursively<UILabel>(_btnOk.gameObject, false);
        lbl.text = text;
    }

    public void SetCancelButtonLabel(string text)
    {
        
        // Picks the cancel label by whichever button row is active, so call this after SetIconBtn
        // when the icon layout is used.
        if(_iconBtnWidget.gameObject.activeSelf)
        {
            UIButton iconBtn = UI_Utill.findGameObjectRecursively(_iconBtnWidget.gameObject, "btnCancelGreen").GetComponent<UIButton>();
            UILabel lbl = UI_Utill.GetComponentRecursively<UILabel>(iconBtn.gameObject, false);
            lbl.text = text;
        }
        else
        {
            UILabel lbl = UI_Utill.GetComponentRecursively<UILabel>(_btnCancle.gameObject, false);
            lbl.text = text;
        }
    }

    public void OnClickBackKey()
    {
        // The back key cancels only two-button boxes; MT_OK and MT_NO_BTN boxes ignore it.
        if(MT_OK_CANCEL == this._type)
            OnCancel();
    }
}
