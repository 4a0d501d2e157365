/*
 * Keeps a static list of friend heroes as hidden actors parented under the singleton. AddFriend
 * builds a hero from a UserDefault through UpdateFriend and registers it, while Clear, DelFriend
 * and Deactivate remove, destroy or hide them. Start hooks the shared SecTimer event so each
 * friend's LastStageSec counts down. UpdateFriendCharInfo sends the listed character ids to the
 * web server and refreshes matching heroes in place with UpdateFriend. Sorting goes through one
 * comparer that reads a label stored in a static field, so that label must be set before List.Sort
 * runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

public class PlayerFriends : MonoSingleton<PlayerFriends>
{
	/// <summary>
	/// Static and shared by all callers; AddFriend only logs duplicates, so one CHARID can appear
	/// twice, and GetFriend then returns the first.
	/// </summary>
	public static List<CActor> FriendList = new List<CActor>();
	/// <summary>
	/// Read by SortFunction and set by both Sort overloads right before sorting, because a
	/// Comparison delegate takes no extra argument.
	/// </summary>
	private static string _sortMethodValue = null;

	void Start()
	{
		// Starts the timer that raises SecTimer; the handler below subtracts the event's int data
		// from each friend's LastStageSec.
		PlayerHeros.instance.startSecTimer();
		EventManager.addEventListener("SecTimer", delegate (ZEvent e)
		{
			int time = (int)e._data;
			for (int i = 0; i < FriendList.Count; i++)
			{
				if (FriendList[i] != null)
				{
					FriendList[i].Status.LastStageSec -= time;
					// Clamped at zero: a LastStageSec of 3 with an event value of 5 gives -2,
					// which is stored as 0.
					if(FriendList[i].Status.LastStageSec < 0){
						FriendList[i].Status.LastStageSec = 0;
					}
				}
			} 
		});
	}
	public static void InitList()
	{
		Clear();
	}
	/// <summary>
	/// Destroys every non-null friend object, then empties the list; InitList does nothing but call
	/// this.
	/// </summary>
	public static void Clear()
	{
		for( int i = 0; i < FriendList.Count; ++i )
		{
			if( FriendList[i] != null )
			{
				// Unity destroys the object after the current frame, but the list is emptied right
				// away below, so no stale entry stays listed.
				GameObject.Destroy(FriendList[i].gameObject);
			}
		}
		FriendList.Clear();
	}
	/// <summary>
	/// Hides friends without removing or destroying them, so GetFriend still finds them.
	/// </summary>
	public static void Deactivate()
	{
		for( int i = 0; i < FriendList.Count; ++i )
		{
			if( FriendList[i] != null )
			{
				FriendList[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Wraps the str value of each element of data into an object whose "data" field is an array
	/// holding them; an empty input list returns string.Empty rather than an empty array.
	/// </summary>
	public static string ListToString(JSONObject data)
	{		
		string list = string.Empty;
		if (data.list.Count > 0)
		{
			JSONObject datas = new JSONObject(JSONObject.Type.ARRAY);
			JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
			jsonData.AddField("data", datas);
						
			foreach (JSONObject fd in data.list)
			{
				datas.Add(fd.str);
			}
			list = jsonData.ToString();
			TELSAVAN.Log("friend_list = " + list);
		}
		return list;
	}
	/// <summary>
	/// Same shape as the overload above, built from the CHARID of each listed friend.
	/// </summary>
	public static string ListToString()
	{		
		string list = string.Empty;
		if (FriendList.Count > 0)
		{
			JSONObject data = new JSONObject(JSONObject.Type.ARRAY);
			JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
			jsonData.AddField("data", data);
						
			foreach (CActor fd in FriendList)
			{
				data.Add(fd.Status.CHARID);
			}
			list = jsonData.ToString();
			TELSAVAN.Log("friend_list = " + list);
		}
		return list;
	}
	/// <summary>
	/// Creates a hero on the Others layer and tag, fills it via UpdateFriend and spawns it at (0,
	/// -1000, 0); with addFriend false the hero is returned but not listed, so Clear and DelFriend
	/// never reach it.
	/// </summary>
	public static CHero AddFriend(UserDefault userDefault, bool addFriend = true)
	{
		CHero hero = ActorManager.CreateHero();
		hero.gameObject.layer = LayerMask.NameToLayer("Others");
		hero.gameObject.tag = "Others";
		
		hero = UpdateFriend(userDefault, hero);
		
		hero.StartSpawn(new Vector3(0, -1000, 0));
		
		if( addFriend )
		{
			AddFriend(hero);
		}
		TELSAVAN.Log("[ CREATE FRIEND ] = " + hero.Status.IFF + " - " + hero.Status.NAME + " -  (" + hero.Status.HP + "/" + hero.Status.MaxHP + ")");
		return hero;
	}
	/// <summary>
	/// Overwrites a hero's status, skills, look and stats from userDefault and returns the same
	/// hero; UpdateFriendCharInfo reuses it to refresh existing actors.
	/// </summary>
	public static CHero UpdateFriend(UserDefault userDefault, CHero friend)
	{
		friend.gameObject.name = userDefault.Name;
		friend.Status.TYPE 				= "Hero";
		friend.Status.IFF 				= IFFType.Ally;
		friend.Status.CHARID 			= userDefault.CharId;
		friend.Status.ID				= userDefault.Id;
		friend.Status.NAME 				= userDefault.Name;
		friend.Status.CLASS 			= userDefault.Class;
		
		friend.Status.LastConnectSec	= userDefault.LastConnectSec;
		friend.Status.FriendPoint 		= userDefault.FriendPoint;
		friend.Status.LastStageSec		= userDefault.LastStageSec;
		friend.Status.GuildName			= userDefault.GuildName;
		friend.Status.BattlePoint 		= userDefault.BattlePoint;
		friend.Status.LabyrinthClear 	= userDefault.LabyrinthClear;
		friend.Status.LeaderSkillId 	= userDefault.LeaderSkillId;
		friend.Status.LeaderSkillLV 	= userDefault.LeaderSkillLV;
		friend.Status.ATTR 				= userDefault.Attr;
		friend.SetSkillInfo( userDefault.SkillList );
		
		ArmorItem armor = null;
		WeaponItem weapon = null;
		AccessoryItem earring = null;
		AccessoryItem necklace = null;
		AccessoryItem ring = null;
		AccessoryItem bracelet = null;
		
		// A slot's item is looked up in Items only when its id is not empty; otherwise null goes
		// to PresetEquipment for that slot.
		if( userDefault.ArmorId != string.Empty )
		{
			armor = ((ArmorItem)userDefault.Items["armor"]);
		}
		if( userDefault.WeaponId != string.Empty )
		{
			weapon = ((WeaponItem)userDefault.Items["weapon"]);
		}
		if( userDefault.EarringId != string.Empty )
		{
			earring = ((AccessoryItem)userDefault.Items["earring"]);
		}
		if( userDefault.NecklaceId != string.Empty )
		{
			necklace = ((AccessoryItem)userDefault.Items["necklace"]);
		}
		if( userDefault.BraceletId != string.Empty )
		{
			bracelet = ((AccessoryItem)userDefault.Items["bracelet"]);
		}
		if( userDefault.RingId != string.Empty )
		{
			ring = ((AccessoryItem)userDefault.Items["ring"]);
		}
		friend.PresetEquipment( 
		                       userDefault.Gender,
		                       userDefault.FaceType,
		                       userDefault.HairStyle,
		                       userDefault.HairColor,
		                       armor,
		                       weapon,
		                       earring,
		                       necklace,
		                       bracelet,
		                       ring );
		friend.UseHelmet(userDefault.HelmetView);
		
		// Stats are written after the equipment preset, and each value is stored in both Status
		// and Stat.
		friend.Status.LV 				= userDefault.Lv;
		friend.Status.ATK 				= friend.Stat.ATK = userDefault.ATK;
		friend.Status.DEF 				= friend.Stat.DEF = userDefault.DEF;
		friend.Status.HP 				= friend.Stat.HP = userDefault.HP;
		// MaxHP takes the new HP, so every refresh leaves the friend at full health.
		friend.Status.MaxHP 			= friend.Status.HP;
		friend.Status.EVADE 			= friend.Stat.EVADE = userDefault.EVADE;
		friend.Status.CRI 				= friend.Stat.CRI = userDefault.CRI;
		friend.Status.CRIDG 			= friend.Stat.CRIDG = userDefault.CRIDG;
		return friend;
	}

	/// <summary>
	/// The duplicate check only logs; the actor is still added, parented under the singleton and
	/// deactivated.
	/// </summary>
	public static void AddFriend(CActor friend)
	{
		CActor actor = GetFriend( friend.Status.CHARID );
		if( actor != null )
		{
			TELSAVAN.LogError("Same friend!!!!");
		}
		FriendList.Add(friend);
		
		friend.transform.parent = PlayerFriends.instance.transform;
		
		friend.SetActive(false);
	}

	/// <summary>
	/// Removes the first actor with this CHARID and destroys it; an unknown id does nothing.
	/// </summary>
	public static void DelFriend(string char_id)
	{
		CActor actor = GetFriend(char_id);
		if( actor == null )
			return;

		FriendList.Remove(actor);
		GameObject.Destroy(actor.gameObject);
	}
	public static CActor GetFriend(string char_id)
	{
		// List.Find returns the first match, or null when none matches.
		return PlayerFriends.FriendList.Find( (CActor _actor) => {
			return _actor.Status.CHARID == char_id;
		});
	}
	public static void Sort(string sortMethod)
	{
		_sortMethodValue = sortMethod;

		FriendList.Sort(SortFunction);
	}
	
	public static void Sort(List<CActor> list, string sortMethod)
	{
		_sortMethodValue = sortMethod;
		
		list.Sort(SortFunction);
	}

	/// <summary>
	/// Both sides are compared to translated labels, so callers must pass the already translated
	/// text; five labels map onto three comparers, and an unknown label returns 0 for every pair.
	/// </summary>
	private static int SortFunction(CActor a, CActor b)
	{
		if (_sortMethodValue == LocalizeManager.Translate("레벨순"))//"레벨순"
			return SortLevel(a, b);
		if (_sortMethodValue == LocalizeManager.Translate("타입순"))//"타입순"
			return SortType(a, b);
		if (_sortMethodValue == LocalizeManager.Translate("이름순"))//"이름순"
			return SortName(a, b);
		if (_sortMethodValue == LocalizeManager.Translate("플레이순"))
			return SortName(a, b);
		if (_sortMethodValue == LocalizeManager.Translate("획득순"))
			return SortLevel(a, b);

		return 0;
	}
	/// <summary>
	/// Higher level sorts first; equal levels fall back to name order.
	/// </summary>
	public static int SortLevel(CActor a, CActor b)
	{
		if (a.Status.LV == b.Status.LV)
			return SortName(a, b);
		
		if (a.Status.LV > b.Status.LV)
			return -1;
		
		return 1;
	}
	public static int SortName(CActor a, CActor b)
	{
		// String CompareTo is culture-sensitive, so the order follows the current culture.
		return (a.Status.NAME.CompareTo(b.Status.NAME));
	}	
	public static int SortType(CActor a, CActor b)
	{
		int aType, bType;
		aType = bType = 0;
				
		// Classes rank Attack 0, Balance 1, Defence 3 and anything else 4, in ascending order; for
		// example, Defence against Attack gives 3 > 0, so Defence goes after.
		if (a.Status.CLASS == "Attack")
			aType = 0;
		else if (a.Status.CLASS == "Balance")
			aType = 1;
		else if (a.Status.CLASS == "Defence")
			aType = 3;
		else
			aType = 4;

		if (b.Status.CLASS == "Attack")
			bType = 0;
		else if (b.Status.CLASS == "Balance")
			bType = 1;
		else if (b.Status.CLASS == "Defence")
			bType = 3;
		else
			bType = 4;

		if (aType == bType)
			return SortName(a, b);
		else
		{
			if (aType > bType)
				return 1;
			else
				return -1;
		}
	}
	
	/// <summary>
	/// In the first-field tutorial the server is skipped and a tutorial friend is set instead;
	/// onUpdateEnd runs once on each path, after the reply when a request is sent.
	/// </summary>
	public static void UpdateFriendCharInfo( Action onUpdateEnd )
	{
		if( TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField) )
		{
			PopAllyParty.SetTutorialFriend();
			if( onUpdateEnd != null ) onUpdateEnd();
			return;
		}
		if( FriendList.Count > 0 )
		{
			JSONObject getList = new JSONObject(JSONObject.Type.ARRAY);
			JSONObject jsonGetList = new JSONObject(JSONObject.Type.OBJECT);

			jsonGetList.AddField("data", getList);
			for( int i = 0; i < FriendList.Count; ++i )
			{
				CActor _actor = FriendList[i];
				getList.Add(_actor.Status.CHARID);
			}

			WaitPrgs.show(false,false);
			// Asks for current data on every listed friend under the on_friend key, using the same
			// data-array shape as ListToString.
			ClientNet.webServer.REQ_OtherCharInfo(
				PlayerHeros.Player.Status.CHARID, "on_friend", jsonGetList.ToString(),
				delegate(int rcode, JSONObject data) {
				WaitPrgs.hide();
				TELSAVAN.Log("in OthercharInfo: "+ rcode);
					// A non-zero rcode skips the refresh but still reaches onUpdateEnd.
					if( rcode == 0 )
					{
						UserDefault rivalGuildData = null;
						List<UserDefault> rivalGuildPlayersData = new List<UserDefault>();
						
						if( data != null )
						{
							string _type = data["type"].str;
							TELSAVAN.Log("in OthercharInfo type : "+ _type);
							foreach (JSONObject info in data["info"].list)
							{
								rivalGuildData = PlayerHeros.JsonToUserDefault( info );
								rivalGuildPlayersData.Add(rivalGuildData);
							}
						}
						if( rivalGuildPlayersData != null && rivalGuildPlayersData.Count > 0 )
						{
							for( int i = 0; i < rivalGuildPlayersData.Count; ++i )
							{
								// Only entries matching an existing CHero are refreshed in place;
								// unknown ids are ignored, and friends missing from the reply keep
								// their old data.
								CActor _actor = GetFriend( rivalGuildPlayersData[i].CharId );
								
								if( _actor is CHero )
								{
									UpdateFriend( rivalGuildPlayersData[i], (CHero)_actor);
								}
							}
						}
					}
					if( onUpdateEnd != null )
						onUpdateEnd();
			});

		}
		else
		{
			if( onUpdateEnd != null )
				onUpdateEnd();
		}
	}
}
