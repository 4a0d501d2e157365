using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The farm ("Farm" scene): farm_start gives the plots (FarmData) and the farm skills
/// ("farm_skill": [{"id","level"}]). On one's own farm an empty plot (YardN) takes the seed
/// tapped next (Seed_Id), a growing plot shows its time bubble, a ripe one the icon bubble that
/// harvests it and one with a thief the bubble that checks him; the skill slots (SkillN) spend
/// farm points on farm_skill and the panel's expand button opens more plots. The dice
/// (OnBtnRandom) visits another player's farm: there a ripe plot can be stolen from, a growing
/// one helped, and thieves are shown.
/// </summary>
public class FarmScene : Scene
{
	public class FARM_SKILL_INFO
	{
		public string id;
		public int level;
	}

	public Camera m_FarmCamera;
	public UILabel m_lblFarmPoint;

	List<FARM_SKILL_INFO> m_Skills = new List<FARM_SKILL_INFO>();
	List<FarmBubble> m_Bubbles = new List<FarmBubble>();
	string m_TargetId = string.Empty;	// whose farm is shown
	string m_TargetNick = string.Empty;
	int m_Field = -1;					// the empty plot chosen for the next seed

	bool IsMine { get { return m_TargetId == PlayerHeros.Player.Status.CHARID; } }
	Transform Yard(int field_num) { return transform.Find("Yard" + field_num); }

	void Awake()
	{
		GameSetting.Init();
		ClientNet.InitNet();
		AutoResolution.ResolutionView();
		NGUIScene.ResetNGUI();

		FarmBubble.ms_FarmScene = this;
		FarmBubble.ms_FarmCamera = m_FarmCamera;
		FarmPanel.Create().m_btnExpand.onClick.Add(new EventDelegate(OnBtnExpand));
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

		foreach (SeedInfo seed in FarmData.FarmInfoList)
		{
			SeedInfo s = seed;
			transform.Find("Seed_" + seed.Id).GetComponent<UIButton>().onClick.Add(new EventDelegate(() => OnClickSeed(s)));
		}

		Visit(PlayerHeros.Player.Status.CHARID);
	}

	void Visit(string char_id)
	{
		m_Field = -1;
		ClientNet.webServer.REQ_FarmStart(char_id, On_FarmStart);
	}

