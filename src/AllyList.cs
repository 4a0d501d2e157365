/*
 * Builds the scrolling grid of ally icons for party selection and keeps each icon's check mark in
 * step with party membership. SetData sorts the shared ally list by battle point and adds the
 * player's own icon. SetDataCo then fills the grid one ally per frame and sets
 * PopAllyParty.InitMonsterData when it is done. Membership comes from a different manager
 * depending on the loaded scene name: Arena, Crusade, GuildRaid or the default party. Clicks go
 * through PopParty, whose callback re-checks every ally icon via UpdateEquipedMark.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AllyList : MonoBehaviour {
	
	public UIScrollView _scrollView;
	public UIGrid _scrollAllyGrid;
	
	[HideInInspector]
	public List<InvenCharacter> _iconList = new List<InvenCharacter>();
	
	public InvenCharacter _myIcon;
	
	[HideInInspector]
	private InvenCharacter _selected;
	private string _curSortType; 
	
	private Party_Panel[] _partyPanels;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null whenever no AllyList is alive.
	/// </summary>
	public static AllyList g_Inst = null;
	
	void Awake()
	{
		g_Inst = this;
	}
	
	void OnDestroy()
	{
		g_Inst = null;
	}

	public void SetData() {
		// Replaces the shared list with a copy sorted highest BattlePoint first, so icons are
		// added in that order.
		PlayerAllyMonList.AllyMonList = PlayerAllyMonList.AllyMonList.OrderByDescending(m => m.BattlePoint).ToList();
		// On the world map no player icon is made, and _myIcon keeps whatever it already held.
		if(Application.loadedLevelName != "Worldmap")
			SetMyPlayer();
		StartCoroutine(SetDataCo());
	}
	
	
	public void SetMyPlayer()
	{
		GameObject go = null;
		go = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		go = NGUITools.AddChild(_scrollAllyGrid.gameObject, go);
		go.name = "0";
		_myIcon = go.GetComponent<InvenCharacter>();
		_myIcon.SetActor(PlayerHeros.Player, this.gameObject, "AllyParty");
		
		bool isPartyMember = false;
		switch( Application.loadedLevelName )
		{
		case "Arena":
			// The membership check matches the one in AddItem: the source depends on the scene,
			// and only the default branch passes true as a second argument.
			isPartyMember = MonoSingleton<ArenaManager>.instance.IsExist( PopArenaParty.ArenaGroupType.ToString(), PlayerHeros.Player );
			break;
		case "Crusade":
			isPartyMember = CrusadeManager.IsExist( PlayerHeros.Player );
			break;
		case "GuildRaid":
			isPartyMember = GuildRaidManager.IsExist( PlayerHeros.Player );
			break;
		default:
			isPartyMember = PlayerPartyManager.IsExist( PlayerHeros.Player, true );
			break;
		}
		
		_myIcon.setCheck(isPartyMember);
	}

	IEnumerator SetDataCo() {
		//전체 초기화!
		RemoveAll();
		int i = 0;
		foreach(AllyMonster monInfo in PlayerAllyMonList.AllyMonList) {
			AddItem(monInfo);
			i++;
			// Yields after each ally, so a long list is built across frames; code that needs the
			// full grid should wait for PopAllyParty.InitMonsterData.
			yield return null;
		}
		
		_scrollAllyGrid.Reposition();
		PopAllyParty.InitMonsterData = true;
		
		yield return null;
	}
	
	public void OnClickInven(InvenCharacter clicked)
	{
		TELSAVAN.Log("OnClickInven");
		
		// The callback reports whether the actor was added or removed and, on removal, the slot
		// index PopParty must redraw. Either way every ally icon is then re-checked against the
		// scene's party.
		PopParty.CheckAndAddRemove( clicked._actor, (bool isAdded, int index) => {
			if(isAdded){
				clicked.setCheck(true);
				UpdateEquipedMark(true);
			}
			else{
				clicked.setCheck(false);
				PopParty panel = UI_Utill.GetComponentFromRoot<PopParty>(false);
				panel.SetOneData( index );
				UpdateEquipedMark(true);
			}
		});
	}

	public void RemoveAll()
	{
		for(int i = 0; i < _iconList.Count; i++)
		{
			NGUITools.Destroy(_iconList[i].gameObject);
		}
		_iconList.Clear();
	}
	
	/// <summary>
	/// With no id, or an id that no icon matches, the first icon is returned, so the list must hold
	/// at least one icon.
	/// </summary>
	public InvenCharacter GetItem(string id = null)
	{
		if(id == null)
		{
			return _iconList[0];
		}
		var getitem = _iconList.Find(x => x._actor.Status.ID == id);
		if(getitem == null)
			return _iconList[0];
		return getitem;
	}
	
	public InvenCharacter AddItem(AllyMonster actor)
	{
		GameObject go = null;
		
		// The prefab is loaded on every call and instantiated as a child of the grid.
		go = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		go = NGUITools.AddChild(_scrollAllyGrid.gameObject, go);
		
		//같은 container에 gameObject에 컴포넌트 가져오기.
		InvenCharacter cha = go.GetComponent<InvenCharacter>();
		cha.SetAllyData(actor, this.gameObject, "AllyParty");
		
		//버튼을 다시 그리는 함수.
		_scrollAllyGrid.Reposition();

		//전역 리스트에 저장.
		_iconList.Add(cha);
		
		bool isPartyMember = false;
		switch( Application.loadedLevelName )
		{
		case "Arena":
			isPartyMember = MonoSingleton<ArenaManager>.instance.IsExist( PopArenaParty.ArenaGroupType.ToString(), cha._allyActor.Actor );
			break;
		case "Crusade":
			isPartyMember = CrusadeManager.IsExist( cha._allyActor.Actor );
			break;
		case "GuildRaid":
			isPartyMember = GuildRaidManager.IsExist( cha._allyActor.Actor );
			break;
		default:
			isPartyMember = PlayerPartyManager.IsExist( cha._allyActor.Actor, true );
			break;
		}
		
		cha.setCheck(isPartyMember);
		// New ally icons always start with cost display enabled.
		cha.setCostDisable(false);
		
		return cha;
	}
	
	public void UpdateEquipedMark(bool isAllGroup)
	{
		bool isPartyMember = false;
		
		// In this branch each icon is marked by membership of the party used in the current scene;
		// icons with no actor are cleared.
		if(isAllGroup)
		{
			for(int i = 0; i < _iconList.Count; i++)
			{
				if(_iconList[i]._allyActor.Actor == null)
				{
					_iconList[i].setCheck(false);
				}
				else
				{
					switch( Application.loadedLevelName )
					{
					case "Arena":
						isPartyMember = MonoSingleton<ArenaManager>.instance.IsExist( PopArenaParty.ArenaGroupType.ToString(), _iconList[i]._allyActor.Actor );
						break;
					case "Crusade":
						isPartyMember = CrusadeManager.IsExist( _iconList[i]._allyActor.Actor );
						break;
					case "GuildRaid":
						isPartyMember = GuildRaidManager.IsExist( _iconList[i]._allyActor.Actor );
						break;
					default:
						isPartyMember = PlayerPartyManager.IsExist( _iconList[i]._allyActor.Actor, true );
						break;
					}
					_iconList[i].setCheck(isPartyMember);
				}
			}
		}
		else
		{
			// This branch checks against PopParty's current battle members instead of the scene's
			// manager, and it also updates the player's icon, which the other branch leaves alone.
			CActor[] battleMembers = PopParty.GetBattleMembers();
			
			int idx = 0;
			//내 케릭터 처리.
			if(_myIcon != null)
			{
				idx = PopAllyParty.GetIndex(PlayerHeros.Player, battleMembers);
				isPartyMember = idx >= 0;
				_myIcon.setCheck(isPartyMember);
			}
			
			for(int i = 0; i < _iconList.Count; i++)
			{
				if(_iconList[i]._allyActor.Actor == null)
				{
					_iconList[i].setCheck(false);
				}
				else
				{
					///전역 리스트에 있는 몬스터(아군)의 index를 가져오며,
					idx = PopAllyParty.GetIndex(_iconList[i]._allyActor.Actor, battleMembers);
					// GetIndex gives a negative value when the actor is absent, so any index of
					// zero or more counts as a member.
					isPartyMember = idx >= 0;
					_iconList[i].setCheck(isPartyMember);
				}
			}
		}
	}
}
