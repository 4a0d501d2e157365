/*
 * Arena ranking popup. Init shows the player's own rank, then requests the ranking or reuses a
 * cached response younger than 60 seconds. Res_ArenaRank caches it and starts two coroutines.
 * CreateRankUnit builds one row per frame, creating monster icons at once and queuing player
 * entries. CreateHeroIcon drains that queue, building one hero preview about every 0.4 seconds.
 * Every temporary actor is tagged ArenaRankTemporary and removed on destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopArenaRank : MonoBehaviour {

	/// <summary>
	/// Unscaled time of the last successful response, shared by all popups; 0 means none yet.
	/// </summary>
	public static float ArenaRankResTime = 0;

	public static JSONObject ArenaRankData;

	public UILabel Rank;

	public UIGrid Grid;

	public GameObject ArenaRankUnitPrefab;

	public TELSAVANScrollView _scrollView;

	void Start () {
		Init();
	}

	void OnDestroy()
	{
		StopAllCoroutines();

		// 임시로 만든 아바타들 제거.
		TemporaryPlayerMgr.ClearTmpChildPlayer("ArenaRankTemporary");
	}

	void Init()
	{
		int rank = MonoSingleton<ArenaManager>.instance.rank;
		if(rank != 0)
			Rank.text = LocalizeManager.Translate("{0:#,0}위", rank);
		else
			Rank.text = LocalizeManager.Translate("순위없음");

		// Example: a response cached at 100 s is reused on reopening at 150 s, but refetched at
		// 161 s.
		if(ArenaRankResTime == 0 || Time.unscaledTime - ArenaRankResTime > 60.0f)
			ClientNet.webServer.REQ_ArenaRank(Res_ArenaRank);
		else
			Res_ArenaRank(0, ArenaRankData);
	}

	public void Res_ArenaRank(int rcode, JSONObject data)
	{
		if(rcode != 0)
			return;

		ArenaRankResTime = Time.unscaledTime;

		ArenaRankData = data;

		// Both run together: CreateHeroIcon consumes the entries CreateRankUnit adds to
		// unitListForLate.
		StartCoroutine("CreateRankUnit");		
		StartCoroutine("CreateHeroIcon");
	}

	/// <summary>
	/// Everything needed to build a player hero later: the raw rank entry, its row UI and its icon
	/// slot.
	/// </summary>
	private class tempInfo
	{
		public JSONObject rankInfo;
		public ArenaBattleTeaminfo info;
		public ArenaRankUnit unitUI;
		public int UserIndex;
	}

	private List<tempInfo> unitListForLate = new List<tempInfo>();
	IEnumerator CreateRankUnit()
	{
		_scrollView.ResetPosition();

		int nC = 0;
		
		foreach (JSONObject rank in ArenaRankData["arena_rank"].list ) 
		{
			ArenaBattleTeaminfo info = new ArenaBattleTeaminfo();
			JSONObject _char = rank["char"];

			info.targetInfo = new UserDefault();
			info.targetInfo.Name = _char["nick_name"].str;

			GameObject go = Instantiate(ArenaRankUnitPrefab) as GameObject;
			go.transform.parent = _scrollView.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			// Rows are placed by hand 130 units apart from (-518, 220), so the third row (nC = 2)
			// sits at y = -40.
			Vector3 vStart = new Vector3(-518.0f, 220.0f, 0);
			Vector3 pos = vStart;
			pos.y += -nC * 130;
			go.transform.localPosition = pos;
			
			ArenaRankUnit rankUnit = go.GetComponent<ArenaRankUnit>();

			info.rank = (int)_char["rank"].n;

			int index = 0;
			int nBattlePoint = 0;
			// index advances for both kinds of entry, so icon slots follow the server order.
			// Example: [monster, player, monster] gives a monster icon at 0, a queued hero at 1
			// and a monster at 2.
			foreach(JSONObject monster in rank["monster"].list ) {
				string id = monster["id"].str;
				if(id == "player") {
					tempInfo lateCreateInfo = new tempInfo();
					lateCreateInfo.rankInfo = rank;
					lateCreateInfo.unitUI = rankUnit;
					lateCreateInfo.UserIndex = index;
					unitListForLate.Add(lateCreateInfo);
					// Battle point is read only when the entry contains a player; otherwise the
					// row shows 0.
					nBattlePoint = (int)rank["battle_point"].n;
					++index;
				}
				else {
					CMonster mon = ActorManager.CreateAllyMonster(id, false);
					TemporaryPlayerMgr.AddTmpPlayer(mon, "ArenaRankTemporary");
					mon.SetActive(false);
					mon.Status.ID = id;

					// Class comes from local ally data by id; grade and level come from the server
					// entry.
					MonsterAllyInfo monInfo = MonsterAllyData.GetData(mon.Status.ID);
					mon.Status.CLASS = monInfo.Class;
					mon.Status.GRADE = (int)monster["grade"].n;
					mon.Status.LV = (int)monster["level"].n;

					rankUnit.SetCharIcon(index, mon);
					info.group[index++] = mon;
				}
			}

			rankUnit.SetBasicData(info);
			rankUnit.SetBattlePoint(nBattlePoint);

			LocalizeManager.PrefabTranslate(rankUnit.gameObject);

			++nC;
			yield return null;
		}

		Grid.Reposition();
	}

	IEnumerator CreateHeroIcon()
	{
		yield return null;
		// Polls the queue every frame until the coroutine is stopped, spacing hero builds with a
		// 0.4 second wait.
		while(true)
		{	
			if(unitListForLate.Count > 0)
			{
				tempInfo tInfo = unitListForLate[0];
				
				JSONObject rank = tInfo.rankInfo;
				JSONObject _char = rank["char"];
				ArenaRankUnit rankUnit = tInfo.unitUI;
				int index = tInfo.UserIndex;
				
				CHero rankHero = ActorManager.CreateHero();
				TemporaryPlayerMgr.AddTmpPlayer(rankHero, "ArenaRankTemporary");

				rankHero.Status.BattlePoint = (int)rank["battle_point"].n;
				rankHero.Status.NAME		= _char["nick_name"].str;
				rankHero.Status.CLASS		= _char["class"].str;
				rankHero.Status.LV			= (int)_char["level"].n;
				rankHero.Status.GRADE		= (int)_char["grade"].n;
				rankHero.Status.ID			= _char["char_class"].str;
				rankHero.Status.LeaderSkillId = _char["leader"].str;
				// 미리보기 위해 장착 아이템 장착.
				string armorID = "Newbie";
				// Without armor_view the preview uses Newbie armor; the weapon is Sword_Newbie and
				// is hidden.
				if(_char.HasField("armor_view")) {
					armorID = _char["armor_view"].str;
				}
				rankHero.PresetEquipment(
											_char["gender"].str,
											_char["face_type"].str,
											_char["hair_style"].str,
											_char["hair_color"].str,
											armorID,
											"Sword_Newbie",
											string.Empty,
											string.Empty,
											string.Empty,
											string.Empty);

				rankHero.SetWeaponVisible(false);
				rankHero.SetActive(false);

				rankUnit.SetCharIcon(index, rankHero);

				// Removing the handled entry lets the next check pick up the following one at
				// index 0.
				unitListForLate.Remove(tInfo);				
				yield return new WaitForSeconds(0.4f);
			}

			yield return null;
		}
	}

	public void OnBtnClose()
	{
		Destroy(gameObject);
	}
}
