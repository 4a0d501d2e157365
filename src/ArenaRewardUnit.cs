/*
 * Shows the rewards for one rank bracket: the rank or rank range, then one widget per reward type
 * present, laid out left to right.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArenaRewardUnit : MonoBehaviour
{
    public UILabel Rank;
    public GameObject Crystal;
    public GameObject Gold;
    public GameObject ArenaPoint;
    public GameObject Material;

    /// <summary>
    /// Maps reward type names to their widgets. It is filled in Awake, so SetData has to run after
    /// Awake, and every RewardType has to be one of the four keys.
    /// </summary>
    public Dictionary<string, GameObject> Rewards = new Dictionary<string, GameObject>();

    void Awake()
    {
        Rewards.Add("Crystal", Crystal);
        Rewards.Add("Gold", Gold);
        Rewards.Add("ArenaPoint", ArenaPoint);
        Rewards.Add("Material", Material);
    }

    public void SetData(ArenaRewardInfo info)
    {
        // A single-rank bracket prints one number; otherwise the range prints as Min~Max.
        if (info.Rank.Min == info.Rank.Max)
            Rank.text = LocalizeManager.Translate("{0:#,0}위 :", info.Rank.Min);
        else
            Rank.text = LocalizeManager.Translate("{0:#,0}~{1:#,0}위 :", info.Rank.Min, info.Rank.Max);

        foreach (var reward in info.Reward)
        {
            SetReward(reward);
        }
        RewardSort();
    }

    void SetReward(ArenaReward reward)
    {
        GameObject go = Rewards[reward.RewardType];
        go.SetActive(true);

        // Only material rewards change their icon, which is looked up by reward id.
        if (reward.RewardType == "Material")
        {
            UISprite sp = go.GetComponentInChildren<UISprite>();
            sp.spriteName = MaterialData.GetData(reward.Id).Icon;
        }

        UILabel lb = go.GetComponentInChildren<UILabel>();
        lb.text = reward.Count.ToString("#,0");
    }

    /// <summary>
    /// Places active widgets side by side from x = 0, each shifted by the summed width of the
    /// active widgets before it. Widths 80 and 60 put the third widget at x = 140.
    /// </summary>
    void RewardSort()
    {
        int sumWidth = 0;

        foreach (var kv in Rewards)
        {
            GameObject go = kv.Value;
            if (!go.activeSelf)
                continue;

            go.transform.localPosition = Vector3.right * sumWidth;
            sumWidth += go.GetComponent<UIWidget>().width;
        }
    }
}
