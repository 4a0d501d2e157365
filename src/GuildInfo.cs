/*
 * Shows one guild's details in an NGUI panel and routes its buttons to GuildManager. setData is
 * the entry point: null shows the empty state, type "myGuild" shows the player's own guild with
 * leave and level-up buttons, and any other type shows another guild with at most a join button.
 * Button visibility depends on the player's grade as found in GuildManager.guild_people_list. The
 * click handlers act on the guild stored by setData, and GuildManager calls setData again after a
 * level-up or a notice change to refresh the panel.
 */
using UnityEngine;

public class GuildInfo : MonoBehaviour
{
    public UIWidget _guildBasicInfo;
    public UILabel _lblNoSelectGuild;
    public UILabel _lblGuildTitle;
    public UILabel _lblGuildLevel;
    public UILabel _lblGuildMaster;
    public UILabel _lblGuildRank;
    public UILabel _lblGuildPoint;
    public UILabel _lblGuildPopulation;
    public UILabel _lblGuildPointStatic;
    public UISprite _sprPoint;
    public UIGrid _skillGrid;

    public UILabel _lblNotice;
    public UISprite _sprLevel;

    public UIButton _btnJoin;
    public UIButton _btnLevelUp;
    public UIButton _btnExit;
    public UIButton _btnChangeNotice;

    /// <summary>
    /// Guild last passed to setData. OnClickJoin sends it as is, so it is null until setData has
    /// run with a guild.
    /// </summary>
    private GuildDataInfo _info;

