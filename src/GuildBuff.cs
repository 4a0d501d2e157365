/*
 * Lists the guild's buffs by cloning a hidden slot template under a grid, one clone per entry in
 * the guild's buff list, then fills the guild name, level and point labels. setData destroys
 * earlier clones first, so repeated calls do not stack rows, and selects the first new slot.
 * SetSelected keeps at most one slot highlighted, and UpdateSlot refreshes the points and the
 * matching slot after a buff changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildBuff : MonoBehaviour
{
    public UIGrid _scrollGridList;

    public UILabel _lblGuildName;
    public UILabel _lblGuildLevel;
    public UILabel _lblGuildPoint;
    public UISprite _sprPoint;

    public GuildBuffSlot _guildBuffSlotTemplate;

    private GuildBuffSlot _selectedSlot = null;
    private List<GameObject> _scrollObjs = new List<GameObject>();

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


    void removeAllSlot()
    {
        for (int i = 0; i < _scrollObjs.Count; ++i)
        {
            Destroy(_scrollObjs[i]);
        }
        _scrollObjs.Clear();
    }

    public void SetSelected(GuildBuffSlot slot)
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

    public void setData()
    {
        removeAllSlot();

        if (GuildManager.guild_people_list == null)
        {
            // 가입한 길드가 없다
            return;
        }

        // 슬롯 복사하기 전에 숨겨놔야한다
        _guildBuffSlotTemplate.gameObject.SetActive(false);
        // Moves the template out of the grid, so the only children of _scrollGridList are the
        // clones.
        _guildBuffSlotTemplate.gameObject.transform.parent = this.transform;
        for (int i = 0; i < GuildManager._myGuildInfo.buff_list.Count; ++i)
        {
            GuildOwnBuffInfo buffInfo = GuildManager._myGuildInfo.buff_list[i];

            GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _guildBuffSlotTemplate.gameObject);
            // The clone copies the template's inactive state, so it has to be switched on here.
            obj.gameObject.SetActive(true);

            GuildBuffSlot comp = obj.GetComponent<GuildBuffSlot>();
            comp.setData(buffInfo);

            _scrollObjs.Add(obj);

            // 첫번째 아이템을 콕
            if (i == 0)
            {
                SetSelected(comp);
            }
        }

        Color32 _Color = new Color32(190, 251, 4, 255);
        string s = "[" + UI_Utill.ColorToHex(_Color) + "]";

        // The "[-]" closes the color tag opened by s, so only the guild name is tinted and the
        // translated suffix keeps the label's own color.
        _lblGuildName.text = s + GuildManager._myGuildInfo.guild_name + "[-]" + LocalizeManager.Translate("길드");
        _lblGuildLevel.text = LocalizeManager.Translate("길드레벨") + " Lv." + GuildManager._myGuildInfo.level;
        _lblGuildPoint.text = GuildManager._myGuildInfo.point.ToString();
        UI_Utill.AttachSpriteToLabel(_lblGuildPoint, _sprPoint, "front", 5);

        // Unity destroys objects at the end of the frame, so the old clones are still grid
        // children at this point; laying out after a short delay keeps them out of the positions.
        DelayedCall.delayCall(this.gameObject, 0.01f, _scrollGridList.Reposition);
    }

    public void UpdateSlot(GuildOwnBuffInfo info)
    {
        _lblGuildPoint.text = GuildManager._myGuildInfo.point.ToString();

        for (int i = 0; i < _scrollObjs.Count; ++i)
        {
            GameObject obj = _scrollObjs[i];
            GuildBuffSlot comp = obj.GetComponent<GuildBuffSlot>();
            // Stops at the first slot whose buff id matches; if none matches, only the point label
            // changes.
            if (comp._buffInfo.id == info.id)
            {
                comp.setData(info);
                break;
            }
        }
    }
}
