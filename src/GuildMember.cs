/*
 * Guild panel with two tabs: tab 0 lists guild members, tab 1 lists join requests fetched from the
 * server. Both tabs fill one grid with clones of a hidden template, tracked in _scrollObjs so they
 * can be destroyed before a rebuild or removed one at a time. _tabState records the tab shown; the
 * toggles and setData change it, and the request reply is ignored if the tab changed while it was
 * pending.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildMember : MonoBehaviour
{
    public UILabel _lblGuildName;
    public UILabel _lblPopulation;

    // view component
    public UIScrollView _scrollView;
    public UIGrid _scrollGridList;

    public MemberSlot _memberSlotTemplate;

    /// <summary>
    /// -1 until a tab is chosen, 0 for members, 1 for join requests.
    /// </summary>
    private int _tabState = -1;
    private List<GameObject> _scrollObjs = new List<GameObject>();

    private MemberSlot _selectedSlot = null;

    // Use this for initialization
    void Start()
    {
        UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0.0f, 1.0f);
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// With no argument every tracked row is destroyed and the list is cleared after the loop,
    /// since clearing inside it would end the loop early. With a slot, the first row whose request
    /// or member char_id matches it is removed and the loop stops, so removing from the list while
    /// iterating is harmless; the grid is then relaid out after a delay.
    /// </summary>
    public void removeSlot(MemberSlot remSlot = null)
    {
        for (int i = 0; i < _scrollObjs.Count; ++i)
        {
            if (remSlot != null)
            {
                MemberSlot comp = _scrollObjs[i].GetComponent<MemberSlot>();
                if (comp != null)
                {
                    if (comp._requestUserInfo != null && remSlot._requestUserInfo != null &&
                        comp._requestUserInfo.char_id == remSlot._requestUserInfo.char_id)
                    {
                        _scrollObjs.Remove(_scrollObjs[i]);
                        Destroy(comp.gameObject);
                        break;
                    }

                    if (comp._userInfo != null && remSlot._userInfo != null &&
                        comp._userInfo.char_id == remSlot._userInfo.char_id)
                    {
                        _scrollObjs.Remove(_scrollObjs[i]);
                        Destroy(comp.gameObject);
                        break;
                    }
                }
            }
            else
            {
                Destroy(_scrollObjs[i]);
            }
        }

        if (remSlot != null)
        {
            DelayedCall.delayCall(this.gameObject, 0.01f, _scrollGridList.Reposition);
        }
        else
        {
            _scrollObjs.Clear();
        }
    }

    void SetGuildMember()
    {
        removeSlot();

        // 슬롯 복사하기 전에 숨겨놔야한다
        _memberSlotTemplate.gameObject.SetActive(false);
        _memberSlotTemplate.transform.parent = this.transform;

        // Puts the entry whose char_id equals the guild info's char_id first, then the rest by
        // point, lowest first; e.g. points 30, 10, 20 become 10, 20, 30 after it.
        GuildManager.guild_people_list.Sort(
            delegate(GuildMemberInfo a, GuildMemberInfo b) 
            {
                if (a.char_id == b.char_id)
                {
                    return 0;
                }
                else if (a.char_id == GuildManager._myGuildInfo.char_id)
                {
                    return -1;
                }
                else if (b.char_id == GuildManager._myGuildInfo.char_id)
                {
                    return 1;
                }
                else
                {
                    return a.point.CompareTo(b.point);
                }
            });
        
        for (int i = 0; i < GuildManager.guild_people_list.Count; ++i)
        {
            GuildMemberInfo info = GuildManager.guild_people_list[i];

            GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _memberSlotTemplate.gameObject);
            obj.gameObject.SetActive(true);

            MemberSlot comp = obj.GetComponent<MemberSlot>();
            // Rows 0 to 4 get true as the second argument, every later row false.
            if (i < 5)
            {
                comp.setData(info, true);
            }
            else
            {
                comp.setData(info, false);
            }

            _scrollObjs.Add(obj);

            if (i == 0)
            {
                SetSelected(comp);
            }
        }

        // Delayed so rows destroyed in removeSlot are gone first; Reposition also resets the drag
        // to the start.
        DelayedCall.delayCall(this.gameObject, 0.01f, Reposition);
    }

    void SetIncruitList()
    {
        // The listener is added before the request goes out, so the reply cannot arrive unheard.
        EventManager.addEventListener("recvRequestList", RecvRequestList, null);
        GuildManager.GuildRequestList();
    }

    void RecvRequestList(ZEvent e)
    {
        // Removed on the first reply, so each request is handled once.
        EventManager.removeEventListener("recvRequestList", RecvRequestList);

        // If the member tab was chosen before the reply arrived, the shown list is left as it is.
        if (_tabState != 1)
        {
            return;
        }

        removeSlot();

        for (int i = 0; i < GuildManager.request_list.Count; ++i)
        {
            GuildMemberRequestInfo info = GuildManager.request_list[i];
            GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _memberSlotTemplate.gameObject);
            obj.gameObject.SetActive(true);

            MemberSlot comp = obj.GetComponent<MemberSlot>();
            comp.setData(info);

            _scrollObjs.Add(obj);

            if (i == 0)
            {
                SetSelected(comp);
            }
        }

        DelayedCall.delayCall(this.gameObject, 0.01f, Reposition);
    }

    public void SetSelected(MemberSlot slot)
    {
    }

    public void OnClickGuildMember()
    {
        AudioLive.PlayClip("U_tab");
        UIToggle tg = UI_Utill.findGameObjectRecursively(this.gameObject, "checkGuildMember").GetComponent<UIToggle>();
        // Rebuilds only when this tab's toggle is checked and it is not already the current tab.
        if (_tabState != 0 && tg.value)
        {
            _tabState = 0;
            SetGuildMember();
        }

    }

    public void OnClickIncruitList()
    {
        AudioLive.PlayClip("U_tab");
        UIToggle tg = UI_Utill.findGameObjectRecursively(this.gameObject, "checkGuildIncruit").GetComponent<UIToggle>();
        if (_tabState != 1 && tg.value)
        {
            _tabState = 1;
            SetIncruitList();
        }
    }

    /// <summary>
    /// A state of -1 keeps the current tab, so a refresh rebuilds whichever list is shown; while
    /// _tabState is still -1 only the labels are set. Any other state selects that tab and checks
    /// the member toggle.
    /// </summary>
    public void setData(int state = -1)
    {
        if (state != -1)
        {
            _tabState = state;
            UIToggle tg = UI_Utill.findGameObjectRecursively(this.gameObject, "checkGuildMember").GetComponent<UIToggle>();
            tg.value = true;
        }
        
        Color32 _Color = new Color32(190, 251, 4, 255);
        string s = "[" + UI_Utill.ColorToHex(_Color) + "]";
        
        _lblGuildName.text = s + GuildManager._myGuildInfo.guild_name + "[-]" + LocalizeManager.Translate("길드");       
        // Shows current and maximum members, e.g. 12 of 30 as "12/30".
        _lblPopulation.text = LocalizeManager.Translate("{0}/{1} 명", GuildManager._myGuildInfo.people, GuildManager._myGuildInfo.max_people);

        if (_tabState == 0)
        {
            SetGuildMember();
        }
        else if (_tabState == 1)
        {
            SetIncruitList();
        }
    }

    #region uifunc

    private void Reposition()
    {
        _scrollView.SetDragAmount(0, 0, false);
        _scrollGridList.Reposition();
    }
    #endregion uifunc
}
