/*
 * Holds one ranking row of data and the slot that displays it. SetData fills rank, name and score
 * and highlights the row whose name matches the player's. Given null, it blanks the row, which is
 * how padding rows are made.
 */
using UnityEngine;

public class LabyrinthRankInfo
{
    public int Rank;
    public string Name;
    public int Score;
}

public class LabyrinthRankSlot : MonoBehaviour
{
    public UILabel _lblRank;
    public UILabel _lblName;
    public UILabel _lblScore;
    public UISprite _sprIcon;

    public void SetData(LabyrinthRankInfo rankInfo)
    {
        if(rankInfo != null)
        {
            _lblRank.text = rankInfo.Rank.ToString();
            _lblName.text = rankInfo.Name.ToString();
            _lblScore.text = rankInfo.Score.ToString();

            // The match is by display name alone, so any entry with the same name as the player is
            // highlighted too.
            if (rankInfo.Name == PlayerHeros.Player.Status.NAME)
            {
                _lblName.color = Utils.ColorInt(78, 229, 253);
                _sprIcon.spriteName = "icon_human1";
            }
            else
            {
                _lblName.color = new Color(255f, 255f, 255f);
                _sprIcon.spriteName = "icon_human2";
            }
        }
        else
        {
            _lblRank.text = string.Empty;
            _lblName.text = string.Empty;
            _lblScore.text = string.Empty;

            _lblName.color = new Color(255f, 255f, 255f);
            _sprIcon.spriteName = string.Empty;
        }
    }
}
