/*
 * Shows one arena team as a row, with name, rank and combat power labels plus five character
 * slots, and starts an attack on that team. SetData fills the labels through SetBasicData and then
 * fills the slots. SetCharIcon fills a single slot for callers that build the team themselves.
 * SetBasicData stores the index that OnBtnAttack passes to the arena manager as the selected
 * rival, so a row has to be set before its attack button points at the right team.
 */
using UnityEngine;

public class ArenaGroup : MonoBehaviour
{
    public UILabel m_lblName;
    public InvenCharacter[] m_Group = new InvenCharacter[5];
    public UILabel m_lblRank;
    public UILabel m_lblPower;

    /// <summary>
    /// Clears all five slots on wake so unused ones show nothing before data arrives.
    /// </summary>
    void Awake()
    {
        m_Group[0].setEmpty();
        m_Group[1].setEmpty();
        m_Group[2].setEmpty();
        m_Group[3].setEmpty();
        m_Group[4].setEmpty();
    }

    /// <summary>
    /// Position of this team in the rival list, set by SetBasicData and read by OnBtnAttack.
    /// </summary>
    int index;
    public void SetData(ArenaBattleTeaminfo info, int index = 0)
    {
        SetBasicData(info, index);

        int idx = 0;
        // Slots are filled in the order of info.group, and a null entry blanks its slot.
        foreach(var actor in info.group)
        {
            var invenChar = m_Group[idx++];
            if(actor == null)
            {
                invenChar.setEmpty();
            }
            else
            {
                invenChar.SetActor(actor, gameObject);
            }
        }
    }

    public void SetBasicData(ArenaBattleTeaminfo info, int index = 0)
    {
        this.index = index;
        if (m_lblName && info.targetInfo != null)
        {            
            m_lblName.text = info.targetInfo.Name;
        }

        SetBattlePoint(info.battlePoint);
        SetRank(info.rank);

        // When the team belongs to the local player (same character id), the background sprite is
        // swapped to set it apart.
        if (info.targetInfo != null
            &&
            info.targetInfo.CharId == PlayerHeros.Player.Status.CHARID
            )
        {
            var bg = GetComponent<UISprite>();
            UI_Utill.setTexture(bg, "Arena", "arena_bg_box02");
        }
    }

    public void SetBattlePoint(int point)
    {
        if (m_lblPower)
        {
            // "#,0" adds group separators, so 12345 becomes "12,345".
            m_lblPower.text = point.ToString("#,0");
        }
    }

    public void SetCharIcon(int index, CActor actor)
    {
        var invenChar = m_Group[index];
        if (actor == null)
        {
            invenChar.setEmpty();
        }
        else
        {
            invenChar.SetActor(actor, gameObject);
        }
    }

    public void SetCharIcon(int index, MonsterAllyInfo mInfo, int nGrade, int nLv)
    {
        var invenChar = m_Group[index];
        if (mInfo == null)
        {
            invenChar.setEmpty();
        }
        else
        {
            invenChar.SetMonsterAllyInfo(mInfo, gameObject);
            invenChar.setGrade(nGrade);
        }
    }

    protected virtual void SetRank(int rank)
    {
        if (m_lblRank)
        {
            // A rank of 0 means unranked and gets its own localized label instead of a number.
            if (rank != 0)
            {
                m_lblRank.text = LocalizeManager.Translate("{0:#,0}위", rank);                
            }
            else
            {                
                m_lblRank.text = LocalizeManager.Translate("순위없음");
            }
        }
    }

    public void OnBtnAttack()
    {
        // Remaining attempts are checked first, then the battle-availability flag. Either failure
        // shows a message and stops.
        if (MonoSingleton<ArenaManager>.instance.arena_limit <= 0)
        {
            popMsgBox.Pop(LocalizeManager.Translate("아레나 도전횟수 부족"), "MT_OK");
            return;
        }
        if (!MonoSingleton<ArenaManager>.instance.isEnableBattle)
        {
            popMsgBox.Pop(LocalizeManager.Translate("아레나 도전시간 남음"), "MT_OK");
            return;
        }

        // Puts the party popup in attack mode and records this row's index before opening it.
        PopArenaParty.ArenaGroupType = PopArenaParty.GroupType.Attack;
        MonoSingleton<ArenaManager>.instance.SelectIndex = index;
        PopParty.OpenPartyInfo();

    }
}
