/*
 * Shows one crusade team: a name, a formatted battle point and up to five character icons in fixed
 * slots. SetData first empties every slot and then fills only the slots that hold a member, so an
 * earlier team never shows through.
 */
using UnityEngine;


public class CrusadeGroup : MonoBehaviour 
{
    public UILabel m_lblName;
    public UILabel m_lblRank;
    public UILabel m_lblPower;

    public InvenCharacter[] m_Group = new InvenCharacter[5];

	private int	index;

	private void Awake()
	{
        ClearGroupData();
		if(m_lblRank != null)
			m_lblRank.text = string.Empty;
	}

    private void ClearGroupData()
    {
        m_Group[0].setEmpty();
        m_Group[1].setEmpty();
        m_Group[2].setEmpty();
        m_Group[3].setEmpty();
        m_Group[4].setEmpty();
    }

    public void SetData(CrusadeBattleTeaminfo info, int index = 0)
    {
        ClearGroupData();

        this.index = index;

        SetInfo(info);

        // Slot i mirrors info.group[i], so the group must not be longer than the five icon slots.
        for (int i = 0; i < info.group.Length; i++)
        {
            if (info.group[i] != null)
                m_Group[i].SetActor(info.group[i], gameObject, "icon" );
        }
    }

    protected virtual void SetInfo(CrusadeBattleTeaminfo info)
    {
	    if(m_lblName)
            m_lblName.text = info.targetInfo.Name;
	    // Formats with digit grouping, so 12345 becomes 12,345 in a culture that groups with
	    // commas.
	    if(m_lblPower)
            m_lblPower.text = info.battlePoint.ToString("#,0");
		
		if(m_lblRank != null)
			m_lblRank.text = string.Empty;
	}
}
