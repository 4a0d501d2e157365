/*
 * Holds the state of a guild raid battle in static fields: the player's team copied from the raid
 * party, the rival team built from server data, and flags and results for the current fight.
 * SetGroupData fills the player's team. SetRaidData resets the result fields and creates the boss
 * as the rival team's first member. The two ToJsonString methods then serialize both teams'
 * current HP and cooldowns. InitTeamData and EndRaidBattleToDialogOpen tear the battle down,
 * destroying rival actors but only hiding the player's.
 */
using UnityEngine;

/// <summary>
/// 원정 전투 팀 정보
/// </summary>
public class GuildRaidBattleTeaminfo
{
    /// <summary>
    /// Recomputed on each read as the sum of the members' battle points, with null slots skipped.
    /// </summary>
    public int battlePoint { get { return GuildRaidManager.CalcTotalBattlePoint(group); } }
    public UserDefault targetInfo;
    public CActor[] group = new CActor[5];
    public FormationType formation;

    /// <summary>
    /// Destroys each member's GameObject; the array slots keep their references.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < group.Length; ++i)
        {
            if (group[i] != null)
            {
                GameObject.Destroy(group[i].gameObject);
            }
        }
    }
}

/// <summary>
/// 원정 보상 정보
/// </summary>
public class GuildRaidRewardData
{
    public System.Collections.Generic.List<InvenItemInfo> itemList = new System.Collections.Generic.List<InvenItemInfo>();
}

public class GuildRaidManager : MonoSingleton<GuildRaidManager>
{
	public static string RaidId = string.Empty;
    public static string RaidName = string.Empty;
    public static string RandomStr = string.Empty;
    public static int BattleDamage = 0;
    public static bool IsOpenRaidBattle = false;
    public static bool Result = false;


    public static GuildRaidBattleTeaminfo MyBattleTeamInfo = new GuildRaidBattleTeaminfo();                 //아즈르 팀
    public static GuildRaidBattleTeaminfo RivalBattleTeamInfo = new GuildRaidBattleTeaminfo();              //적 팀

    public static void EndRaidBattleToDialogOpen()
    {
        // Runs once per open battle: the flag is cleared after the raid dialog is popped and the
        // rival team destroyed.
        if (IsOpenRaidBattle == true)
        {
            GuildPop.pop("GuildRaid");
            RivalBattleTeamInfo.Clear();
            IsOpenRaidBattle = false;
        }
    }

    public static void SetGroupData()
    {
        PartyGroup party = PlayerPartyManager.GetPartyGroup(PlayerPartyManager.PGI_RAID);
        // Copies the raid party's first five members into the fixed five-slot team, replacing
        // whatever was there.
        for (int i = 0; i < 5; ++i)
        {
            MyBattleTeamInfo.group[i] = party.Members[i];
        }
        MyBattleTeamInfo.formation = ConvertStringToFormationType(party.Formation);
    }

    public static void SetRaidData(JSONObject data)
    {
        TELSAVAN.Log(data.ToString());
        BattleDamage = 0;
        Result = false;
        RaidName = data["name"].str;
        RandomStr = data["random_str"].str;

        // Without boss_battle_data, only the name, the random string and the reset results change;
        // the rival team is left as it was.
        JSONObject bossData = data.GetField("boss_battle_data");
        if (bossData)
        {
            JSONObject monsterData = bossData.GetField("monster");
            CActor boss = CreateRivalMonster(monsterData);
            // The boss is parented under the manager's own object and kept inactive. boss_scale
            // multiplies its current scale, so 1.5 makes it 1.5 times its prefab size.
            boss.transform.parent = instance.transform;
            boss.SetActive(false);
            boss.Status.IsBOSS = bossData["boss"].b;
            boss.transform.localScale *= bossData["boss_scale"].f;

            // Clear runs before the boss is stored, since clearing afterwards would destroy the
            // new boss as well.
            RivalBattleTeamInfo.Clear();
            RivalBattleTeamInfo.group[0] = boss;
        }
    }

    #region Util
    public static FormationType ConvertStringToFormationType(string formation_str)
    {
        if (formation_str == null)
        {
            TELSAVAN.LogError("formation_str is null!!!");
            return FormationType.None;
        }

        // Enum.IsDefined is case-sensitive, so only an exact member name reaches the
        // case-insensitive Parse. Anything else, including a name in different case, logs an error
        // and returns None.
        if (System.Enum.IsDefined(typeof(FormationType), formation_str))
        {
            return (FormationType)System.Enum.Parse(typeof(FormationType), formation_str, true);
        }

        TELSAVAN.LogError("wrong formation = " + formation_str);
        return FormationType.None;
    }

	/// <summary>
	/// 원정 팀의 전투력을 산출한다.
	/// </summary>
    public static int CalcTotalBattlePoint(CActor[] actors) 
	{
        int battlePoint = 0;
        foreach (CActor actor in actors)
        {
			if (actor == null)
				continue;
			
            // NOTE: 산출 공식
            battlePoint += actor.GetBattlePoint();
        }

        return battlePoint;
    }

