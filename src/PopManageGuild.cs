/*
 * Popup for one guild member that lets the viewer ban them, hand over mastership, or appoint or
 * remove a vice master. pop builds the prefab and calls setData, which fills in the name, points,
 * crown and last-connect time and then sets up the buttons from the viewer's own grade. Start ties
 * the back key to closing and fades the popup in, and OnDestroy removes that tie. Each action
 * sends its request through GuildManager, and the success callback updates the grade where needed,
 * refreshes any open member list with setData(-1) and destroys the popup.
 */
using UnityEngine;

public class PopManageGuild : MonoBehaviour {
    public UILabel _title = null;

    public UILabel _lblLastConnect;
    public UILabel _lblPoint;

    public UserIcon _userIcon = null;
    public UISprite _sprAttIcon = null;
    public UISprite _sprMaster;

    [HideInInspector]
    public GuildMemberInfo _userInfo;

    public static PopManageGuild pop(GuildMemberInfo info) {
        GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopManageGuild", true);
        PopManageGuild pop = obj.GetComponent<PopManageGuild>();
        pop.setData(info);
        return pop;
    }

    void Start() {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, onClickClose);
        UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0f, 1.0f, null);
    }

    void OnDestroy() {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, onClickClose);
    }

    public void onClickClose() {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// A ban leaves _userInfo unchanged; only the list refresh and closing follow a successful
    /// request.
    /// </summary>
    public void onClickBan() {
        GuildManager.GuildBan(_userInfo,
            () => {
                // The member list may not be open, so its refresh is skipped when absent.
                var guildMember = UI_Utill.GetComponentFromRoot<GuildMember>();
                if (guildMember != null) {
                    guildMember.setData(-1);
                }
                this.onClickClose();
            }
         );
    }

    public void OnClickDelegate() {
        GuildManager.MakeMaster(_userInfo.char_id,
            () => {
                // The grade is written into the same info object that was passed to setData, so
                // its holder sees the change without refetching.
                _userInfo.grade = "Master";
                var guildMember = UI_Utill.GetComponentFromRoot<GuildMember>();
                if (guildMember != null) {
                    guildMember.setData(-1);
                }
                this.onClickClose();
            }
        );
    }

    public void OnClickAppoint() {
        GameObject btnAppoint = UI_Utill.findGameObjectRecursively(this.gameObject, "btnAppoint");
        var label = UI_Utill.GetComponentRecursively<UILabel>(btnAppoint);

        // The button's current text, set by setButton, decides the request: the translated appoint
        // text appoints, and any other text, such as the fire text, removes the vice master.
        // Changing those labels or keys changes this choice.
        if (label.text == LocalizeManager.Translate("appointViceMaster")) {
            GuildManager.MakeViceMaster(_userInfo.char_id,
                () => {
                    _userInfo.grade = "ViceMaster";
                    var guildMember = UI_Utill.GetComponentFromRoot<GuildMember>();
                    if (guildMember != null) {
                        guildMember.setData(-1);
                    }
                    this.onClickClose();
                }
            );
        } else {
            GuildManager.RemoveViceMaster(_userInfo.char_id, 
                () => {
                    _userInfo.grade = "Normal";
                    var guildMember = UI_Utill.GetComponentFromRoot<GuildMember>();
                    if (guildMember != null) {
                        guildMember.setData(-1);
                    }
                    this.onClickClose();
                }
            );
        }
    }

    void setButton() {
        GameObject btnDelegate = UI_Utill.findGameObjectRecursively(this.gameObject, "btnDelegate");
        GameObject btnAppoint = UI_Utill.findGameObjectRecursively(this.gameObject, "btnAppoint");
        GameObject btnBan = UI_Utill.findGameObjectRecursively(this.gameObject, "btnBan");

        // The viewer's own entry decides the layout. A master gets an appoint-or-fire toggle that
        // matches the target's grade. A vice master cannot delegate, sees only appoint, and cannot
        // act on another vice master. Any other grade leaves the buttons as the prefab has them.
        GuildMemberInfo myInfo = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);

        if (myInfo.grade == "Master") {
            var label = UI_Utill.GetComponentRecursively<UILabel>(btnAppoint);
            
            if (_userInfo.grade == "ViceMaster") {
                label.text = LocalizeManager.Translate("fireViceMaster");
            } else {
                label.text = LocalizeManager.Translate("appointViceMaster");
            }

        } else if (myInfo.grade == "ViceMaster") {
            //길마 위임 버튼 불가
            btnDelegate.GetComponent<UISprite>().GrayScale(true);
            btnDelegate.GetComponent<UIButton>().isEnabled = false;

            //관리 버튼 Label 변경
            var label = UI_Utill.GetComponentRecursively<UILabel>(btnAppoint);
            label.text = LocalizeManager.Translate("appointViceMaster");

            //관리 버튼 불가
            if (_userInfo.grade == "ViceMaster") {
                btnAppoint.GetComponent<UISprite>().GrayScale(true);
                btnAppoint.GetComponent<UIButton>().isEnabled = false;
            }
        }
    }

    void setSec(int totalSec, bool lastConnect) {
        // Anything under a minute is raised to 60 seconds, so the label shows at least one minute.
        if (totalSec < 60) {
            totalSec = 60;
        }

        // Example: 5000 seconds gives hour 1, min (5000 % 3600) / 60 = 23 and day 0, so the
        // hours-and-minutes text is used. 90000 seconds gives hour 25 and day 1, so only the day
        // count is shown. Minutes alone appear only under one hour.
        int hour = totalSec / 3600;
        int min = (totalSec % 3600) / 60;
        int day = hour / 24;

        // lastConnect picks the last-connect wording over the request-time wording; both are
        // written to _lblLastConnect.
        if (lastConnect) {
            if (day > 0) {
                _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}일전", day);
            } else if (hour == 0) {
                _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}분전", min);
            } else {
                _lblLastConnect.text = LocalizeManager.Translate("마지막 접속 : {0}시간 {1}분전", hour, min);
            }
        } else {
            if (day > 0) {
                _lblLastConnect.text = LocalizeManager.Translate("신청 시간 : {0}일전", day);
            } else if (hour == 0) {
                _lblLastConnect.text = LocalizeManager.Translate("신청 시간 : {0}분전", min);
            } else {
                _lblLastConnect.text = LocalizeManager.Translate("신청 시간 : {0}시간 {1}분전", hour, min);
            }
        }
    }

    public void setData(GuildMemberInfo userInfo) {
        if (userInfo.char_id == PlayerHeros.Player.Status.CHARID) {
            // The viewer's own name is wrapped in an NGUI color tag built from this color and
            // closed with [-].
            Color32 yellow = new Color32(190, 251, 4, 255);
            string color = "["+UI_Utill.ColorToHex(yellow)+"]";
            _title.text = color + userInfo.nick_name + "[-]";
        } else {
            _title.text = userInfo.nick_name;
        }
        
        _userInfo = userInfo;

        _lblPoint.gameObject.SetActive(true);
        _lblPoint.text = userInfo.point.ToString() + LocalizeManager.Translate(" point");

        // A master keeps the sprite already on _sprMaster, a vice master has it swapped for the
        // silver crown, and both attach it to the title; every other grade hides it.
        if (userInfo.grade == "Master") {
            UI_Utill.AttachSpriteToLabel(_title, _sprMaster, "back");
        } else if (userInfo.grade == "ViceMaster") {
            UI_Utill.setTexture(_sprMaster, string.Empty, "icon_crown_silver");
            UI_Utill.AttachSpriteToLabel(_title, _sprMaster, "back");
        } else {
            _sprMaster.gameObject.SetActive(false);
        }

        _userIcon.SetData(userInfo.char_id, this.gameObject, delegate(CActor actor) {
        });

        // setButton reads _userInfo, so it must run after the assignment above.
        setButton();
        setSec(userInfo.last_time, true);
    }

}
