/*
 * Shows one farm skill slot. SetData sets its level label and an upgrade arrow from the remaining
 * points, and a click opens either the level-up panel or the skill status in FarmScene.
 */
using UnityEngine;

public class FarmSkill : MonoBehaviour
{
    private int need_point = 0;
    private FarmScene m_FarmScene;
    private FarmScene.FARM_SKILL_INFO m_SkillData;

    private bool CanUpgrade = false;
    public void SetData(FarmScene.FARM_SKILL_INFO aData, int RemainPoint, FarmScene scene)
    {
        CanUpgrade = false;

        m_SkillData = aData;
        m_FarmScene = scene;

        if (aData == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);

        Transform tran = transform.Find("label");
        if (aData.level == 0)
        {
            tran.gameObject.SetActive(false);
        }
        else
        {
            tran.gameObject.SetActive(true);
            tran.gameObject.GetComponent<UILabel>().text = aData.level.ToString();
        }

        // Level 10 is the cap, so no next-level cost is looked up.
        if (aData.level >= 10)
        {
            CanUpgrade = false;
            transform.Find("up").gameObject.SetActive(false);
        }
        else
        {
            // 업그레이드 가능 여부 판단
            FARM_SKILL_POINT_DATA point = FarmData.GetFarmSkillData(aData.id, aData.level + 1);
            if (point != null)
            {
                need_point = point.Point;
                // Example: at level 3 with 5 points left, a next level needing 4 shows the arrow;
                // with no data for the next level the arrow stays hidden.
                CanUpgrade = point.Point <= RemainPoint;
            }
        }

        transform.Find("up").gameObject.SetActive(CanUpgrade);
    }

    public void OnClickLvUp()
    {
        if (CanUpgrade)
        {
            var spriteName = transform.Find("Icon").GetComponent<UISprite>().spriteName;
            // The icon sprite name and the cost read in SetData are passed along, so SetData must
            // have run first.
            m_FarmScene.ShowSkillUpPanel(m_SkillData, need_point, spriteName);
        }
        else
            m_FarmScene.ShowSkillStatus(m_SkillData);
    }
}
