/*
 * Popup for researching the next level of a guild buff. SetData previews level + 1 and its costs,
 * and it disables both research buttons while the guild is below that level. Each OK button sends
 * the research with its currency and closes the popup once GuildManager calls back. The back key
 * closes it through the subscription held from Awake to OnDestroy.
 */
using UnityEngine;

public class PopGuildBuffResearch : Panel
{
    public UILabel _msg;
    public UILabel _condition;

    public UIButton _btnPointIcon;
    public UIButton _btnCrystalIcon;

    public BuffIcon _buffIcon;
    
    void Awake()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnCancel);
    }
    
    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnCancel);
    }

    public override void Close()
    {
        // Closing destroys the popup, so each use needs a new instance.
        NGUITools.Destroy(gameObject);
    }

    GuildOwnBuffInfo _info;

    public void SetData(GuildOwnBuffInfo info)
    {
        GuildBuffInfo gbi = GuildBuffInfoListData.GetData(info.id);

        int myguildLv = GuildManager._myGuildInfo.level;


        _info = info;

        _condition.text = LocalizeManager.Translate("연구조건 : [ff0000]길드 {0}레벨 이상[-]", _info.level + 1);

        // The preview adds one Grow step to the current value; e.g. level 2, value 10 and Grow 5
        // show level 3 with value 15.
        _buffIcon.SetBuff("guild", _info.id, _info.level+1, _info.value + gbi.Grow, null);

        GuildBuffLevelInfo levelInfo = gbi.GetLevelInfo(info.level + 1);

        UILabel pointLabelBack = UI_Utill.findGameObjectRecursively(_btnPointIcon.gameObject, "LabelBack").GetComponent<UILabel>();
        pointLabelBack.text = LocalizeManager.Translate("{0}P 연구", levelInfo.Point);
        
        UILabel cristalLabelBack = UI_Utill.findGameObjectRecursively(_btnCrystalIcon.gameObject, "LabelBack").GetComponent<UILabel>();
        cristalLabelBack.text = LocalizeManager.Translate("{0}개 연구", levelInfo.Crystal);

        // E.g. guild level 2 with buff level 2 needs level 3, so both buttons are disabled;
        // nothing in this class enables them again.
        if (myguildLv < info.level + 1)
        {
            _btnPointIcon.isEnabled = false;
            _btnCrystalIcon.isEnabled = false;
        }
    }

    public void OnPointOK()
    {
        GuildManager.GuildBuffResearch(_info, "Point", () =>
        {
            Close();
        });
    }

    public void OnCrystalOK()
    {
        GuildManager.GuildBuffResearch(_info, "Crystal", () =>
        {
            Close();
        });
    }

    public void OnCancel()
    {
        Close();
    }

    public void SetIconBtn(string pointTxt, string crystalTxt)
    {
        UILabel pointFront = UI_Utill.findGameObjectRecursively(_btnPointIcon.gameObject, "LabelFront").GetComponent<UILabel>();
        pointFront.text = pointTxt;

        UILabel crystalFront = UI_Utill.findGameObjectRecursively(_btnCrystalIcon.gameObject, "LabelFront").GetComponent<UILabel>();
        crystalFront.text = crystalTxt;
    }
}
