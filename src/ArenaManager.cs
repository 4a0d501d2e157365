/*
 * Holds the client's arena state between scenes and fills it from the web server's arena replies.
 * Req_ArenaInfo rebuilds the own attack and defence teams from ids that PlayerHeros resolves.
 * Req_ArenaSearch replaces the rival teams with newly built enemy actors, hidden under this
 * object. Res_ArenaEnd takes the rank from a won fight. All three pass through SetLimitData, which
 * overwrites only the fields a reply contains. Update counts prog_time down so that isEnableBattle
 * turns true at zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Arena state between the arena scenes: own attack/defence teams, the searched rivals, the daily
/// limit, the cooldown until the next fight and the rank.
/// arena_info: {"arena_limit","max_arena_limit","arena_point","rank","prog_time",
///   "attack"/"defence": {"ally_formation","monster_one".."monster_five"} ("player" = the hero),
///   "today_reward": [{"reward_type","id","count"}] (optional)}.
/// arena_search: {"rival":[{"target_info": char_info + "ally_formation", "monster":[{"id":"player"} or
///   a monster with its stats], "rank","battle_point","random_str"}], "prog_time" (optional)}.
/// arena_end (win): {"before_rank","after_rank","gold","arena_point","arena_limit","prog_time"}.
/// </summary>
public class ArenaManager : MonoSingleton<ArenaManager>
{
	/// <summary>
	/// SetMyTeam writes slots 0 to 4 by index, so each team's group must hold at least five
	/// entries.
	/// </summary>
	public ArenaBattleTeaminfo MyAttackTeamInfo = new ArenaBattleTeaminfo();
	public ArenaBattleTeaminfo MyDefenceTeamInfo = new ArenaBattleTeaminfo();
	public List<ArenaBattleTeaminfo> RivalTeamInfos = new List<ArenaBattleTeaminfo>();

	public int SelectIndex = 0;
	public string HistoryString = string.Empty;

	public int arena_limit;
	public int max_arena_limit;
	public int arena_point;
	public int arena_rank;
	public float prog_time;		// seconds until the next fight

	public JSONObject WinRewardData = null;
	public JSONObject TodayReward = null;

	public int rank { get { return arena_rank; } }
	/// <summary>
	/// prog_time starts at 0, so fighting is allowed until a reply sets a countdown.
	/// </summary>
	public bool isEnableBattle { get { return prog_time <= 0; } }

	void Update()
	{
		// Unscaled time keeps the countdown running when the time scale is slowed or paused. The
		// clamp stops it at zero: 0.3 s left with a 0.5 s frame gives 0, not -0.2.
		if (prog_time > 0)
			prog_time = Mathf.Max(0f, prog_time - Time.unscaledDeltaTime);
	}

	/// <summary>
	/// Rivals are dropped (their actors destroyed); the own teams only let go of their members.
	/// </summary>
	public void Clear()
	{
		foreach (ArenaBattleTeaminfo info in RivalTeamInfos)
			info.Clear();
		RivalTeamInfos.Clear();
		// The own teams' slots point at members resolved from PlayerHeros, so only the references
		// are dropped here.
		Array.Clear(MyAttackTeamInfo.group, 0, MyAttackTeamInfo.group.Length);
		Array.Clear(MyDefenceTeamInfo.group, 0, MyDefenceTeamInfo.group.Length);
		SelectIndex = 0;
	}

	public bool IsExist(string groupType, CActor actor)
	{
		if (actor == null)
			return false;

		// Any value other than exactly "Attack" (case-sensitive) selects the defence team.
		ArenaBattleTeaminfo info = groupType == "Attack" ? MyAttackTeamInfo : MyDefenceTeamInfo;
		foreach (CActor member in info.group)
		{
			// Members match by CHARID, not by reference, so another actor object of the same
			// character also counts as present.
			if (member != null && member.Status.CHARID == actor.Status.CHARID)
				return true;
		}
		return false;
	}

	public void Req_ArenaInfo(Action onEnd)
	{
		ClientNet.webServer.REQ_ArenaInfo((int rcode, JSONObject data) =>
		{
			// On a nonzero rcode nothing is updated and onEnd is never called.
			if (rcode != 0)
				return;

			SetLimitData(data);
			// This runs before SetMyTeam, which looks members up with
			// PlayerHeros.GetMemberFromAll.
			PlayerHeros.RefreshAllMemberList();
			SetMyTeam(MyAttackTeamInfo, data["attack"]);
			SetMyTeam(MyDefenceTeamInfo, data["defence"]);
			// A missing or empty today_reward array leaves TodayReward null, so null means no
			// reward.
			TodayReward = data.HasField("today_reward") && data["today_reward"].Count > 0 ? data["today_reward"] : null;

			if (onEnd != null)
				onEnd();
		});
	}

	public void Req_ArenaSearch(Action onEnd)
	{
		ClientNet.webServer.REQ_ArenaSearch((int rcode, JSONObject data) =>
		{
			if (rcode != 0)
				return;

			// Old rivals are released only after a successful reply, so a failed search keeps the
			// previous list.
			foreach (ArenaBattleTeaminfo info in RivalTeamInfos)
				info.Clear();
			RivalTeamInfos.Clear();

			SetLimitData(data);
			foreach (JSONObject rival in data["rival"].list)
				RivalTeamInfos.Add(CreateRivalTeam(rival));

			if (onEnd != null)
				onEnd();
		});
	}

	/// <summary>
	/// A won fight: the new rank and points; a better rank is shown when the arena opens again.
	/// </summary>
	public void Res_ArenaEnd(int rcode, JSONObject data)
	{
		if (rcode != 0 || data == null)
			return;

		SetLimitData(data);
		// Ranks shrink as they improve, and after_rank overrides any rank SetLimitData just read.
		// With before_rank 12 and after_rank 9, 9 < 12, so the reply is kept in WinRewardData; 12
		// to 12 keeps nothing.
		if (data.HasField("after_rank"))
		{
			arena_rank = (int)data["after_rank"].n;
			if (data["after_rank"].n < data["before_rank"].n)
				WinRewardData = data;
		}
	}

	void SetLimitData(JSONObject data)
	{
		// Each field is written only when the reply has it, so a partial reply leaves the rest as
		// they were. Counts are truncated to int; prog_time keeps its fraction.
		if (data.HasField("arena_limit")) arena_limit = (int)data["arena_limit"].n;
		if (data.HasField("max_arena_limit")) max_arena_limit = (int)data["max_arena_limit"].n;
		if (data.HasField("arena_point")) arena_point = (int)data["arena_point"].n;
		if (data.HasField("rank")) arena_rank = (int)data["rank"].n;
		if (data.HasField("prog_time")) prog_time = data["prog_time"].f;
	}

	/// <summary>
	/// The key order fixes the slot order: monster_one fills group[0] and monster_five fills
	/// group[4].
	/// </summary>
	static readonly string[] ms_Slots = { "monster_one", "monster_two", "monster_three", "monster_four", "monster_five" };

	void SetMyTeam(ArenaBattleTeaminfo info, JSONObject team)
	{
		// The slots are emptied first, so a null team leaves the team empty and its formation
		// unchanged.
		Array.Clear(info.group, 0, info.group.Length);
		if (team == null || team.IsNull)
			return;

		info.formation = ConvertStringToFormationType(team["ally_formation"].str);
		for (int i = 0; i < ms_Slots.Length; ++i)
		{
			// A missing or empty key leaves the slot null; "player" maps to the hero itself, and
			// any other id to a member found by GetMemberFromAll.
			string id = team.HasField(ms_Slots[i]) ? team[ms_Slots[i]].str : string.Empty;
			if (id == "player")
				info.group[i] = PlayerHeros.Player;
			else if (!string.IsNullOrEmpty(id))
				info.group[i] = PlayerHeros.GetMemberFromAll(id);
		}
	}

	ArenaBattleTeaminfo CreateRivalTeam(JSONObject rival)
	{
		ArenaBattleTeaminfo info = new ArenaBattleTeaminfo();
		JSONObject target = rival["target_info"];
		info.targetInfo = PlayerHeros.JsonToUserDefault(target);
		// The formation is read from target_info, not from the rival record itself.
		info.formation = ConvertStringToFormationType(target["ally_formation"].str);
		info.rank = (int)rival["rank"].n;
		info.battlePoint = (int)rival["battle_point"].n;
		info.random_str = rival["random_str"].str;

		List<JSONObject> monsters = rival["monster"].list;
		// The loop stops at the shorter of the reply's list and the group, so extra monsters are
		// ignored and missing ones leave null slots.
		for (int i = 0; i < monsters.Count && i < info.group.Length; ++i)
		{
			CActor actor;
			if (monsters[i]["id"].str == "player")
			{
				actor = PlayerFriends.AddFriend(PlayerHeros.JsonToUserDefault(target), false);
			}
			else
			{
				actor = CreateRivalMonster(monsters[i]);
			}
			// Every rival actor is marked Enemy, parented here, and hidden with its nickname off.
			actor.Status.IFF = IFFType.Enemy;
			actor.transform.parent = transform;
			actor.ShowNickname(false);
			actor.SetActive(false);
			info.group[i] = actor;
		}
		return info;
	}

	static CActor CreateRivalMonster(JSONObject mon)
	{
		string id = mon["id"].str;
		// The reply's stats overwrite what CreateAllyMonster set, and HP starts full at the given
		// hp.
		CMonster monster = ActorManager.CreateAllyMonster(id, true);
		CStatus status = monster.Status;
		status.ID = id;
		status.TYPE = "Monster";
		status.CLASS = mon["class"].str;
		status.GRADE = (int)mon["grade"].n;
		status.LV = (int)mon["level"].n;
		status.ATK = (int)mon["attack"].n;
		status.DEF = (int)mon["defence"].n;
		status.MaxHP = status.HP = (int)mon["hp"].n;
		status.EVADE = (int)mon["evade"].n;
		status.CRI = (int)mon["cri"].n;
		status.CRIDG = (int)mon["cri_dmg"].n;
		status.BattlePoint = (int)mon["battle_point"].n;

		List<SkillInfo> skills = new List<SkillInfo>();
		// skill_list is optional; without it an empty list is passed to SkillItem_AddSkill.
		if (mon.HasField("skill_list"))
		{
			foreach (JSONObject skill in mon["skill_list"].list)
				skills.Add(PlayerHeros.JsonToSkillInfo(skill));
		}
		monster.SkillItem_AddSkill(skills);
		return monster;
	}

	/// <summary>
	/// A hero that only shows a player's looks (history and rank lists).
	/// </summary>
	public static CHero CreateSimpleHero(JSONObject charData)
	{
		CHero hero = ActorManager.CreateHero();
		hero.Status.NAME = charData["nick_name"].str;
		hero.Status.ID = charData["char_class"].str;
		hero.Status.CLASS = charData["class"].str;
		hero.Status.LV = (int)charData["level"].n;
		hero.Status.GRADE = (int)charData["grade"].n;
		// A missing armor_view falls back to "Newbie" and a missing weapon_view to "Sword_Newbie";
		// the four trailing slots stay empty.
		hero.PresetEquipment(charData["gender"].str, charData["face_type"].str, charData["hair_style"].str, charData["hair_color"].str,
			charData.HasField("armor_view") ? charData["armor_view"].str : "Newbie",
			charData.HasField("weapon_view") ? charData["weapon_view"].str : "Sword_Newbie",
			string.Empty, string.Empty, string.Empty, string.Empty);
		hero.SetActive(false);
		return hero;
	}

	public static FormationType ConvertStringToFormationType(string str)
	{
		// Empty or unknown names give Normal instead of letting Enum.Parse throw. Matching is
		// case-sensitive.
		if (string.IsNullOrEmpty(str) || !Enum.IsDefined(typeof(FormationType), str))
			return FormationType.Normal;
		return (FormationType)Enum.Parse(typeof(FormationType), str);
	}
}
