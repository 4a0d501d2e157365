/*
 * Shows one guild buff row: setData fills the title and description from the buff table, stores
 * the buff info, clears the highlight and sets the icon. The research button is shown only to
 * members whose grade is "Master" or "ViceMaster". Clicking the row hands selection to the
 * GuildBuff panel; clicking research selects the row, then either reports the top level or opens
 * the research popup with the stored info.
 */
using UnityEngine;

public class GuildBuffSlot : MonoBehaviour
{
    public BuffIcon _buffIcon;
    public UIButton _btnResearch;
    public UILabel _lblTitle;
    public UILabel _lblDesc;

    [HideInInspector]
    public GuildOwnBuffInfo _buffInfo;

    // Use this for initialization
    void Start()
    {

    }

    void OnDestroy()
    {
    }

    public void OnClick()
    {
        GuildBuff comp = UI_Utill.GetComponentFromRoot<GuildBuff>(false);
        comp.SetSelected(this);
    }

    public void OnClickResearch()
    {
        OnClick();

        GuildBuffInfo buffInfo = GuildBuffInfoListData.GetData(_buffInfo.id);
        // Looks up the level after the current one, e.g. level 3 asks for 4; null means there is
        // no further level.
        GuildBuffLevelInfo nextLvInfo = buffInfo.GetLevelInfo(_buffInfo.level + 1);
        if (nextLvInfo == null)
        {
            popMsgBox.Pop( LocalizeManager.Translate("최대 레벨 도달!"),"MT_OK");
            return;
        }

        GameObject objStat = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopGuildBuffResearch", false);

        PopGuildBuffResearch popGuildBuffResearch = objStat.GetComponent<PopGuildBuffResearch>();
        popGuildBuffResearch.SetData(_buffInfo);
    }

    public void setSelect(bool isSelect)
    {
    }

    public void setData(GuildOwnBuffInfo buffInfo)
    {
        // Returning here leaves the labels, icon and the stored _buffInfo unchanged.
        if (GuildManager._myGuildInfo == null)
        {
            // 가입한 길드가 없다
            return;
        }

        GuildMemberInfo info = GuildManager.GetGuildMemberInfo(PlayerHeros.Player.Status.CHARID);
        if (info != null)
        {
            if (info.grade == "Master" || info.grade == "ViceMaster")
            {
                _btnResearch.gameObject.SetActive(true);
            }
            else
            {
                _btnResearch.gameObject.SetActive(false);
            }
        }
        else
        {
            // A player not found among the guild members gets no research button.
            _btnResearch.gameObject.SetActive(false);
        }

        GuildBuffInfo tInfo = GuildBuffInfoListData.GetData(buffInfo.id);
        _lblTitle.text = tInfo.Name;
        _lblDesc.text = tInfo.Desc;
        // Stored for OnClickResearch and for GuildBuff.UpdateSlot, which matches slots by this id.
        _buffInfo = buffInfo;

        setSelect(false);

        _buffIcon.SetGuildBuff(_buffInfo);
    }
}
