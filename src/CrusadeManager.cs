/*
 * Holds the crusade mode's shared state in static fields: the player's team, the rival team, the
 * rewards of the last result and the card id used by the gacha popup. Server JSON comes in through
 * RivalData, which builds hidden rival actors, and through Res_GetReward and Res_ChestReward,
 * which fill the reward lists the card popup reads. Team state goes back out through the two
 * ToJsonString methods as each remaining member's HP and cool time. InitTeamData frees the rival
 * team, hides the player's team and drops members whose Cru_HP is -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrusadeBattleTeaminfo  {	
	public UserDefault targetInfo;
	
	public CActor[] group = new CActor[5];
	
	public FormationType formation;
	
	/// <summary>
	/// Recomputed on each read from the live actors, so it follows stat changes; empty slots add
	/// nothing.
	/// </summary>
	public int battlePoint
	{
		get{
			return CrusadeManager.CalcTotalBattlePoint(group);
		}
	}

	/// <summary>
	/// Destroys each actor's GameObject as well as emptying its slot, so the team owns its actors.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < group.Length; i++)
		{
			if (group[i] != null)
			{
				GameObject.Destroy(group[i].gameObject );
				group[i] = null;
			}
		}
	}

    public int GetMemberCount()
    {
        int count = 0;

        for (int i = 0; i < this.group.Length; ++i)
        {
            if (this.group[i] != null)
                ++count;
        }

        return count;
    }
}

public class CrusadeRewardData
{
    public List<InvenItemInfo> itemList = new List<InvenItemInfo>();
}

public class CrusadeManager : MonoSingleton<CrusadeManager>  
{
    public static CrusadeStage CruStage;

    public static CrusadeBattleTeaminfo MyBattleTeamInfo = new CrusadeBattleTeaminfo();
    public static CrusadeBattleTeaminfo RivalBattleTeamInfo = new CrusadeBattleTeaminfo();

	public class _RewardData
	{
        public string Id;
        public string Type;
        public int Count;
        public int ExpireHour;
	};
	
	/// <summary>
	/// Last parsed reward list; each result call rebuilds it, and Res_ChestReward also appends the
	/// card entries to it.
	/// </summary>
	public static List<_RewardData> m_RewardData = new List<_RewardData>();

    /// <summary>
    /// Material entries from the last chest result, in the order they appear in m_RewardData;
    /// GetCardReward and SelectedChestReward index into it.
    /// </summary>
    public static List<_RewardData> m_CardRewards = new List<_RewardData>();  
    /// <summary>
    /// Id of the Material reward from the last chest result; the gacha popup moves the card with
    /// this id into the clicked spot. It keeps its old value when a chest result has no Material
    /// entry.
    /// </summary>
    public static string RewardCardId = string.Empty;
    public static string SelectedChestId = string.Empty;

    public static string GetTodayCrusadeCountString()
    {
        return LocalizeManager.Translate("오늘 남은 횟수") + " : " + VIP_Manager.crusade_count;
    }

    /// <summary>
    /// Case-insensitive parse, so names that differ only in case give the same value; an unknown
    /// name throws ArgumentException.
    /// </summary>
    public static FormationType ConvertStringToFormationType(string str)
    {
        return (FormationType)System.Enum.Parse( typeof( FormationType ), str, true );
    }

    public static int CalcTotalBattlePoint(CActor[] actors)
	{
		int totalBattlePoint = 0;
		
		foreach (CActor actor in actors)
		{
			if (actor == null) continue;
			
			totalBattlePoint += actor.GetBattlePoint();
		}
		
		return totalBattlePoint;
	}

	#region ReqAttackStart

	/// <summary>
	/// Builds {"data":[...]} with one object per member of the player's team, holding id, type,
	/// re_hp and cool_time. Empty slots are skipped, and an actor of type Hero is written with type
	/// User.
	/// </summary>
	public static string MyBattleStatInfoToJsonString()
	{
		CActor[] memberGroup = MyBattleTeamInfo.group;
		
		JSONObject data		= new JSONObject(JSONObject.Type.OBJECT);
		JSONObject datas	= new JSONObject(JSONObject.Type.ARRAY);
		
		for (int i = 0; i < memberGroup.Length; i++)
		{
			if(memberGroup[i] != null)
			{
				JSONObject jsonTemp = new JSONObject(JSONObject.Type.OBJECT);
				jsonTemp.AddField("id", memberGroup[i].Status.CHARID);
                if (memberGroup[i].Status.TYPE == "Hero")
                    jsonTemp.AddField("type", "User");
                else
                    jsonTemp.AddField("type", memberGroup[i].Status.TYPE);
				jsonTemp.AddField("re_hp", memberGroup[i].Cru_HP);
				jsonTemp.AddField("cool_time", memberGroup[i].Cru_Turn);
				datas.Add(jsonTemp);
			}
		}
		data.AddField("data", datas);
		
		return data.ToString();
	}
	/// <summary>
	/// Builds {"data":{"target_info":{...},"monster":[...]}}. The rival hero is written with id
	/// player, and the same object goes both into the monster array and under target_info; other
	/// members use Status.ID. With no hero in the team, target_info stays an empty object.
	/// </summary>
	public static string RivalBattleStatInfoToJsonString()
	{
		CActor[] memberGroup = RivalBattleTeamInfo.group;
		
		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject datas = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject targerInfo = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject monster = new JSONObject(JSONObject.Type.ARRAY);
		
		
		for (int i = 0; i < memberGroup.Length; i++)
		{
			if(memberGroup[i] != null)
			{
				if(memberGroup[i] is CHero)
				{
					targerInfo.AddField("id", "player");
					targerInfo.AddField("re_hp", memberGroup[i].Cru_HP);
					targerInfo.AddField("cool_time", memberGroup[i].Cru_Turn);
					
					monster.Add( targerInfo );
				}
				else
				{
					JSONObject jsonTemp = new JSONObject(JSONObject.Type.OBJECT);
					jsonTemp.AddField("id", memberGroup[i].Status.ID);
					jsonTemp.AddField("re_hp", memberGroup[i].Cru_HP);
					jsonTemp.AddField("cool_time", memberGroup[i].Cru_Turn);
					monster.Add(jsonTemp);
				}
			}
		}
		
		datas.AddField("target_info", targerInfo);
		datas.AddField("monster", monster);
		data.AddField("data", datas);
		
		return data.ToString();
	}
	


    public static void Reset() // 셋업
    {
        // Shows stage 1 as open and not cleared, which also scrolls the map back to its start;
        // CrusadeMap.instance must already exist.
        CrusadeMap.instance.SetOpenStage( 1f, false, false );

        for (int i = 0; i < PlayerHeros.AllMemberList.Count; ++i)
        {
            CActor member = PlayerHeros.AllMemberList[i];
            member.CalcCrusadeStat( true );
        }
    }
	#endregion

    /// <summary>
    /// Returns only the bonus gold, taken from the first hot-time event with id CrusadeGold as gold
    /// times Value percent, truncated. Example: 1000 gold with Value 50 gives 500, and 333 with 50
    /// gives 166. With no event data or no match, it returns 0.
    /// </summary>
    public static int GetGoldX2Event(int gold_Coin)
    {
        if (ServerValueListData.EventData != null)
        {
            foreach (HotTimeData item in ServerValueListData.EventData.hot_time_event)
            {
                if (item.EventId == "CrusadeGold")
                {
                    return (int)(gold_Coin * (item.Value / 100.0f));
                }
            }
        }

        return 0;
    }

    #region BattleTeam function

    /// <summary>
    /// Matches by CHARID rather than by reference, so a different actor object for the same
    /// character counts as present.
    /// </summary>
    public static bool IsExist(CActor actor)
    {
        CActor[] arrChar = MyBattleTeamInfo.group;	
        for (int i = 0; i < arrChar.Length; ++i)
        {
            if (arrChar[i] != null && arrChar[i].Status.CHARID == actor.Status.CHARID)
                return true;
        }

        return false;
    }

	/// <summary>
	/// Frees the rival actors, then hides each of the player's members. Members whose Cru_HP is -1
	/// are removed from the team but not destroyed.
	/// </summary>
	public static void InitTeamData()
	{
        RivalBattleTeamInfo.Clear();

		for(int i = 0; i < MyBattleTeamInfo.group.Length; i++)
		{
            if (MyBattleTeamInfo.group[i] != null)
            {
                MyBattleTeamInfo.group[i].SetActive(false);
                if (MyBattleTeamInfo.group[i].Cru_HP == -1)
                    MyBattleTeamInfo.group[i] = null;
            }
		}
	}

    /// <summary>
    /// Rebuilds the rival team from data.target_data. Monster entry i goes to slot i, so the list
    /// must hold at most five entries. An entry with id player becomes the rival hero built from
    /// target_info; any other entry becomes a monster. An empty list still yields the hero alone in
    /// slot 0. Each actor is then parented to the manager, parked at y = -100, has its nickname
    /// hidden and is deactivated.
    /// </summary>
    public static void RivalData(JSONObject data)
    {
        RivalBattleTeamInfo.Clear();

        JSONObject targetData = data["target_data"];
		
		JSONObject target_info = targetData["target_info"];
		RivalBattleTeamInfo.formation = ConvertStringToFormationType( target_info["ally_formation"].str );
		UserDefault targetUserDefault = PlayerHeros.JsonToUserDefault( target_info );
		RivalBattleTeamInfo.targetInfo = targetUserDefault;
		
		List<JSONObject> monsterList = targetData["monster"].list;
		for(int i=0; monsterList.Count > i; i++)
		{
			string monID = monsterList[i]["id"].str;
            if (monID == "player")
            {
                RivalBattleTeamInfo.group[i] = CreateRivalHero(target_info);
            }
			else 
            {
				RivalBattleTeamInfo.group[i] = CreateRivalMonster(monsterList[i]);
			}
		}

        if (monsterList.Count == 0)
        {
            RivalBattleTeamInfo.group[0] = CreateRivalHero(target_info);
        }


        foreach (CActor actor in RivalBattleTeamInfo.group)
        {
            if (actor != null)
            {
                actor.transform.parent = MonoSingleton<CrusadeManager>.instance.transform;
                actor.transform.position = new Vector3(0f, -100f, 0f);
                actor.ShowNickname(false);
                actor.SetActive(false);
            }
        }
    }

    public static void DeactivateRivalGroup()
    {
        foreach (CActor actor in RivalBattleTeamInfo.group)
        {
            if (actor != null)
            {
                actor.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The hero's re_hp and cool_time are read from target_info itself, not from its monster entry.
    /// </summary>
    private static CActor CreateRivalHero(JSONObject char_info)
    {
        CHero rhero = ActorManager.CreateHero();
        UserDefault botInfo = PlayerHeros.JsonToUserDefault(char_info);
        rhero = UpdateRival(botInfo, rhero, char_info);

        rhero.ChangeLayerMask("Character");
        rhero.Cru_HP = (int)char_info["re_hp"].n;
        rhero.Cru_Turn = (int)char_info["cool_time"].n;
        TELSAVAN.LogWarning(rhero.Status.NAME + " = " + rhero.Cru_HP + " - " + rhero.Cru_Turn);

        return rhero;
    }

    /// <summary>
    /// Turns a hero into an enemy copy of the rival's character, with TYPE set to Monster and IFF
    /// to Enemy. Weapon and armor ids come from weapon_view and armor_view before PresetEquipment
    /// uses them. Each stat is written to both Status and Stat, and MaxHP equals HP, so the rival
    /// starts at full health.
    /// </summary>
    private static CHero UpdateRival(UserDefault userDefault, CHero rhero, JSONObject char_info)
    {	
        rhero.gameObject.name = userDefault.Name;

        #region --------------- set status
        rhero.Status.TYPE = "Monster";

        rhero.Status.IFF = IFFType.Enemy;
        rhero.Status.CHARID = userDefault.CharId;
        rhero.Status.ID = userDefault.Id;
        rhero.Status.NAME = userDefault.Name;
        rhero.Status.CLASS = userDefault.Class;
        rhero.Status.BattlePoint = userDefault.BattlePoint;
        rhero.Status.ATTR = userDefault.Attr;

        rhero.Status.LeaderSkillId = userDefault.LeaderSkillId;
        rhero.Status.LeaderSkillLV = userDefault.LeaderSkillLV;

        userDefault.WeaponId = char_info["weapon_view"].str;
        userDefault.ArmorId = char_info["armor_view"].str;

        rhero.SetSkillInfo(userDefault.SkillList);

        rhero.PresetEquipment(userDefault.Gender,
                            userDefault.FaceType,
                            userDefault.HairStyle,
                            userDefault.HairColor,
                            userDefault.ArmorId,
                            userDefault.WeaponId,
                            string.Empty,
                            string.Empty, string.Empty,
                            string.Empty);

        rhero.Status.LV = userDefault.Lv;
        rhero.Status.ATK = rhero.Stat.ATK = userDefault.ATK;
        rhero.Status.DEF = rhero.Stat.DEF = userDefault.DEF;
        rhero.Status.HP = rhero.Stat.HP = userDefault.HP;
        rhero.Status.MaxHP = rhero.Status.HP;
        rhero.Status.EVADE = rhero.Stat.EVADE = userDefault.EVADE;
        rhero.Status.CRI = rhero.Stat.CRI = userDefault.CRI;
        rhero.Status.CRIDG = rhero.Stat.CRIDG = userDefault.CRIDG;
        #endregion
		
        return rhero;
    }

    /// <summary>
    /// Builds a monster whose status comes straight from the entry's JSON fields. An option field
    /// is cast as a passive immunity, and skill_list is optional: an absent one gives an empty
    /// skill list.
    /// </summary>
    private static CActor CreateRivalMonster(JSONObject rmonster)
    {	
        string id = rmonster["id"].str;

        CMonster rMonster = ActorManager.CreateAllyMonster(id, true);
        #region --------------- set status
        rMonster.Status.ID = id;
        rMonster.Status.IFF = IFFType.Enemy;
        rMonster.Status.TYPE = rmonster["type"].str;
        rMonster.Status.GRADE = (int)rmonster["grade"].n;
        rMonster.Status.LV = (int)rmonster["level"].n;
        rMonster.Status.CLASS = rmonster["class"].str;
        rMonster.Status.ATK = (int)rmonster["attack"].n;
        rMonster.Status.DEF = (int)rmonster["defence"].n;
        rMonster.Status.MaxHP = rMonster.Status.HP = (int)rmonster["hp"].n;
        rMonster.Status.EVADE = (int)rmonster["evade"].n;
        rMonster.Status.CRI = (int)rmonster["cri"].n;
        rMonster.Status.CRIDG = (int)rmonster["cri_dmg"].n;
        rMonster.Status.BattlePoint = (int)rmonster["battle_point"].n;
		
        if (rmonster.HasField("option"))
            rMonster.CastPassiveImmune( rmonster["option"].str );		
		
        List<SkillInfo> skillList = new List<SkillInfo>();
        if (rmonster.HasField("skill_list"))
        {
            foreach (JSONObject skill in rmonster["skill_list"].list)
            {
                SkillInfo info = PlayerHeros.JsonToSkillInfo(skill);
                skillList.Add(info);
            }
        }
		
        rMonster.SkillItem_AddSkill(skillList);
        #endregion	
        rMonster.Cru_HP = (int)rmonster["re_hp"].n;
        rMonster.Cru_Turn = (int)rmonster["cool_time"].n;
        TELSAVAN.LogWarning(rMonster.Status.NAME + " = " + rMonster.Cru_HP + " - " + rMonster.Cru_Turn);
		
        return rMonster;
    }
    #endregion

    #region CrusadeResult
    /// <summary>
    /// Replaces m_RewardData with the entries of data.reward; each entry is read for id, type,
    /// count and expire_hour.
    /// </summary>
    private static void RewardData(JSONObject data)
	{
        List<JSONObject> rewardData		= data["reward"].list;
		int rewardCount					= rewardData.Count;

        TELSAVAN.Log("Reward Count = " + rewardCount);

        m_RewardData.Clear();
		
		for(int i = 0; i < rewardCount; i++)
		{
            _RewardData reward = new _RewardData();
            reward.Id = rewardData[i]["id"].str;
            reward.Type = rewardData[i]["type"].str;
            reward.Count = (int)rewardData[i]["count"].n;
            reward.ExpireHour = (int)rewardData[i]["expire_hour"].n;
            m_RewardData.Add( reward );
        }
	}

	/// <summary>
	/// A loss or a null payload clears the list so no stale rewards remain.
	/// </summary>
	public static void Res_GetReward(bool win,JSONObject data)
	{
        if (win && data != null)
        {
            TELSAVAN.Log("Res_GetReward = " + data.ToString());
            RewardData(data);
            UI_Utill.RecvReward(data);
        }
        else
        {
            m_RewardData.Clear();
        }
	}

    /// <summary>
    /// The order of steps matters. RewardData first rebuilds m_RewardData, and the last Material
    /// entry sets RewardCardId. Card entries are then appended to m_RewardData with ExpireHour 0.
    /// Finally, every Material entry of the combined list goes to m_CardRewards. Example: reward
    /// [Gold item, Material A] and card [Material B, Material C] give RewardCardId A and
    /// m_CardRewards [A, B, C].
    /// </summary>
    public static void Res_ChestReward(JSONObject data)
    {
        TELSAVAN.Log("Res_ChestReward = " + data.ToString());
        RewardData(data);
        UI_Utill.RecvReward(data);

        for (int i = 0; i < m_RewardData.Count; ++i)
        {
            if (m_RewardData[i].Type == "Material")
            {
                TELSAVAN.LogWarning("RewardCard = " + m_RewardData[i].Id + " - " + m_RewardData[i].Type + " - " + m_RewardData[i].Count);
                RewardCardId = m_RewardData[i].Id;
            }
        }

        m_CardRewards.Clear();

        if (data.HasField("card") && data["card"].list != null)
        {
            List<JSONObject> rewardData = data["card"].list;
            int rewardCount = rewardData.Count;

            for (int i = 0; i < rewardCount; i++)
            {
                _RewardData reward = new _RewardData();
                reward.Id = rewardData[i]["id"].str;
                reward.Type = rewardData[i]["type"].str;
                reward.Count = (int)rewardData[i]["count"].n;
                reward.ExpireHour = 0;
                m_RewardData.Add( reward );
            }
        }

        for (int i = 0; i < m_RewardData.Count; ++i )
        {
            if (m_RewardData[i].Type == "Material")
                m_CardRewards.Add( m_RewardData[i] );
        }
    }

    /// <summary>
    /// Returns the live list, so a caller that changes it alters the shared state.
    /// </summary>
    public static List<_RewardData> GetRewardData()
    {
        return m_RewardData;
    }

    /// <summary>
    /// An index at or past the end logs an error and returns null.
    /// </summary>
    public static _RewardData GetCardReward( int index )
    {
        if (m_CardRewards.Count <= index)
        {
            TELSAVAN.LogError( "CardReward out of Index!!!" );
            return null;
        }

        return m_CardRewards[index];
    }

    public static void SelectedChestReward(int index)
    {
        SelectedChestId = m_CardRewards[index].Id;
    }

    public static CActor CreateSimpleRewardModel(int index)
    {
        return null;
    }
    #endregion
}
