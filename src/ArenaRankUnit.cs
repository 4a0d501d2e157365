/*
 * Ranking-list row that shows ranks 1 to 3 as a "rank1" to "rank3" sprite with a blank label. Any
 * other rank hides the sprite and falls back to ArenaGroup's text rank.
 */
using UnityEngine;

public class ArenaRankUnit : ArenaGroup
{
    public UISprite m_RankImg;
    protected override void SetRank(int rank)
    {
        if (m_lblRank)
        {
            if (1 <= rank && rank <= 3)
            {
                m_lblRank.text = string.Empty;
                m_RankImg.spriteName = "rank" + rank;
                m_RankImg.gameObject.SetActive(true);
            }
            else
            {
                m_RankImg.gameObject.SetActive(false);
                base.SetRank(rank);
            }
        }
    }
}
