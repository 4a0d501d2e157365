/*
 * Runs the ally-picking popup of the party screen. It switches between an ally-monster list and a
 * friend list, gives the tutorial its focus targets, and on close reports the chosen party before
 * handing control back to PopParty. Awake stores the live popup in the static g_Inst and OnDestroy
 * clears it, so the static helpers only work while a popup exists. OnClickClose picks its request
 * by PopParty.CurPartyType: none for Crusade, a JSON group from GetPartyMemberInfo for Arena, or
 * per-slot ids for the other types. Once any request returns, ShowPopParty tears this popup down
 * and reopens the party popup.
 */
using UnityEngine;

public class PopAllyParty : MonoBehaviour
{
	/// <summary>
	/// Both flags are set to false again on every Awake, so each new popup starts with them
	/// cleared.
	/// </summary>
	public static bool	InitMonsterData = false;
	public static bool	InitFriendData = false;

	public AllyList		_allyList;
	public FriendList	_friendList;
	public UIButton		m_btnAllMon;
	public UIButton		m_btnFriend;
	public UIButton		m_btnClose;
	/// <summary>
	/// Static members dereference this without a null check, so they must only be called between
	/// Awake and OnDestroy.
	/// </summary>
	static PopAllyParty g_Inst;

	void		Awake()
	{
		g_Inst = this;

		InitMonsterData = false;
		InitFriendData = false;
	}
	void		Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0.0f, 1.0f);
		// The friend list starts hidden, so the ally-monster list is the default view until a
		// toggle switches it.
		_friendList.gameObject.SetActive(false);

		// This is paired with the Unsubscribe in OnDestroy, so the back key cannot call
		// OnClickClose on a destroyed popup.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}

	void		OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
		g_Inst = null;
	}

	/// <summary>
	/// Builds a fixed friend entry with preset look, gear, stats, leader skill and four skills,
	/// then registers it through PlayerFriends.AddFriend so the tutorial has a friend to choose.
	/// </summary>
	public static void		SetTutorialFriend()
	{
		UserDefault ud = new UserDefault();
		ud.CharId = "Kain";
		ud.Name = "Kain";
		ud.Id = "Friend";
		ud.Class = "Balance";
		ud.Grade = 3;
		ud.Lv = 30;
		ud.Gender = "Man";
		ud.FaceType = "Face_02";
		ud.HairStyle = "Hair_01";
		ud.HairColor = "01";
		ud.ArmorId = "Warrior_2";
		ud.WeaponId = "Blade_Pentacler";
		ud.HelmetView = true;

		ud.ATK = 1000;
		ud.DEF = 2000;
		ud.HP = 2000;

		ud.LeaderSkillId = "Leader_Skill_64";
		ud.LeaderSkillLV = 1;

		ud.Items["armor"] = new ArmorItem(string.Empty, string.Empty, ItemCategory.Equipment, "Armor", "Warrior_2");
		ud.Items["weapon"] = new WeaponItem(string.Empty, string.Empty, ItemCategory.Equipment, "Weapon", "Blade_Pentacler");

		// The attribute is copied from the leader skill's data, so LeaderSkillData must hold an
		// entry for this id or the lookup result is dereferenced while empty.
		ud.Attr = LeaderSkillData.GetData(ud.LeaderSkillId).Attr;

		ud.SkillList.Add(new SkillInfo("Hammer_Skill_02", 1, "Active", "Blade", true));
		ud.SkillList.Add(new SkillInfo("Blade_Skill_02", 1, "Active", "Blade", true));
		ud.SkillList.Add(new SkillInfo("Blade_Skill01", 50, "Passive", "Blade", false));
		ud.SkillList.Add(new SkillInfo("Blade_Skill02", 50, "Passive", "Blade", false));

		PlayerFriends.AddFriend(ud, true);
	}

	/// <summary>
	/// Maps a tutorial step name to the UI element to highlight. Step names not listed here do
	/// nothing.
	/// </summary>
	public static void	SetTutorialData(string prgsEvent)
	{
		switch(prgsEvent)
		{
		case "AllyMonFocus":
			{
				InvenCharacter item = g_Inst._allyList.GetItem("WereWolfPriest");
				TutorialManager.SetFocusData(item);
			}
			break;
		case "FriendBtn":
			{
				TutorialManager.SetFocusData(g_Inst.m_btnFriend);
			}
			break;
		case "FriendFocus":
			{
				TutorialManager.SetFocusData(g_Inst._friendList._tutoSlot.transform);
			}
			break;
		case "CloseBtn2":
			{
				TutorialManager.SetFocusData(g_Inst.m_btnClose);
			}
			break;
		}
	}

	public static void	OnClick_AddFriend()
	{
		g_Inst._friendList.AddFriend();
	}

	/// <summary>
	/// Outside the Worldmap scene, the friend toggle is disabled before the monster list is loaded,
	/// so only ally monsters can be picked there.
	/// </summary>
	public void			SetData()
	{
		if(Application.loadedLevelName == "Worldmap")
		{
			SetMonsterList();
		}
		else
		{
			UIButton friend = UI_Utill.findGameObjectRecursively(gameObject, "btnToggleFriend").GetComponent<UIButton>();
			friend.isEnabled = false;

			friend = UI_Utill.findGameObjectRecursively(gameObject, "btnToggleFriend").GetComponent<UIButton>();
			friend.isEnabled = false;

			SetMonsterList();
		}
	}

	/// <summary>
	/// The handler returns when no toggle is current or when the toggle's value is false, so only
	/// the toggle being switched on acts. It also returns when the matching list is already
	/// visible, which avoids reloading it.
	/// </summary>
	public void OnClickFriendToggle()
	{
		if(UIToggle.current == null)
		{
			return;
		}

		if(!UIToggle.current.value)
		{
			return;
		}

		if(UIToggle.current.gameObject.name == "btnToggleMon")
		{
			if(_allyList.gameObject.activeSelf)
			{
				return;
			}

			SetMonsterList();
		}
		else if(UIToggle.current.gameObject.name == "btnToggleFriend")
		{
			if(_friendList.gameObject.activeSelf)
			{
				return;
			}

			SetFriendList();
		}
	}
	
	/// <summary>
	/// The list root and its scroll grid are switched together. The data is loaded only after the
	/// list is active.
	/// </summary>
	void		SetMonsterList()
	{
		_friendList.gameObject.SetActive(false);
		_friendList._scrollGridList.gameObject.SetActive(false);
		_allyList.gameObject.SetActive(true);
		_allyList._scrollAllyGrid.gameObject.SetActive(true);
		_allyList.SetData();
	}

	void		SetFriendList()
	{
		_friendList.gameObject.SetActive(true);
		_friendList._scrollGridList.gameObject.SetActive(true);
		_allyList.gameObject.SetActive(false);
		_allyList._scrollAllyGrid.gameObject.SetActive(false);
		_friendList.SetData();
	}
	public void OnClickClose()
	{
		TELSAVAN.Log("OnClickClose");

		// ShowPopParty destroys this popup first. The camera callback uses only static lookups, so
		// it does not depend on this object. After the reverse camera animation it reactivates the
		// PopParty and refreshes slots 1 to 4.
		System.Action ShowPopParty = ()=>
		{			

			Destroy(gameObject);	

			PopParty.CameraAni(PopParty.CAM_ANI_TYPE.CAT_ALL_REVERSE, () =>
			{				
				PopParty g_popParty = UI_Utill.GetComponentFromRoot<PopParty>();

				g_popParty.SetActive(true);

				/** 캐릭터 변경시 몬스터가 리셋되버리던 것을 수정. */
				g_popParty.SetOneData(1);
				g_popParty.SetOneData(2);
				g_popParty.SetOneData(3);
				g_popParty.SetOneData(4);

			});

		};

		if(PopParty.CurPartyType == PopParty.PartyType.Crusade)
		{
			ShowPopParty();
		}
		else if(PopParty.CurPartyType == PopParty.PartyType.Arena)
		{
			// For Arena, a null actor and index -1 mean no slot is overridden. The popup then
			// closes whatever rcode the server returns.
			CActor[] members = PopParty.GetBattleMembers();

			string Str = GetPartyMemberInfo(null, -1, members);

			ClientNet.webServer.REQ_ArenaGroup(Str, (rcode, data) =>
			{
				ShowPopParty();

			});

		}
		else
		{
			// The array is sized MAX_PARTY_COUNT but later indexed 0 to 4, and it is filled by
			// panel index. So there must be at least five entries and no more panels than entries.
			string[] member_id = new string[PopParty.MAX_PARTY_COUNT];		
			string formation = string.Empty;
			string group_type = string.Empty;

			// In the GuildRaid scene, the group type and formation come from the guild raid team.
			// Otherwise Dungeon maps to "Stage" and Labyrinth to "Labyrinth", and the formation
			// comes from the current party group.
			if(Application.loadedLevelName == "GuildRaid")
			{
				group_type = "GuildRaid";

				formation = GuildRaidManager.MyBattleTeamInfo.formation.ToString();
			}
			else
			{
				if(PopParty.CurPartyType == PopParty.PartyType.Dungeon)	group_type = "Stage";
				else if(PopParty.CurPartyType == PopParty.PartyType.Labyrinth)	group_type = "Labyrinth";				

				PartyGroup pg = PlayerPartyManager.GetPartyGroup();
				formation = pg.Formation;
			}

			// Any other party type leaves group_type empty. The code then logs an error and
			// returns without closing the popup.
			if(group_type == string.Empty)
			{
				TELSAVAN.LogError("REQ_PartyAllyChange CurParty ?? ");
				return;
			}

			int adIndex = -1;
			string adID = string.Empty;

			PopParty parent = UI_Utill.GetComponentFromRoot<PopParty>();

			// Monsters send their CHARID and the player sends "player". Any other hero is sent as
			// empty, but its slot and id are remembered. Empty slots send empty.
			for(int i = 0; i < parent._partyPanels.Length; ++i)
			{
				CActor actor = parent._partyPanels[i]._actor;

				if(actor is CMonster)
				{
					member_id[i] = actor.Status.CHARID;
				}
				else if(actor == PlayerHeros.Player)
				{
					member_id[i] = "player";
				}
				else if(actor is CHero)
				{
					adIndex = i;
					adID = actor.Status.CHARID;
					member_id[i] = string.Empty;
				}
				else
				{
					member_id[i] = string.Empty;
				}
			}

			if(TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField))
			{
				ShowPopParty();
			}
			else
			{
				ClientNet.webServer.REQ_PartyAllyChange(group_type, member_id[0], member_id[1], member_id[2], member_id[3], member_id[4], formation, (rcode, data)=>
				{
					// The remembered hero id is put back into its slot before the local AddGroup.
					// So the server gets an empty slot while the local group keeps the ally. For
					// example, [player, hero X, mon A, -, -] is sent as "player","","A","","" and
					// stored as "player","X","A","","".
					if (0 <= adIndex)
					{
						member_id[adIndex] = adID;
					}

					PlayerPartyManager.AddGroup(group_type, formation, member_id[0], member_id[1], member_id[2], member_id[3], member_id[4]);

					ShowPopParty();

				});
			}
		}
	}

	/// <summary>
	/// With a null actor, this returns the first empty slot. Otherwise it returns the first
	/// non-null slot whose CHARID matches, so a duplicate id resolves to its first occurrence. It
	/// returns -1 for a null array or no match. For example, [A, null, B] gives 1 for null and 2
	/// for B.
	/// </summary>
	public static int	GetIndex(CActor actor, CActor[] members)
	{
		if(members == null)
			return -1;
		
		for (int i = 0; i < members.Length; ++i)
		{
			if(actor == null)
			{
				if (members[i] == null)
					return i;
			}
			else
			{
				if (members[i] == null)	continue;

				if (members[i].Status.CHARID == actor.Status.CHARID)
					return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Builds {"data":{...}} with five slot ids. group_num is added outside the Arena, Crusade and
	/// GuildRaid scenes, and type and ally_formation are added in Arena. A non-negative nI
	/// overrides that slot with the given actor: the player becomes "player" and null becomes
	/// empty. members must hold at least MAX_PARTY_COUNT entries.
	/// </summary>
	public static string GetPartyMemberInfo(CActor actor, int nI, CActor[] members)
	{
        JSONObject jsonClear = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		if( Application.loadedLevelName != "Arena" &&
			Application.loadedLevelName != "Crusade" && 
			Application.loadedLevelName != "GuildRaid")
		{
			json.AddField("group_num", PlayerHeros.partyGroup.Index);
		}

		string [] str = new string[PopParty.MAX_PARTY_COUNT];

		for (int i = 0; i < PopParty.MAX_PARTY_COUNT; ++i)
		{
			if (members[i])
			{
				if (members[i] == PlayerHeros.Player)
					str[i] = "player";
				else
					str[i] = members[i].Status.CHARID;
			}
			else
			{
				str[i] = string.Empty;
			}
		}

		if (nI != -1)
		{
			if (actor == PlayerHeros.Player)
				str[nI] = "player";
			else if (actor != null)
				str[nI] = actor.Status.CHARID;
			else
				str[nI] = string.Empty;
		}

		// The five keys are fixed, so MAX_PARTY_COUNT must be at least 5 or str[4] goes out of
		// range.
		json.AddField("monster_one", str[0]);
		json.AddField("monster_two", str[1]);
		json.AddField("monster_three", str[2]);
		json.AddField("monster_four", str[3]);
		json.AddField("monster_five", str[4]);

		if(Application.loadedLevelName == "Arena")
		{
			string formation = string.Empty;
			string type = string.Empty;
			if(PopArenaParty.ArenaGroupType == PopArenaParty.GroupType.Attack)
			{
				type = "Attack";
				formation = ArenaManager.instance.MyAttackTeamInfo.formation.ToString();
			}
			else
			{
				type = "Defence";
				formation = ArenaManager.instance.MyDefenceTeamInfo.formation.ToString();
			}
			json.AddField("type", type);
			json.AddField("ally_formation", formation); 

		}

        jsonClear.AddField("data", json);
        TELSAVAN.Log(jsonClear.ToString());

        return jsonClear.ToString();
    }
}
