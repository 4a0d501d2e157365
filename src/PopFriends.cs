/*
 * Friends popup. The static pop path asks the server for the friend list, fetches info for ids not
 * yet in PlayerFriends, adds those friends, and only then creates the popup prefab; a nonzero
 * result code at either step stops without opening it. Once open, tab 0 shows PlayerFriends and
 * tab 1 shows server recommendations, both loaded into a LimitScrollView that SetData creates on
 * first use and that fills rows through setDataFunc and orders them through SortFunc. The back key
 * closes the popup while it is enabled, and destroying it turns the joystick back on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopFriends : MonoBehaviour
{
    // view component
    public UIScrollView _scrollView;
    public UIGrid _scrollGridList;
    public UILabel _popupTitle;

    public UIPopupList _sortList;
    public UIToggle _sortToggle;

    private int _tabState = -1;

    private List<GameObject> _scrollItems = new List<GameObject>();
    List<Friend_Slot> _Friend_SlotList = new List<Friend_Slot>();
    /// <summary>
    /// Read by SortFunc to choose the direction of each sort.
    /// </summary>
    bool _sortAccend = true;
    /// <summary>
    /// Last sort key loaded, the sort label followed by the tab number; null until the first sort
    /// change.
    /// </summary>
    string _curSortType = null;
    /// <summary>
    /// Last recommendation reply, kept after its rows are built.
    /// </summary>
    JSONObject _recommendData = null;

    [HideInInspector]
    public Friend_Slot _selectedSlot = null;
    LimitScrollView _limitScroll = null;

    #region pop
    /// <summary>
    /// Opens nothing itself; the popup appears only after the replies below succeed.
    /// </summary>
    static public void pop()
    {
        ClientNet.webServer.REQ_FriendList(onListRecv);
    }

    static void onListRecv(int rcode, JSONObject data)
    {
        // Negative and other nonzero codes both end here, so the popup never opens.
        if (rcode < 0)
        {
            return;
        }
        else if (rcode != 0)
        {
            return;
        }

        // The request body is an object whose "data" field is the array of char ids still to
        // fetch, sent as its JSON text.
        JSONObject char_id_list = new JSONObject(JSONObject.Type.ARRAY);
        JSONObject recievedUserInfo = new JSONObject(JSONObject.Type.OBJECT);
        recievedUserInfo.AddField("data", char_id_list);

        // 받아온 친구리스트에서 Userdefault리스트 읽어오기
        JSONObject FriendList_Json = data["friend_list"];
        for (int i = 0; i < FriendList_Json.Count; ++i)
        {
            string friend_charid = FriendList_Json[i].str;
            // 중복 ID check
            if (PlayerFriends.GetFriend(friend_charid) == null)
            {
                // friend_list에 없는 유저정보가 있으면 요청 리스트에 추가
                char_id_list.Add(friend_charid);
            }
        }

        // When every id is already known, no second request is made and the popup opens at once.
        if (char_id_list.Count > 0)
        {
            // 요청할 유저정보가 있으면 보낸다
            ClientNet.webServer.REQ_OtherCharInfo(PlayerHeros.Player.Status.CHARID, "for_friendPop", recievedUserInfo.ToString(), OnFriendCharInfo);
        }
        else
        {
            popUI();
        }
    }

    /// <summary>
    /// Converts each entry of data["info"] to a UserDefault and adds it as a friend; "type" is only
    /// logged. The popup opens whether or not any users came back.
    /// </summary>
    static void OnFriendCharInfo(int rcode, JSONObject data)
    {
        TELSAVAN.Log("in OthercharInfo: " + rcode);
        if (rcode < 0)
        {
            return;
        }
        else if (rcode != 0)
        {
            return;
        }

        UserDefault ud = null;
        List<UserDefault> Users = new List<UserDefault>();

        string type = data["type"].str;
        TELSAVAN.Log("in OthercharInfo type : " + type);

        foreach (JSONObject obj in data["info"].list)
        {
            ud = PlayerHeros.JsonToUserDefault(obj);
            Users.Add(ud);
        }

        if (Users.Count == 0)
        {
            popUI();
        }
        else
        {
            for (int i = 0; i < Users.Count; ++i)
            {
                PlayerFriends.AddFriend(Users[i], true);
            }
            popUI();            
        }
    }

    static void popUI()
    {
        GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Friends/PopFriends", true);
    }
    #endregion pop

    void Start()
    {
        AnalyticsManager.Get().SendView("PopFriends", string.Empty);

        // 가상패드 끄기
        PlayerControlManager.ActivateJoystick(false);
        // 팝업 반짝 오픈
        UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0.0f, 1.0f);

        // Setting the tab here loads no rows itself; the sort list's first value, chosen as the list starts,
        // calls OnSortChange, which loads them.
        _tabState = 0;
    }

    void OnEnable()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

    void OnDisable()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

    void OnDestroy()
    {
        // 가상패드 켜주고
        PlayerControlManager.ActivateJoystick(true);
        // 동행자 제거
        TemporaryPlayerMgr.ClearTmpChildPlayer(null);

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

    #region sort
    /// <summary>
    /// Closes the sort dropdown, then reloads only when the sort label or tab differs from the last
    /// load; e.g. the same label on tab 1 twice gives the same key and the second call returns.
    /// </summary>
    public void OnSortChange()
    {
        TELSAVAN.Log("OnSortChange");
        _sortToggle.value = false;
        // Appending the int tab number makes one key per label and tab pair.
        string curSortType = _sortList.value + _tabState;
        if (_curSortType == curSortType)
        {
            return;
        }
        _curSortType = curSortType;
        SetData();
    }

    public void OnSortClick()
    {
        TELSAVAN.Log("OnSortClick");
        _sortToggle.value = true;

        AudioLive.PlayClip("UI_Dropbar", true);
    }
    #endregion sort

    /// <summary>
    /// Finds the first row whose info, as a UserDefault or a CHero, has the actor's char id,
    /// removes it and relays the list out. The title is refreshed even when nothing matched, so the
    /// friend count stays current.
    /// </summary>
    public void removeSlot(CActor actor)
    {
        for (int i = 0; i < _limitScroll._SlotList.Count; ++i)
        {
            LimitDragSlot slot = _limitScroll._SlotList[i];
            // && binds tighter than ||, so each type test is paired with its own id comparison.
            if (slot._info is UserDefault && (slot._info as UserDefault).CharId == actor.Status.CHARID ||
                slot._info is CHero && (slot._info as CHero).Status.CHARID == actor.Status.CHARID)
            {
                _limitScroll.removeSlot(slot, slot._info);
                _limitScroll.Reposition();
                break;
            }
        }
        setTitle();
    }

    void setTitle()
    {
        if (_tabState == 0)
        {
            // 내 친구
            _popupTitle.text = LocalizeManager.Translate("내 친구") + "(" + PlayerFriends.FriendList.Count + " / " + (PlayerHeros.MaxFriend) + ")";
        }
        else if (_tabState == 1)
        {
            // 추천 친구
            _popupTitle.text = LocalizeManager.Translate("추천친구");
        }
    }

    /// <summary>
    /// Clears the old rows, copies the current friend list into the scroll's info list and sorts it
    /// before SetData builds rows, so they appear in sort order.
    /// </summary>
    void SetMyFriend()
    {
        _limitScroll.removeSlot(null, null);
        _limitScroll.Reposition();

        _limitScroll._InfoList.Clear();
        for (int i = 0; i < PlayerFriends.FriendList.Count; ++i)
        {
            _limitScroll._InfoList.Add(PlayerFriends.FriendList[i]);
        }
        _limitScroll.SortInfoList();
        _limitScroll.SetData();

        setTitle();
    }

    void SetRecommend()
    {
        ClientNet.webServer.REQ_FriendRecommend("Friend", OnRecvFriendRecommend);
    }

    /// <summary>
    /// Drops the reply when it failed or the user left the recommendation tab while it was pending;
    /// otherwise rebuilds the rows from "recommend_list" the same way SetMyFriend does.
    /// </summary>
    void OnRecvFriendRecommend(int rcode, JSONObject data)
    {
        if (rcode < 0)
        {
            return;
        }
        else if (rcode != 0 || _tabState != 1)
        {
            return;
        }
        _limitScroll.removeSlot(null, null);
        _limitScroll.Reposition();

        _recommendData = data;
        JSONObject friendlist = _recommendData["recommend_list"];

        _limitScroll._InfoList.Clear();
        for (int i = 0; i < friendlist.Count; ++i)
        {
            UserDefault ud = PlayerHeros.JsonToUserDefault(friendlist[i]);
            _limitScroll._InfoList.Add(ud);
        }
        _limitScroll.SortInfoList();
        _limitScroll.SetData();

        setTitle();
    }

    #region slot cursor
    /// <summary>
    /// Keeps at most one row highlighted; choosing the current row again does nothing.
    /// </summary>
    public void SetSelected(Friend_Slot slot)
    {
        if (_selectedSlot == slot)
        {
            return;
        }
        if (_selectedSlot != null)
        {
            _selectedSlot.setSelect(false);
        }

        _selectedSlot = slot;
        _selectedSlot.setSelect(true);
    }
    #endregion slot cursor

    #region tab
    public void OnClickMyFriend()
    {
        AudioLive.PlayClip("U_tab", true);

        if (_tabState != 0)
        {
            _tabState = 0;
            SetData();
        }
    }

    public void OnClickRecommend()
    {
        AudioLive.PlayClip("U_tab", true);

        if (_tabState != 1)
        {
            _tabState = 1;
            SetData();
        }
    }
    #endregion tab

    #region Button Event
    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        // With no NPC conversation the popup closes at once; otherwise it closes behind a fade to
        // black and the NPC dialog, if one is found, is sent back to the lobby.
        if (PlayerHeros.Player.talkNPC == null)
        {
            NGUITools.Destroy(gameObject);
        }
        else
        {
            AutoFade.StartFade(Color.black, () =>
            {
                NGUITools.Destroy(gameObject);
                NPCDialogBox dialogBox = UI_Utill.GetComponentFromRoot<NPCDialogBox>(false);
                if (dialogBox != null)
                {
                    dialogBox.On_CloseToLobby();
                }
            });
        }
    }
    #endregion Button Event

    #region data
    /// <summary>
    /// Orders two CActor or two UserDefault entries by the chosen sort label, compared against
    /// translated labels so localized choices match. For level, _sortAccend true puts the higher
    /// level first, e.g. 10 before 7, with ties by name. For play time, true puts the smaller
    /// LastConnectSec first, ties by name; otherwise names compare. Mixed or other types count as
    /// equal.
    /// </summary>
    int SortFunc(object al, object bl)
    {
        CActor a = al as CActor;
        CActor b = bl as CActor;

        if (a != null && b != null)
        {
            if (_sortList.value == LocalizeManager.Translate("레벨순"))
            {
                if (a.Status.LV == b.Status.LV)
                {
                    return a.Status.NAME.CompareTo(b.Status.NAME);
                }

                if (_sortAccend)
                {
                    return b.Status.LV.CompareTo(a.Status.LV);
                }
                else
                {
                    return a.Status.LV.CompareTo(b.Status.LV);
                }
            }
            else if (_sortList.value == LocalizeManager.Translate("플레이순"))
            {
                if (a.Status.LastConnectSec == b.Status.LastConnectSec)
                {
                    return a.Status.NAME.CompareTo(b.Status.NAME);
                }

                if (_sortAccend)
                {
                    return a.Status.LastConnectSec.CompareTo(b.Status.LastConnectSec);
                }
                else
                {
                    return b.Status.LastConnectSec.CompareTo(a.Status.LastConnectSec);
                }
            }
            else
            {
                if (_sortAccend)
                {
                    return a.Status.NAME.CompareTo(b.Status.NAME);
                }
                else
                {
                    return b.Status.NAME.CompareTo(a.Status.NAME);
                }
            }
        }
        else
        {
            UserDefault ua = al as UserDefault;
            UserDefault ub = bl as UserDefault;
            if (ua != null && ub != null)
            {
                if (_sortList.value == LocalizeManager.Translate("레벨순"))
                {
                    if (ua.Lv == ub.Lv)
                    {
                        return ua.Name.CompareTo(ub.Name);
                    }

                    if (_sortAccend)
                    {
                        return ub.Lv.CompareTo(ua.Lv);
                    }
                    else
                    {
                        return ua.Lv.CompareTo(ub.Lv);
                    }
                }
                else if (_sortList.value == LocalizeManager.Translate("플레이순"))
                {
                    if (ua.LastConnectSec == ub.LastConnectSec)
                    {
                        return ua.Name.CompareTo(ub.Name);
                    }

                    if (_sortAccend)
                    {
                        return ua.LastConnectSec.CompareTo(ub.LastConnectSec);
                    }
                    else
                    {
                        return ub.LastConnectSec.CompareTo(ua.LastConnectSec);
                    }
                }
                else
                {
                    if (_sortAccend)
                    {
                        return ua.Name.CompareTo(ub.Name);
                    }
                    else
                    {
                        return ub.Name.CompareTo(ua.Name);
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Fills a row for the info's type, with "myFriends" on tab 0 and "invite" on tab 1; with any
    /// other tab the row is left unfilled.
    /// </summary>
    void setDataFunc(LimitDragSlot slot, object info, int index)
    {
        Friend_Slot comp = slot.gameObject.GetComponent<Friend_Slot>();
        if (info is CActor)
        {
            if (_tabState == 0)
            {
                comp.setData(info as CActor, "myFriends");
            }
            else if (_tabState == 1)
            {
                comp.setData(info as CActor, "invite");
            }
        }
        else
        {
            if (_tabState == 0)
            {
                comp.setData(info as UserDefault, "myFriends");
            }
            else if (_tabState == 1)
            {
                comp.setData(info as UserDefault, "invite");
            }
        }
    }

    void sortDataFunc(List<object> slots)
    {
        slots.Sort(SortFunc);
    }

    public void SetData()
    {
        if (_limitScroll == null)
        {
            _limitScroll = gameObject.AddComponent<LimitScrollView>();
            // Created once per popup; later calls reuse it with the same slot prefab, fill
            // callback and sort hook.
            _limitScroll.Init("Prefabs/UI/lobby/Friends/FriendSlot", _scrollView, setDataFunc);
            _limitScroll._sortFunc = sortDataFunc;
        }

        // Tab 0 loads at once from local friends; tab 1 waits for the server reply.
        if (_tabState == 0)
        {
            SetMyFriend();
        }
        else if (_tabState == 1)
        {
            SetRecommend();
        }
    }
    #endregion data
}
