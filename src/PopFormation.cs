/*
 * Runs the formation picker. Start reads the current formation from PlayerHeros or, in the Arena
 * scene, from the attack or defence team chosen by PopArenaParty.ArenaGroupType. Every selection
 * writes back to that same place, refreshes PopParty.FormationInfo and highlights one button. OK
 * sends the change to the server, and the panel closes only on rcode 0.
 */
using UnityEngine;

public class PopFormation : Panel
{
	/// <summary>
	/// Set once in Start, so later clicks and OK keep using the scene detected at open.
	/// </summary>
	private bool isArena = false;

	/// <summary>
	/// Indexed by (int)FormationType, so it needs an entry for every formation value that can be
	/// selected.
	/// </summary>
	public GameObject[] _FrmButtons = new GameObject[4];
	
	void Start()
	{
		isArena = Application.loadedLevelName == "Arena";
		
		FormationType formation = PlayerHeros.Formation;
		if(isArena)
		{
			if(PopArenaParty.ArenaGroupType == PopArenaParty.GroupType.Attack)
			{
				formation = ArenaManager.instance.MyAttackTeamInfo.formation;
			}
			else
			{
				formation = ArenaManager.instance.MyDefenceTeamInfo.formation;
			}
		}
		
		Selected(formation);
	}

	void Selected(FormationType formation)
	{
		if(!isArena)
		{
			PlayerHeros.Formation = formation;
			PopParty.FormationInfo();
		}
		else
		{
			if(PopArenaParty.ArenaGroupType == PopArenaParty.GroupType.Attack)
			{
				ArenaManager.instance.MyAttackTeamInfo.formation = formation;
			}
			else
			{
				ArenaManager.instance.MyDefenceTeamInfo.formation = formation;
			}

			PopParty.FormationInfo();	
		}


		// All buttons are hidden first, so exactly one highlight remains visible after each
		// selection.
		for (int i = 0; i < _FrmButtons.Length; i++)
		{
			_FrmButtons[i].SetActive(false);
		}
		_FrmButtons[(int)formation].SetActive(true);
	}

	public void OnClick_FrmAttack()
	{
		Selected(FormationType.Attack);
	}

	public void OnClick_FrmBalance()
	{
		Selected(FormationType.Balance);
	}

	public void OnClick_FrmNormal()
	{
		Selected(FormationType.Normal);
	}

	public void OnClick_FrmDefence()
	{
		Selected(FormationType.Defence);
	}

	public void OnClick_OK()
	{
		if(!isArena)
		{
			ClientNet.webServer.REQ_PartyAllyChange(-1, string.Empty, On_Recv);
		}
		else
		{
			Req_ArenaGroup();	
		}
	}

	void On_Recv(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			Close();
		}
	}

	/// <summary>
	/// Sends the selected arena team's stored group and formation as {"data":{...}} with five slot
	/// ids, type and ally_formation. Empty slots send an empty string, and the player sends
	/// "player".
	/// </summary>
	private void Req_ArenaGroup()
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject json2 = new JSONObject(JSONObject.Type.OBJECT);

		string type;
		ArenaBattleTeaminfo aInfo;
		if(PopArenaParty.ArenaGroupType == PopArenaParty.GroupType.Attack)
		{
			type = "Attack";
			aInfo = ArenaManager.instance.MyAttackTeamInfo;
		}
		else
		{
			type = "Defence";
			aInfo = ArenaManager.instance.MyDefenceTeamInfo;
		}

		string [] str = new string[PopParty.MAX_PARTY_COUNT];

		for (int i = 0; i < PopParty.MAX_PARTY_COUNT; ++i)
		{
			if (aInfo.group[i])
			{
				if (aInfo.group[i] == PlayerHeros.Player)
					str[i] = "player";
				else
					str[i] = aInfo.group[i].Status.CHARID;
			}
			else
			{
				str[i] = string.Empty;
			}
		}

		json2.AddField("monster_one", str[0]);
		json2.AddField("monster_two", str[1]);
		json2.AddField("monster_three", str[2]);
		json2.AddField("monster_four", str[3]);
		json2.AddField("monster_five", str[4]);
		json2.AddField("type", type);
		json2.AddField("ally_formation", aInfo.formation.ToString());

		json.AddField("data", json2);

		ClientNet.webServer.REQ_ArenaGroup(json.ToString(), On_Recv);
	}
}