    /// <summary>
    /// 원정 전투 시작 보낼 자신의 캐릭터에 대한 상황 정보
    /// </summary>
    public static string MyBattleStatInfoToJsonString()
    {
        CActor[] actors = MyBattleTeamInfo.group;

        JSONObject root = new JSONObject(JSONObject.Type.OBJECT);

        // The output looks like {"data":[{"id":...,"type":...,"re_hp":...,"cool_time":...}]}, with
        // one entry per filled slot. Heroes are reported with type "User" and other actors with
        // their own TYPE.
        JSONObject memberInfos = new JSONObject (JSONObject.Type.ARRAY);
        for (int i = 0; i < actors.Length; i++) {

            if (actors[i] != null) {

                JSONObject memberInfo = new JSONObject (JSONObject.Type.OBJECT);
                memberInfo.AddField ("id", actors[i].Status.CHARID);
                if (actors[i].Status.TYPE == "Hero")
                {
                    memberInfo.AddField("type", "User");
                }
                else
                {
                    memberInfo.AddField("type", actors[i].Status.TYPE);
                }
                memberInfo.AddField ("re_hp", actors[i].Cru_HP);
                memberInfo.AddField ("cool_time", actors[i].Cru_Turn);
                memberInfos.Add(memberInfo);
            }
        }

        root.AddField ("data", memberInfos);

        return root.ToString();
    }

    /// <summary>
    /// 원정 전투 시작 보낼 상대방 몬스터에 대한 정보
    /// </summary>
    public static string RivalBattleStatInfoToJsonString()
    {
        // The output nests under data. Hero actors write their CHARID, HP and cooldown into
        // target_info, and every other actor becomes an entry in the monster array keyed by its
        // Status.ID.
        CActor[] actors = RivalBattleTeamInfo.group;

        JSONObject root = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject dataField = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject userinfo = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject monsterInfos = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < actors.Length; ++i)
        {
            if (actors[i] != null)
            {
                if (actors[i] is CHero)
                {
                    userinfo.AddField("id", actors[i].Status.CHARID);
                    userinfo.AddField("re_hp", actors[i].Cru_HP);
                    userinfo.AddField("cool_time", actors[i].Cru_Turn);
                }
                else
                {
                    JSONObject monsterInfo = new JSONObject(JSONObject.Type.OBJECT);
                    monsterInfo.AddField("id", actors[i].Status.ID);
                    monsterInfo.AddField("re_hp", actors[i].Cru_HP);
                    monsterInfo.AddField("cool_time", actors[i].Cru_Turn);

                    monsterInfos.Add(monsterInfo);
                }
            }
        }

        dataField.AddField("target_info", userinfo);
        dataField.AddField("monster", monsterInfos);

        root.AddField("data", dataField);

        return root.ToString();
    }

    public static bool IsExistMember()
    {
        foreach (CActor actor in MyBattleTeamInfo.group)
        {
            if (actor != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Matches by CHARID rather than by reference, so a different instance of the same character
    /// counts as present.
    /// </summary>
    public static bool IsExist(CActor actor)
    {
        foreach (CActor a in MyBattleTeamInfo.group)
        {
            if (a != null)
            {
                if (a.Status.CHARID == actor.Status.CHARID)
                    return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Rival actors are destroyed, while the player's members are only deactivated, since they are
    /// the raid party's own actors.
    /// </summary>
    public static void InitTeamData()
    {
        RivalBattleTeamInfo.Clear();

        for (int i = 0; i < MyBattleTeamInfo.group.Length; ++i)
        {
            if (MyBattleTeamInfo.group[i] != null)
            {
                MyBattleTeamInfo.group[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Turns the server's monster JSON into an enemy actor. Numeric fields are read as floats and
    /// truncated to int. HP and MaxHP both get the hp value, so the boss starts at full health.
    /// </summary>
    static CActor CreateRivalMonster(JSONObject _monster)
    {
        string _monster_id = _monster["id"].str;
        CMonster monster = ActorManager.CreateEnemyMonster(_monster_id);

        monster.Status.ID = _monster_id;
        monster.Status.IFF = IFFType.Enemy;
        monster.Status.TYPE = "Monster";
        monster.Status.CLASS = "Attack";

        monster.Status.GRADE = (int)_monster["grade"].n;
        monster.Status.LV = (int)_monster["level"].n;
        monster.Status.ATK = (int)_monster["attack"].n;
        monster.Status.DEF = (int)_monster["defence"].n;

        CStatus status = monster.Status;
        int result_hp = (int)_monster["hp"].n;
        monster.Status.HP = result_hp;
        status.MaxHP = result_hp;

        monster.Status.EVADE = (int)_monster["evade"].n;
        monster.Status.CRI = (int)_monster["cri"].n;
        monster.Status.CRIDG = (int)_monster["cri_dmg"].n;
        monster.Status.BattlePoint = (int)_monster["battle_point"].n;

        // Immunities and stat amplification come from the raid's static data. When none is found,
        // an error is logged and the monster is returned without them.
        GuildRaidInfo inf = GuildRaidInfoData.GetData(monster.Status.ID);
        if (inf != null)
        {
            monster.CastPassiveImmune(inf.Boss.Immune);
            monster.SetStatAmpEffect(inf.Boss.AmpInfo);
        }
        else
        {
            TELSAVAN.LogError("GuildRaidInfo is null = " + monster.Status.ID);
        }

        return monster;
    }
    #endregion
}
