/*
 * A MonoBehaviour row in the friends popup shows one player, from either a CActor or a
 * UserDefault, and turns its button clicks into friend requests, deletions or a character-info
 * view. Gift, Go and Invite first mark this row through the PopFriends component found from the UI
 * root, and successful server replies remove the row from that same popup. Both setData overloads
 * pick which buttons appear from the type argument. The getters read the actor first and the user
 * data second, so they still answer when only one of the two is filled. Every network request
 * sends the actor's CHARID, so _actor must be set before any of them runs.
 */
using UnityEngine;

public class Friend_Slot : MonoBehaviour
{
    public UILabel _level;
    public UILabel _title;
    public UILabel _lblLastConnect;

    public UserIcon _userIcon;

    public UISprite _sprSlotSelect;
    public UISprite _sprAttIcon;

    public UIButton _btnGift;
    public UIButton _btnGo;
    public UIButton _btnGo2;
    public UIButton _btnDel;
    public UIButton _btnInvite;

    /// <summary>
    /// Set only by the UserDefault overload; the getters fall back to it when _actor is null.
    /// </summary>
    private UserDefault _userInfo;
    [HideInInspector]
    public CActor _actor;

    void Start()
    {
    }

    void OnDestroy()
    {
    }

    public void onClick()
    {
        // The popup is looked up on every click rather than cached, and this slot is handed to its
        // SetSelected.
        PopFriends pop = UI_Utill.GetComponentFromRoot<PopFriends>(false);
        pop.SetSelected(this);
    }

    public void OnClickGift()
    {
        onClick();
    }

    public void OnClickGo()
    {
        onClick();
        // Opens the character info for this row's actor, then deactivates the friends popup's game
        // object instead of destroying it.
        PopCharInfo.pop(_actor);
        PopFriends pop = UI_Utill.GetComponentFromRoot<PopFriends>(false);
        pop.gameObject.SetActive(false);
    }

    public void OnClickInvite()
    {
        onClick();
        // Both overloads set the actor (the user-data one through OnActor), so its id serves
        // every row.
        ClientNet.webServer.REQ_FriendRequest(_actor.Status.CHARID, On_AddFriend);
    }

    private void On_AddFriend(int rcode, JSONObject data)
    {
        // Only result code 0 is handled; any other code shows no message and leaves the row in
        // place.
        switch (rcode)
        {
            case 0:
                {
                    popMsgBox.Pop(LocalizeManager.Translate("친구 신청을 완료했습니다"), "MT_OK", null, null, null);
                    PopFriends pop = UI_Utill.GetComponentFromRoot<PopFriends>(false);
                    // After a request is sent, the row is removed from the popup's list.
                    pop.removeSlot(_actor);
                    break;
                }
        }
    }

    public void OnClickDel()
    {
        // OnClickDelOk is passed as the message box callback, and the delete request is sent only
        // from there.
        popMsgBox.Pop(LocalizeManager.Translate("친구를 삭제 하겠습니까?"), popMsgBox.MT_OK_CANCEL, OnClickDelOk, null, null);
    }

    void OnClickDelOk(object data)
    {
        ClientNet.webServer.REQ_FriendDel(_actor.Status.CHARID, OnRecvDel);
    }

    void OnRecvDel(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            // Removes the friend from the local PlayerFriends list first, then removes the row
            // only if the popup is still found.
            PlayerFriends.DelFriend(_actor.Status.CHARID);
            PopFriends pop = UI_Utill.GetComponentFromRoot<PopFriends>(false);
            if (pop != null)
                pop.removeSlot(_actor);
        }
    }

    public void setSelect(bool isSelect)
    {
        _sprSlotSelect.gameObject.SetActive(isSelect);
    }

    /// <summary>
    /// Fills the row from an actor: name, level, icon, last-connect text and class symbol. A type
    /// of "invite" swaps the gift button for the invite button.
    /// </summary>
    public void setData(CActor actor, string type)
    {
        _actor = actor;
        setSelect(false);
        _title.text = actor.name;
        _level.text = "Lv." + _actor.Status.LV;
        _userIcon.SetData(actor, this.gameObject);

        setSec(_actor.Status.LastConnectSec);
        string tex = UI_Utill.getAttrTextureName(_actor, "rune2");
        UI_Utill.setTexture(_sprAttIcon, "iconRune", UI_Utill.getClassSymbolTexture(_actor.Status.CLASS), true);

        if (type == "invite")
        {
            _btnGift.gameObject.SetActive(false);
            _btnInvite.gameObject.SetActive(true);
        }
        else
        {
            _btnGift.gameObject.SetActive(true);
            _btnInvite.gameObject.SetActive(false);
        }

        _btnGift.gameObject.SetActive(false);
    }

    void setSec(int totalSec)
    {
        // Anything under a minute counts as one minute. For example, 30 s becomes 60 s, which
        // gives 1 minute. 5400 s gives 90 min, which is hour 1 and min 30, so the hour-and-minute
        // text is used. 90000 s gives 1500 min, which is hour 25 and day 1, so the day text is
        // used.
        if (totalSec < 60) totalSec = 60;
        int totalMin = totalSec / 60;

        int hour = totalMin / 60;
        int min = totalMin % 60;
        int day = hour / 24;
        if (day > 0)
        {
            _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}일전", day);
        }
        else if (hour == 0)
        {
            _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}분전", min);
        }
        else
        {
            _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}시간 {1}분전", hour, min);
        }
    }

    /// <summary>
    /// Fills the row from user data. Here _actor is set only when the icon calls back into OnActor.
    /// In invite mode the delete button is hidden; otherwise it is shown.
    /// </summary>
    public void setData(UserDefault userInfo, string type)
    {
        _userInfo = userInfo;
        setSelect(false);
        _title.text = userInfo.Name;
        _level.text = "Lv." + userInfo.Lv;
        _userIcon.SetData(userInfo, this.gameObject, OnActor);
        UI_Utill.setTexture(_sprAttIcon, "CreateAtlas", UI_Utill.getClassSymbolTexture(_actor.Status.CLASS), true);
        setSec(userInfo.LastConnectSec);
        if (type == "invite")
        {
            _btnGift.gameObject.SetActive(false);
            _btnInvite.gameObject.SetActive(true);
            _btnDel.gameObject.SetActive(false);
        }
        else
        {
            _btnGift.gameObject.SetActive(true);
            _btnInvite.gameObject.SetActive(false);
            _btnDel.gameObject.SetActive(true);
        }
        _btnGift.gameObject.SetActive(false);
    }

    public void OnActor(CActor actor)
    {
        _actor = actor;
    }

    public int getLevel()
    {
        // Actor data takes precedence over user data; returns 0 when neither is set.
        if (_actor != null)
        {
            return _actor.Status.LV;
        }

        if (_userInfo != null)
        {
            return _userInfo.Lv;
        }

        return 0;
    }

    public int getLastPlaySec()
    {
        // Same precedence as getLevel; returns 0 seconds when neither is set.
        if (_actor != null)
        {
            return _actor.Status.LastConnectSec;
        }

        if (_userInfo != null)
        {
            return _userInfo.LastConnectSec;
        }

        return 0;
    }

    public string getName()
    {
        // Same precedence as getLevel; returns an empty string when neither is set.
        if (_actor != null)
        {
            return _actor.Status.NAME;
        }

        if (_userInfo != null)
        {
            return _userInfo.Name;
        }

        return string.Empty;
    }

}