    // Use this for initialization
    void Start()
    {

    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setData(GuildDataInfo info, string type)
    {
        _info = info;

        // Returns before reading any guild field, so nothing below needs a null check on info.
        if (info == null)
        {
            // 선택된 길드가 없다
            _lblNoSelectGuild.gameObject.SetActive(true);

            _btnJoin.gameObject.SetActive(false);
            _btnChangeNotice.gameObject.SetActive(false);
            _btnLevelUp.gameObject.SetActive(false);
            _btnExit.gameObject.SetActive(false);
            _lblNotice.text = string.Empty;

            _lblGuildTitle.text = string.Empty;
            _guildBasicInfo.gameObject.SetActive(false);
            _skillGrid.gameObject.SetActive(false);
            
            return;
        }

        _lblNoSelectGuild.gameObject.SetActive(false);
        _guildBasicInfo.gameObject.SetActive(true);
        _skillGrid.gameObject.SetActive(true);

        if (type == "myGuild")
        {
            // The player is looked up in the locally held member list. If that list hasn't been
            // loaded, myInfo is null and the notice button is hidden.
            GuildMemberInfo myInfo = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);
            if (myInfo != null)
            {
                if (myInfo.grade == "Master" || myInfo.grade == "ViceMaster")
                {
                    if (myInfo.grade == "Master")
                    {
                        // For a Master the exit button gets a different translated label, because
                        // OnClickExit disbands the guild instead of leaving it when the grade is
                        // Master.
                        UILabel lbl = UI_Utill.GetComponentRecursively<UILabel>(_btnExit.gameObject, false);
                        lbl.text = LocalizeManager.Translate("길드해체");
                    }
                    _btnChangeNotice.gameObject.SetActive(true);
                }
                else
                {
                    _btnChangeNotice.gameObject.SetActive(false);
                }
            }
            else
            {
                _btnChangeNotice.gameObject.SetActive(false);
            }

            _btnLevelUp.gameObject.SetActive(true);
            _btnExit.gameObject.SetActive(true);
            _btnJoin.gameObject.SetActive(false);
        }
        else
        {
            // Join is offered when the player has no guild info, or when that guild's name differs
            // from the status guild name. GuildManager.GuildJoin still refuses while the status
            // name is non-empty.
            if (GuildManager._myGuildInfo == null || GuildManager._myGuildInfo.guild_name != PlayerHeros.Player.Status.GuildName)
            {
                _btnJoin.gameObject.SetActive(true);
            }
            else
            {
                _btnJoin.gameObject.SetActive(false);
            }

            _btnExit.gameObject.SetActive(false);
            _btnChangeNotice.gameObject.SetActive(false);
            _btnLevelUp.gameObject.SetActive(false);
        }

        Color32 _Color = new Color32(190, 251, 4, 255);
        // NGUI color markup: the hex of the fixed color goes in brackets and "[-]" closes it, so
        // only the guild name is tinted.
        string s = "[" + UI_Utill.ColorToHex(_Color) + "]";
        
        _lblGuildTitle.text = s + _info.guild_name + "[-]" + LocalizeManager.Translate("길드");
        _lblGuildMaster.text = _info.nick_name;
        _lblGuildRank.text = _info.guild_rank.ToString();
        _lblGuildPoint.text = _info.point.ToString();
        // For people 12 and max_people 20 the translated format gives "12/20" followed by the unit
        // text.
        _lblGuildPopulation.text = LocalizeManager.Translate("{0}/{1} 명", _info.people, _info.max_people);
        UI_Utill.AttachSpriteToLabel(_lblGuildPointStatic, _sprPoint, "back", 5);
        // The sprite name is built from the level, e.g. level 3 becomes "icon_glv3".
        UI_Utill.setTexture(_sprLevel, string.Empty, "icon_glv" + _info.level, true);

        // The notice is shown only for the player's own guild, matched by guild name rather than
        // by id.
        if (GuildManager._myGuildInfo != null && GuildManager._myGuildInfo.guild_name == _info.guild_name)
        {
            _lblNotice.text = _info.notification;
        }
        else
        {
            _lblNotice.text = string.Empty;
        }

        GameObject effectPrefab = (GameObject)Resources.Load("Prefabs/UI/etc/BuffIcon", typeof(GameObject));

        // Old BuffIcon children are removed before the new ones are added. Destroy only takes
        // effect after the current frame, so the grid is repositioned by a short delayed call
        // below rather than right away.
        foreach (Transform trans in _skillGrid.gameObject.transform)
        {
            BuffIcon comp = trans.gameObject.GetComponent<BuffIcon>();
            if (comp != null)
            {
                Destroy(comp.gameObject);
            }
        }

        for (int i = 0; i < info.buff_list.Count; ++i)
        {
            GuildOwnBuffInfo buffInfo = info.buff_list[i];
            // Level 0 buffs are skipped, matching GetBuff, which treats them as not owned.
            if (buffInfo.level == 0)
            {
                continue;
            }

            GameObject obj = NGUITools.AddChild(_skillGrid.gameObject, effectPrefab);

            BuffIcon comp = obj.GetComponent<BuffIcon>();
            comp.SetGuildBuff(buffInfo);
        }

        DelayedCall.delayCall(this.gameObject, 0.01f, _skillGrid.Reposition);
    }

    public void OnClickJoin()
    {
        GuildManager.GuildJoin(_info);
    }

    public void OnClickChangeNotice()
    {
        // The current notice text becomes the default of the input box; it is empty when the shown
        // guild isn't the player's own.
        GuildManager.ChangeNotice(_lblNotice.text);
    }

    public void OnClickLevelUp()
    {
        // Only a Master or ViceMaster reaches GuildLevelUp. Anyone else, including a player
        // missing from the member list, gets the limit message and no request is sent.
        GuildMemberInfo myInfo = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);
        if (myInfo != null)
        {
            if (myInfo.grade == "Master" || myInfo.grade == "ViceMaster")
            {
                GuildManager.GuildLevelUp();
            }
            else
            {
                popMsgBox.Pop(LocalizeManager.Translate("guild lv up limit"), popMsgBox.MT_NO_BTN);
            }
        }
        else
        {
            popMsgBox.Pop(LocalizeManager.Translate("guild lv up limit"), popMsgBox.MT_NO_BTN);
        }
    }

    public void OnClickExit()
    {
        // A Master disbands the guild; every other case leaves it, including a player missing from
        // the member list.
        GuildMemberInfo myInfo = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);
        if (myInfo != null && myInfo.grade == "Master")
        {
            GuildManager.GuildDestroy();
        }
        else
        {
            GuildManager.GuildExit();
        }
    }
}
