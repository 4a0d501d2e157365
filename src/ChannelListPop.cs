/*
 * Shows the channel-server list as a popup and lets the player move to another channel. The static
 * pop checks lobby entry and requests the list, and RecvList builds the popup from the response.
 * setData then fills the grid one slot every 0.2 seconds, with setChannelSlot calling itself
 * through DelayedCall. ChannelSlot clicks feed SetSelected. OnClickChange asks for confirmation,
 * and RecvChannelChange records the new channel name, re-enters the lobby with the returned
 * players and destroys the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChannelListPop : MonoBehaviour
{
    public UIGrid _scrollGridList;
    public UILabel _lblCurState;
    public UILabel _lblSelected;

    /// <summary>
    /// Slots created so far, in response order; its Count is both the index of the next slot and
    /// the stop condition of the fill chain.
    /// </summary>
    List<ChannelSlot> _ChannelSlotList = new List<ChannelSlot>();
    private ChannelSlot _selectedSlot;
    private JSONObject _recvData;
    /// <summary>
    /// Set by OnClickClose so that a delayed setChannelSlot call that is still pending adds no more
    /// slots.
    /// </summary>
    private bool isClickClose;

    public static void pop()
    {
        // Without a finished lobby entry no list is requested and only a message box is shown.
        if(!ClientNet.webSocket.LobbyIsCompleteEntry)
        {
            string msg = LocalizeManager.Translate("채널서버에 정상적으로 접속되지 않았습니다. 다시 시작해주세요.");
            popMsgBox.Pop(msg, popMsgBox.MT_NO_BTN, null);
            return;
        }

        ClientNet.webSocket.REQ_ChannelList(RecvList);
    }

    private static void RecvList(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            GameObject prefab = NGUIScene.AddChild("Prefabs/UI/Option/ChannelListPop", false);
            ChannelListPop ui = prefab.GetComponent<ChannelListPop>();

            ui.setData(data);
        }
        else
        {
            string error = "rcode : " + rcode.ToString();
            // A nonzero rcode shows the code in an OK box, plus the server message field when
            // present, and no popup is created.
            if (data != null && data.HasField("message"))
                error = error + "   " + data["message"].str;
            popMsgBox.Pop(error, popMsgBox.MT_OK, null);
        }
    }

    
    void Start()
    {
        // The joystick stays off while the popup is open and OnDestroy turns it back on; the
        // back-key subscription is paired the same way, so both pairs must stay together.
        PlayerControlManager.ActivateJoystick(false);

        UI_Tweener.TweenAlpha(this.gameObject, .7f, 0f, 1f);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
        PlayerControlManager.ActivateJoystick(true);
    }

    public void OnClickChange()
    {
        if(WebSocket.channelName == _selectedSlot._info["channel"].str)
        {
            string msg = LocalizeManager.Translate("현재 채널입니다.");
            popMsgBox.Pop(msg, popMsgBox.MT_NO_BTN, null);
            return;
        }

        string popmsg = LocalizeManager.Translate("{0} 채널로 이동 하시겠습니까?", _selectedSlot._info["channel"].str);

        System.Action<object> okCallBack = (obj) =>
        {
            WaitPrgs.show(true);
            // 채널로 이동.
            ClientNet.webSocket.REQ_ChannelChange(_selectedSlot._info["channel"].str, RecvChannelChange);
        };

        popMsgBox.Pop(popmsg, popMsgBox.MT_OK_CANCEL, okCallBack);
    }

    private void RecvChannelChange(int rcode, JSONObject data)
    {
        WaitPrgs.hide();

        // With no data or no lobby manager the popup is left open. Otherwise it is destroyed
        // whatever the rcode, and channelName changes only on success.
        if (data == null || !LobbyManager.Get())
            return;

        if (rcode == 0)
        {
            WebSocket.channelName = _selectedSlot._info["channel"].str;

            // 채널로 이동.
            LobbyManager.Get().On_Entry(data["plrs"]);       
        }

        Destroy(this.gameObject);
    }


    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        isClickClose = true;
        NGUITools.Destroy(this.gameObject);
    }

    public void SetSelected(ChannelSlot slot)
    {
        if(_selectedSlot == slot)
            return;

        if (_selectedSlot != null)
            _selectedSlot.setSelect(false);

        _selectedSlot = slot;
        _selectedSlot.setSelect(true);

        _lblSelected.text = _selectedSlot._title.text;
    }

    public void setData(JSONObject data)
    {
        _recvData = data["channels"];

        setChannelSlot(0);
    }

    void setChannelSlot(int index)
    {
        if(isClickClose)
            return;
        
        GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Option/ChannelSlot", typeof(GameObject));
        prefab = NGUITools.AddChild(_scrollGridList.gameObject, prefab);

        ChannelSlot _slot = prefab.GetComponent<ChannelSlot>();
        _slot.setData(_recvData[index]);
        _ChannelSlotList.Add(_slot);

        // Only the first slot created is selected automatically, so a selection exists before the
        // player taps anything.
        if(_ChannelSlotList.Count == 1)
        {
            SetSelected(_slot);
        }

        // The slot matching the current channel name gets the alternate sprite for its button
        // normal state and its sprite, and its title goes into the current-location label.
        if(WebSocket.channelName == _recvData[index]["channel"].str)
        {
            _lblCurState.text = LocalizeManager.Format("{0} : {1}", "현재 위치", _slot._title.text);

            UISprite sp = _slot.GetComponent<UISprite>();
            UIButton btn = _slot.GetComponent<UIButton>();
            
            btn.normalSprite = "option_list02";

            UI_Utill.setTexture(sp, string.Empty, "option_list02", true);
        }


        _scrollGridList.Reposition();

        // Stops once every entry has a slot; with 3 channels, for example, the calls run for
        // indices 0, 1 and 2 at 0.2-second intervals.
        if(_recvData.Count == _ChannelSlotList.Count)
        {
            return;
        }

        DelayedCall.delayCall<int>(base.gameObject, 0.2f, setChannelSlot, index + 1);
    }
}
