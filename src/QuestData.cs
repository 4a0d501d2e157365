/*
 * Quest definitions, each with goal and reward lists, are kept in a static list and an Id
 * dictionary. Load clears both, fills the class from JSON and runs PrepareData, which runs each
 * quest's own PrepareData and indexes the quest. GetData then looks up by Id and logs an error on
 * a miss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestGoal
{
    public string Id;
    public string ClearType;
    public int Count;
    public string Desc;
}

public class QuestReward
{
    public string Id;
    public string RewardType;
    public int Count;
    public string Desc;
}

public class QuestInfo
{
   
    public string Id; 
    public int OpenLevel; 
    public int ShowLevel; 
    public string Stage; 
    public string Name; 
    public string Type; 
    public string QuestNpc; 
    public string RewardNpc;
    public string ListDesc;
    public string Next;
    public string Before;
    public string PecoQuest;
    public string PecoReward;
    public List<string> QuestDesc = new List<string>();
    public List<string> RewardDesc = new List<string>(); 

    public List<QuestGoal> Quest = new List<QuestGoal>();
    public List<QuestReward> Reward = new List<QuestReward>();

    /// <summary>
    /// Linear scan that returns the first goal with this Id, or null for an empty Id or no match.
    /// GetReward works the same way on the reward list.
    /// </summary>
    public QuestGoal GetGoal(string goalId)
    {
        if (string.IsNullOrEmpty(goalId))
        {
            return null;
        }

        for (int i = 0; i < Quest.Count; ++i)
        {
            if (Quest[i].Id == goalId)
            {
                return Quest[i];
            }
        }

        return null;
    }

    public QuestReward GetReward(string rewardId)
    {
        if (string.IsNullOrEmpty(rewardId))
        {
            return null;
        }

        for (int i = 0; i < Reward.Count; ++i)
        {
            if (Reward[i].Id == rewardId)
            {
                return Reward[i];
            }
        }

        return null;
    }

    public void PrepareData()
    {
    }
}

public class QuestData : GameData
{
    static Dictionary<string, QuestInfo> InfoContents = new Dictionary<string, QuestInfo>();
    public static List<QuestInfo> QuestInfoList = new List<QuestInfo>();

    /// <summary>
    /// Appends without indexing, so GetData finds the quest only after PrepareData.
    /// </summary>
    public static void AddData(QuestInfo info)
    {
        QuestInfoList.Add(info);
    }
    public static QuestInfo GetData(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        QuestInfo foundInfo = null;

        InfoContents.TryGetValue(id, out foundInfo);


        if (foundInfo == null)
        {
            TELSAVAN.LogError("QuestInfo not found!  = " + id);
        }

        return foundInfo;
    }

    /// <summary>
    /// Does not clear the dictionary, so a second call without Load's clearing would add the same
    /// Ids again and Dictionary.Add would throw. Ids must be unique and non-null.
    /// </summary>
    public static void PrepareData()
    {
        for (int i = 0; i < QuestInfoList.Count; ++i)
        {
            QuestInfoList[i].PrepareData();
            InfoContents.Add(QuestInfoList[i].Id, QuestInfoList[i]);			
        }
    } 

    public static void Load( fastJSON.JsonData json)
    {
        InfoContents.Clear();
        QuestInfoList.Clear();

        json.FillObject<QuestData>();
        PrepareData();

		TELSAVAN.Log("[ QuestData ] Loaded!");
    }    
}
