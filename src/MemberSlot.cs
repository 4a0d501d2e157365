/*
 * Renders one row of the guild member list, either an existing member or a pending join request,
 * and handles that row's buttons. The member setData picks which manage, info and support buttons
 * appear by comparing the row with the viewer and with the guild record. The request setData shows
 * accept and refuse only to a Master or ViceMaster. Both hand the user icon a callback, OnActor,
 * which stores the loaded character for OnClickInfo and sets the class icon. Accept and refuse
 * send a request and wait for an event reply; on rcode 0 the reply removes the row and decrements
 * the guild's pending request count.
 */
using UnityEngine;

public class MemberSlot : MonoBehaviour
{
    public UILabel _title;
    public UILabel _lblLastConnect;
    public UILabel _lblPoint;
    public UserIcon _userIcon;
    public UISprite _sprAttIcon;
    public UISprite _sprMaster;
    public UIButton _btnInfo; 
    

    public UIButton _btnSupport;
    public UIButton _btnManage;
    public UIButton _btnAccept;
    public UIButton _btnRefuse;

    /// <summary>
    /// Stays null until the user icon calls OnActor, so the info button does nothing before then.
    /// </summary>
    [HideInInspector]
    public CActor _actor;

    [HideInInspector]
    public GuildMemberInfo _userInfo;

    [HideInInspector]
    public GuildMemberRequestInfo _requestUserInfo;

    // Use this for initialization
    void Start ()
    {
    }

    void OnDestroy()
    {
    }

    public void onClickManage()
    {
        PopManageGuild.pop(_userInfo);
    }

    public void onClickSupport()
    {
        PopGuildSupport.pop(_userInfo.char_id);
    }

    public void onClickRefuse()
    {
        // The listener is added before the request goes out so the reply is not missed;
        // onRecvRefuse removes it on its first event, whatever the result.
        EventManager.addEventListener("RecvGuildRefuse", onRecvRefuse);
        GuildManager.GuildRequestRefuse(_requestUserInfo);
    }

