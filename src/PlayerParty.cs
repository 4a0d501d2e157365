/*
 * Keeps the player's party setups in a static table of PartyGroup entries keyed by group index,
 * each with five actor slots and a formation name. InitDefaultParty must build the table before
 * lookups, since GetPartyGroup, AddMember and AddGroup only work on keys already present. AddGroup
 * resolves slot strings into actors through the player hero, the ally monster list or the hero
 * list, and CurParty records the last group asked for.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyGroup
{
	public int		Index;
	public string	Name;
	public string	Formation;
	/// <summary>
	/// Fixed five slots; an empty slot is null and GetPartyCount skips it.
	/// </summary>
	public CActor[]	Members = new CActor[5];

	public PartyGroup(int index, string name)
	{
		Index = index;
		Name = name;
		Formation = "Attack";
	}
	
	public int GetPartyCount()
	{
		int cnt = 0;
		for(int i=0; i<5; i++)
		{
			if(Members[i] != null)
				cnt++;
		}
		return cnt;
	}
}
	
public class PlayerPartyManager : MonoSingleton<PlayerPartyManager>
{
	public static int PGI_STAGE = 0;
	public static int PGI_LABYLINTH = 1;
	public static int PGI_RAID = 2;
	public static int PGI_MAX = 3;
	/// <summary>
	/// Keys run 0 to 3 after InitDefaultParty; IsExist and RemoveParty index it by loop position
	/// and rely on those consecutive keys.
	/// </summary>
	static Dictionary<int, PartyGroup> partyGroupList = new Dictionary<int, PartyGroup>();
	
	public static int MaxPartyGroup
	{
		get { return partyGroupList.Count; }
	}	
	
	public static int CurParty = 0;
	
	public static void InitDefaultParty()
	{
		partyGroupList.Clear();
		partyGroupList.Add(PGI_STAGE, new PartyGroup(PGI_STAGE, "Stage"));
		partyGroupList.Add(PGI_LABYLINTH, new PartyGroup(PGI_LABYLINTH, "Labyrinth"));
		partyGroupList.Add(PGI_RAID, new PartyGroup(PGI_RAID, "GuildRaid"));
		// The group at index PGI_MAX exists with an empty name, so MaxPartyGroup reports 4.
		partyGroupList.Add(PGI_MAX, new PartyGroup(PGI_MAX, string.Empty));
	}
	
	public static void Clear()
	{
		partyGroupList.Clear();
	} 
	
	public static PartyGroup GetPartyGroup()
	{
		return GetPartyGroup(CurParty);
	}
	/// <summary>
	/// CurParty changes even when the index has no group, in which case null is returned and a log
	/// line written.
	/// </summary>
	public static PartyGroup GetPartyGroup(int index)
	{
		CurParty = index;
		if(partyGroupList.ContainsKey(CurParty))
		{
			return partyGroupList[CurParty];
		}
		TELSAVAN.Log("partygroup not found!!!");
		return null;
	}
	
	public static void AddMember(int groupNum, int partySlot, CActor allyMon)
	{
		if(partyGroupList.ContainsKey(groupNum))
		{
			if(partySlot < 0 || partySlot >= partyGroupList[groupNum].Members.Length)
			{
				TELSAVAN.Log("addMember failed!!! : partySlot ("+partySlot+")");
				return;
			}
			partyGroupList[groupNum].Members[partySlot] = allyMon;
		}
		else
		{
			TELSAVAN.Log("addMember failed!!! : groupNum ("+groupNum+")");
		}
	}

	/// <summary>
	/// An unknown groupType falls back to group 0 (Stage). All five slots are cleared and then
	/// refilled: "player" puts the hero there, and any other non-empty id is looked up first among
	/// ally monsters and then among created heroes.
	/// </summary>
	public static void AddGroup(string groupType, string formation, string slot1, string slot2, string slot3, string slot4, string slot5)
	{
		if(formation == null) { TELSAVAN.LogError("formation is null = "+groupType); }
		int groupNum = 0;
		if(groupType == "Stage")
			groupNum = PGI_STAGE;
		else if(groupType == "Labyrinth")
			groupNum = PGI_LABYLINTH;
		else if(groupType == "GuildRaid")
			groupNum = PGI_RAID;

		if(partyGroupList.ContainsKey(groupNum))
		{
			partyGroupList[groupNum].Formation = formation;
			partyGroupList[groupNum].Members[0] = null;
			partyGroupList[groupNum].Members[1] = null;
			partyGroupList[groupNum].Members[2] = null;
			partyGroupList[groupNum].Members[3] = null;
			partyGroupList[groupNum].Members[4] = null;

			if(string.IsNullOrEmpty(slot1) == false)
			{
				if(slot1 == "player")
				{
					partyGroupList[groupNum].Members[0] = PlayerHeros.Player;
				}
				else
				{
                    AllyMonster mon = PlayerAllyMonList.GetMon(slot1, false);
                    if (mon != null)
                        partyGroupList[groupNum].Members[0] = mon.GetActor();
                    else
                        partyGroupList[groupNum].Members[0] = PlayerHeros.FindCreated(slot1);
				}
			}
			if(string.IsNullOrEmpty(slot2) == false)
			{
				if(slot2 == "player")
				{
					partyGroupList[groupNum].Members[1] = PlayerHeros.Player;
				}
				else
				{
					AllyMonster mon = PlayerAllyMonList.GetMon(slot2, false);
					if (mon != null)
						partyGroupList[groupNum].Members[1] = mon.GetActor();
					else
						partyGroupList[groupNum].Members[1] = PlayerHeros.FindCreated(slot2);
				}
			}
			if(string.IsNullOrEmpty(slot3) == false)
			{
				if(slot3 == "player")
				{
					partyGroupList[groupNum].Members[2] = PlayerHeros.Player;
				}
				else
				{
					AllyMonster mon = PlayerAllyMonList.GetMon(slot3, false);
					if (mon != null)
						partyGroupList[groupNum].Members[2] = mon.GetActor();
					else
						partyGroupList[groupNum].Members[2] = PlayerHeros.FindCreated(slot3);
				}
			}
			if(string.IsNullOrEmpty(slot4) == false)
			{
				if(slot4 == "player")
				{
					partyGroupList[groupNum].Members[3] = PlayerHeros.Player;
				}
				else
				{
					AllyMonster mon = PlayerAllyMonList.GetMon(slot4, false);
					if (mon != null)
						partyGroupList[groupNum].Members[3] = mon.GetActor();
					else
						partyGroupList[groupNum].Members[3] = PlayerHeros.FindCreated(slot4);
				}
			}
			if(string.IsNullOrEmpty(slot5) == false)
			{
				if(slot5 == "player")
				{
					partyGroupList[groupNum].Members[4] = PlayerHeros.Player;
				}
				else
				{
					AllyMonster mon = PlayerAllyMonList.GetMon(slot5, false);
					if(mon !=null)
						partyGroupList[groupNum].Members[4] = mon.GetActor();
					else
						partyGroupList[groupNum].Members[4] = PlayerHeros.FindCreated(slot5);
				}
			}
		}
		else
		{
			TELSAVAN.Log("addMember failed!!! : groupNum ("+groupNum+")");
		}
	}

	/// <summary>
	/// Matching is by CHARID, not by reference. The current-group path reads the table with
	/// CurParty directly, so that key must exist or the dictionary indexer throws.
	/// </summary>
	public static bool IsExist(CActor actor, bool isCurGroup = false)
	{
		if(isCurGroup)
		{
			for(int i=0; i<partyGroupList[CurParty].Members.Length; i++)
			{
				if(partyGroupList[CurParty].Members[i] != null && partyGroupList[CurParty].Members[i].Status.CHARID == actor.Status.CHARID)
					return true;
			}
		}
		else
		{
			for(int i=0; i<partyGroupList.Count; i++)
			{
				for(int j=0; j<partyGroupList[i].Members.Length; j++)
				{
					if(partyGroupList[i].Members[j] != null && partyGroupList[i].Members[j].Status.CHARID == actor.Status.CHARID)
						return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Clears every slot holding an actor with the same CHARID, in all groups or only groupId, then
	/// removes the actor through PlayerHeros.DelMember even if no slot matched.
	/// </summary>
	public static void RemoveParty(CActor actor, int groupId = -1)
	{
		// An unknown groupId returns before anything changes, so DelMember is not called.
		if(groupId != -1 && partyGroupList.ContainsKey(groupId) == false) return;

		for(int i=0; i<partyGroupList.Count; i++)
		{
			if(groupId != -1 && i != groupId) continue;
			for(int j=0; j<partyGroupList[i].Members.Length; j++)
			{
				if(partyGroupList[i].Members[j] == null) continue;
				if(partyGroupList[i].Members[j].Status.CHARID == actor.Status.CHARID)
				{
					partyGroupList[i].Members[j] = null;
				}
			}
		}

        PlayerHeros.DelMember(actor);
	}
}