	void OnDestroy()
	{
		if (FarmBubble.ms_FarmScene == this)
			FarmBubble.ms_FarmScene = null;
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);
		AudioLive.UnloadClips();
	}

	void On_FarmStart(int rcode, JSONObject data)
	{
		if (rcode != 0)
			return;

		m_TargetId = data["char_id"].str;
		m_TargetNick = data["nick_name"].str;
		m_Skills.Clear();
		if (data.HasField("farm_skill"))
		{
			foreach (JSONObject skill in data["farm_skill"].list)
			{
				FARM_SKILL_INFO info = new FARM_SKILL_INFO();
				info.id = skill["id"].str;
				info.level = (int)skill["level"].n;
				m_Skills.Add(info);
			}
		}
		On_Farm(data);
	}

	/// <summary>
	/// A reply holding the farm: one's own goes to FarmData, and every plot gets its bubble anew.
	/// </summary>
	void On_Farm(JSONObject data)
	{
		foreach (FarmBubble old in m_Bubbles)
		{
			if (old != null)
				Destroy(old.gameObject);
		}
		m_Bubbles.Clear();

		if (IsMine)
		{
			FarmData.SetUserFarmData(data);
			PlayerHeros.Gold = (int)data["gold"].n;
			PlayerHeros.Crystal = (int)data["crystal"].n;
		}
		RefreshSkill();

		foreach (JSONObject f in data["farm_list"].list)
		{
			int field_num = (int)f["field_num"].n;
			Transform yard = Yard(field_num);
			yard.GetComponent<UIButton>().onClick = new List<EventDelegate>() { new EventDelegate(() => OnClickYard(field_num)) };

			SeedInfo seed = f["id"].str.Length > 0 ? FarmData.GetData(f["id"].str) : null;
			string thief_id = f["thief_id"].str;
			if (seed == null)
				continue;

			if (!IsMine)
			{
				if (thief_id.Length > 0)
					AddBubble().SetThiefBubble(yard, field_num, thief_id, f["thief_nick"].str);
				else if (f["prog_time"].n <= 0)
					AddBubble().SetIconBubble(yard, field_num, 1.3f, "FarmAtlas", "icon_thief", new EventDelegate(() => OnClickThief(field_num)), seed);
				else
					AddBubble().SetHelpBubble(yard, field_num, m_TargetId, m_TargetNick, new EventDelegate(() => OnClickHelp(field_num)));
			}
			else if (thief_id.Length > 0)
				AddBubble().SetCheckThiefBubble(yard, field_num, thief_id, f["thief_nick"].str, new EventDelegate(() => OnClickCheckThief(field_num, thief_id, f["thief_nick"].str)));
			else
				ShowYardBubble(FarmData.ms_MyYardData.Find(y => y.field_num == field_num));
		}
	}

	FarmBubble AddBubble()
	{
		FarmBubble bubble = NGUIScene.AddChild("Prefabs/Farm/FarmBubble", true).GetComponent<FarmBubble>();
		m_Bubbles.Add(bubble);
		return bubble;
	}

	void RefreshSkill()
	{
		if (m_lblFarmPoint != null)
			m_lblFarmPoint.text = FarmData.FarmPoint.ToString();

		for (int i = 0; i < m_Skills.Count; ++i)
			transform.Find("Skill" + i).GetComponent<FarmSkill>().SetData(IsMine ? m_Skills[i] : null, FarmData.FarmPoint, this);
	}

	/// <summary>
	/// A growing plot shows its time bubble; a ripe one the icon bubble that harvests it.
	/// </summary>
	void ShowYardBubble(MyYardData yard)
	{
		SeedInfo seed = FarmData.GetData(yard.seed_id);
		if (yard.left_time > 0)
			AddBubble().SetTimeBubble(Yard(yard.field_num), yard.field_num, yard.left_time, false, seed);
		else
			AddBubble().SetIconBubble(Yard(yard.field_num), yard.field_num, 1.3f, "FarmAtlas", seed.Icon, new EventDelegate(() => OnClickHarvest(yard.field_num, seed)), seed);
	}

	public void OnBubbleDestroy(FarmBubble bubble)
	{
		m_Bubbles.Remove(bubble);
	}

	/// <summary>
	/// The plot is grown at once (paid on the server, or free in the tutorial): ready to harvest.
	/// </summary>
	public void YardImmediateComplete(string seed_id, int field_num)
	{
		foreach (MyYardData yard in FarmData.ms_MyYardData)
		{
			if (yard.field_num != field_num || yard.seed_id != seed_id)
				continue;

			yard.left_time = 0;
			yard.finish_time = System.DateTime.Now;

			FarmBubble old = m_Bubbles.Find(b => b != null && b.GetFieldNumber() == field_num);
			if (old != null)
			{
				m_Bubbles.Remove(old);
				Destroy(old.gameObject);
			}
			ShowYardBubble(yard);
			return;
		}
	}

	/// <summary>
	/// An empty plot of one's own waits for a seed; a growing one shows its time again.
	/// </summary>
	void OnClickYard(int field_num)
	{
		MyYardData yard = FarmData.ms_MyYardData.Find(y => y.field_num == field_num);
		if (!IsMine || yard == null)
			return;

		m_Field = string.IsNullOrEmpty(yard.seed_id) ? field_num : -1;
		FarmBubble bubble = m_Bubbles.Find(b => b != null && b.GetFieldNumber() == field_num);
		if (bubble != null && bubble.GetType() == FarmBubble.BUBBLE_TYPE.BT_TIME_BUBBLE)
			bubble.AddShowTime();
		else if (bubble == null && yard.left_time > 0)
			ShowYardBubble(yard);
	}

	void OnClickSeed(SeedInfo seed)
	{
		if (m_Field < 0)
			return;

		ClientNet.webServer.REQ_SeedPlant(seed.Id, m_Field.ToString(), (rcode, data) =>
		{
			if (rcode == 0)
				On_Farm(data);
		});
		m_Field = -1;
	}

	void OnClickHarvest(int field_num, SeedInfo seed)
	{
		ClientNet.webServer.REQ_SeedHarvest(seed.Id, field_num.ToString(), (rcode, data) =>
		{
			if (rcode != 0)
				return;

			PlayerAllyMonList.AddMon(PlayerHeros.JsonToAllyMonster(data["monster"]));
			On_Farm(data);
		});
	}

	public void OnBtnExpand()
	{
		FarmExpansionData exp = FarmData.GetExpansionData(FarmData.ms_MyYardData.Count);
		if (exp == null)
			return;

		popMsgBox.Pop(LocalizeManager.Translate("{0} {1}을 사용하여 밭을 {2}개로 확장하시겠습니까?", exp.Price, exp.PriceType, exp.MaxFarm), popMsgBox.MT_OK_CANCEL, (o) =>
		{
			ClientNet.webServer.REQ_FarmExpansion(exp.MaxFarm.ToString(), (rcode, data) =>
			{
				if (rcode == 0)
					On_Farm(data);
			});
		});
	}

	public void ShowSkillUpPanel(FARM_SKILL_INFO skill, int need_point, string spriteName)
	{
		string msg = LocalizeManager.Translate("농장 포인트 {0}을 사용하여 스킬을 올리시겠습니까?", need_point);
		popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, (o) =>
		{
			ClientNet.webServer.REQ_FarmSkill(skill.id, (rcode, data) =>
			{
				if (rcode != 0)
					return;

				skill.level = (int)data["level"].n;
				FarmData.FarmPoint = (int)data["farm_point"].n;
				RefreshSkill();
			});
		});
	}

	public void ShowSkillStatus(FARM_SKILL_INFO skill)
	{
		FARM_SKILL_POINT_DATA point = FarmData.GetFarmSkillData(skill.id, skill.level);
		FARM_SKILL_DATA data = FarmData.ms_FarmSkillData.Find(d => d.id == skill.id);
		string name = data != null ? LocalizeManager.Translate(data.name) : skill.id;
		popMsgBox.Pop(string.Format("{0} Lv.{1} ({2})", name, skill.level, point != null ? point.Value : 0), popMsgBox.MT_OK);
	}

	/// <summary>
	/// The dice: another player's farm, or back to one's own.
	/// </summary>
	public void OnBtnRandom()
	{
		ClientNet.webServer.REQ_FarmThiefRandom((rcode, data) =>
		{
			if (rcode == 0)
				Visit(data["char_id"].str);
			else
				popMsgBox.Pop(LocalizeManager.Translate("들어갈 수 있는 농장이 없습니다."), popMsgBox.MT_OK);
		});
	}

	public void OnBtnMyFarm()
	{
		Visit(PlayerHeros.Player.Status.CHARID);
	}

	void OnClickThief(int field_num)
	{
		ClientNet.webServer.REQ_FarmThief(m_TargetId, field_num.ToString(), (rcode, data) =>
		{
			if (rcode != 0)
			{
				popMsgBox.Pop(LocalizeManager.Translate("훔치기에 실패했습니다."), popMsgBox.MT_OK);
				return;
			}

			PlayerHeros.Gold = (int)data["gold"].n;
			ClientNet.webServer.REQ_FarmGold((rcode2, gold) =>
			{
				if (rcode2 == 0)
					popMsgBox.Pop(LocalizeManager.Translate("훔친 골드 {0} (총 {1})", data["stolen"].n, gold["gold"].n), popMsgBox.MT_OK);
			});
			Visit(m_TargetId);
		});
	}

	void OnClickHelp(int field_num)
	{
		ClientNet.webServer.REQ_FarmHelp(m_TargetId, field_num.ToString(), (rcode, data) =>
		{
			if (rcode != 0)
				return;

			FarmData.FarmPoint = (int)data["farm_point"].n;
			Visit(m_TargetId);
		});
	}

	/// <summary>
	/// The thief on one's own plot is sent away; a booby trap may then be set against him.
	/// </summary>
	void OnClickCheckThief(int field_num, string thief_id, string nick_name)
	{
		ClientNet.webServer.REQ_FarmThiefCheck(field_num.ToString(), (rcode, data) =>
		{
			if (rcode != 0)
				return;

			On_Farm(data);
			popMsgBox.Pop(LocalizeManager.Translate("{0}에게 부비 트랩을 설치하시겠습니까?", nick_name), popMsgBox.MT_OK_CANCEL, (o) =>
			{
				ClientNet.webServer.REQ_FarmSpecial(thief_id);
			});
		});
	}

	public void OnBtnTown()
	{
		AutoFade.LoadLevelAdditive("Lobby", Color.black);
	}
}