    public void onRecvRefuse(ZEvent e)
    {
        EventManager.removeEventListener("RecvGuildRefuse", onRecvRefuse);

        // The event payload is an int result code. Only 0 removes the row and updates counters;
        // any other code leaves the slot as it is.
        int rcode = (int)e._data;

        if (rcode == 0)
        {
            GuildMember member = UI_Utill.GetComponentFromRoot<GuildMember>();

            if (member != null)
            {
                member.removeSlot(this);
            }

            // Keeps the pending-request count in step with the removed row, then refreshes the red
            // dots on the guild popup and the lobby so their badges follow the new count.
            GuildManager._myGuildInfo.request_count--;
			
			MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<GuildPop>(false));
			MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
        }
    }

    public void onClickAccept()
    {
        EventManager.addEventListener("RecvGuildAccept", onRecvAccept);
        GuildManager.GuildRequestAccept(_requestUserInfo);
    }

    public void onRecvAccept(ZEvent e)
    {
        EventManager.removeEventListener("RecvGuildAccept", onRecvAccept);

        int rcode = (int)e._data;

        if (rcode == 0)
        {
            // Same flow as refusal, plus an analytics event for the accepted join.
            AnalyticsManager.Get().LogEvent("Join Guild");

            GuildMember member = UI_Utill.GetComponentFromRoot<GuildMember>();

            if (member != null)
            {
                member.removeSlot(this);
            }

            GuildManager._myGuildInfo.request_count--;

			MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<GuildPop>(false));
			MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
        }
    }

    public void OnClickInfo()
    {
        if (_actor != null)
        {
            PopCharInfo.pop(_actor);
        }
    }

    void setSec(int totalSec, bool lastConnect)
    {
        // Anything under a minute is raised to one minute, so the label never reads zero minutes.
        if (totalSec < 60)
        {
            totalSec = 60;
        }

        // E.g. 5400 seconds gives hour 1, min 30 and day 0, which selects the hours-and-minutes
        // text. 90000 seconds gives hour 25 and day 1, so only the day count is shown and the
        // minutes are dropped.
        int hour = totalSec / 3600;
        int min = (totalSec % 3600) / 60;
        int day = hour / 24;

        // true selects the last-connection wording used for members; false selects the
        // request-time wording used for join requests.
        if (lastConnect)
        {
            if (day > 0)
            {
                _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}일전", day);
            }
            else
            {
                if (hour == 0)
                {
                    _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}분전", min);
                }
                else
                {
                    _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}시간 {1}분전", hour, min);
                }
            }
        }
        else
        {
            if (day > 0)
            {
                _lblLastConnect.text = LocalizeManager.Translate("신청 시간 : {0}일전", day);
            }
            else
            {
                if (hour == 0)
                {
                    _lblLastConnect.text = LocalizeManager.Translate("신청 시간 : {0}분전", min);
                }
                else
                {
                    _lblLastConnect.text = LocalizeManager.Translate("신청 시간 : {0}시간 {1}분전", hour, min);
                }
            }
        }

    }

    public void setData(GuildMemberInfo userInfo, bool showSupport)
    {
        // On the viewer's own row the name is tinted with an NGUI color tag built from (190, 251,
        // 4), and manage, info and support are hidden.
        if (userInfo.char_id == PlayerHeros.Player.Status.CHARID)
        {
            _btnManage.gameObject.SetActive(false);
            _btnInfo.gameObject.SetActive(false);

            Color32 c = new Color32(190, 251, 4, 255);
            string color = "[" + UI_Utill.ColorToHex(c) + "]";

            _title.text = color+userInfo.nick_name+"[-]";

            // _btnSupport can be absent from the prefab, hence the null checks in every branch.
            if (_btnSupport != null)
            {
                _btnSupport.gameObject.SetActive(false);
            }
        }
        else if (GuildManager._myGuildInfo.char_id == userInfo.char_id)
        {
            // This row's char_id matches the guild record's char_id, so it never gets a manage
            // button; support follows showSupport.
            _btnManage.gameObject.SetActive(false);

            _title.text = userInfo.nick_name;

            if (_btnSupport != null)
            {
                if (showSupport)
                {
                    _btnSupport.gameObject.SetActive(true);
                }
                else
                {
                    _btnSupport.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // For any other member, manage appears only when the viewer's own grade is Master or
            // ViceMaster.
            GuildMemberInfo myinfo = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);

            if (myinfo.grade == "Master" || myinfo.grade == "ViceMaster")
            {
                _btnManage.gameObject.SetActive(true);
            }
            else
            {
                _btnManage.gameObject.SetActive(false);
            }

            _title.text = userInfo.nick_name;

            if (_btnSupport != null)
            {
                if (showSupport)
                {
                    _btnSupport.gameObject.SetActive(true);
                }
                else
                {
                    _btnSupport.gameObject.SetActive(false);
                }
            }
        }

        // Accept and refuse belong to request rows only.
        _btnAccept.gameObject.SetActive(false);
        _btnRefuse.gameObject.SetActive(false);

       
        _userInfo = userInfo;


        _lblPoint.gameObject.SetActive(true);
        _lblPoint.text = userInfo.point.ToString() + LocalizeManager.Translate(" point");

        //길드 계급(마스터, 부마스터)
        if (userInfo.grade == "Master")
        {
            // Master keeps the sprite's current icon, while ViceMaster swaps in the silver crown
            // first; both attach the sprite to the title label.
            UI_Utill.AttachSpriteToLabel(_title, _sprMaster, "back", 5);
        }
        else if (userInfo.grade == "ViceMaster")
        {
            UI_Utill.setTexture(_sprMaster, string.Empty, "icon_crown_silver", true);
            UI_Utill.AttachSpriteToLabel(_title, _sprMaster, "back", 5);
        }
        else
        {
            _sprMaster.gameObject.SetActive(false);
        }

        // OnActor is called back with the loaded character, which fills _actor and the class icon.
        _userIcon.SetData(userInfo.char_id ,gameObject, OnActor);

        setSec(userInfo.last_time, true);
    }

    public void setData(GuildMemberRequestInfo userInfo)
    {
        // Request rows never show the crown, manage or support buttons, and their points label is
        // hidden as well.
        _sprMaster.gameObject.SetActive(false);
        _btnManage.gameObject.SetActive(false);

        if (_btnSupport != null)
        {
            _btnSupport.gameObject.SetActive(false);
        }
        

        GuildMemberInfo myinfo = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);

        // Accept and refuse appear only when the viewer's member record exists and its grade is
        // Master or ViceMaster.
        if (myinfo != null)
        {
            if (myinfo.grade == "Master" || myinfo.grade == "ViceMaster")
            {
                _btnAccept.gameObject.SetActive(true);
                _btnRefuse.gameObject.SetActive(true);
            }
            else
            {
                _btnAccept.gameObject.SetActive(false);
                _btnRefuse.gameObject.SetActive(false);
            }
        }
        else
        {
            _btnAccept.gameObject.SetActive(false);
            _btnRefuse.gameObject.SetActive(false);
        }

        _requestUserInfo = userInfo;

        _lblPoint.gameObject.SetActive(false);


        _title.text = userInfo.nick_name;

        // setSec treats created as a number of elapsed seconds, in the request-time wording.
        setSec(userInfo.created, false);

        
        _userIcon.SetData(userInfo.char_id, gameObject, OnActor);
    }

    public void OnActor(CActor actor)
    {
        _actor = actor;

        // The class icon is the invenAtlas sprite named for the actor's class.
        UI_Utill.setTexture(_sprAttIcon, "invenAtlas", UI_Utill.getClassIcon(_actor.Status.CLASS), true);
    }
}
