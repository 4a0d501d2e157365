using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The farm ("Farm" scene): farm_start gives the plots (FarmData) and the farm skills
/// ("farm_skill": [{"id","level"}]); a time bubble shows over each planted plot, the skill slots
/// spend farm points on farm_skill.
/// </summary>
public class FarmScene : Scene
{
	public class FARM_SKILL_INFO
	{
		public string id;
		public int level;
	}

	public Camera m_FarmCamera;
	public Transform[] m_Yards;		// plot objects by field number
	public FarmSkill[] m_SkillSlots;
	public UILabel m_lblFarmPoint;

	List<FARM_SKILL_INFO> m_Skills = new List<FARM_SKILL_INFO>();
	List<FarmBubble> m_Bubbles = new List<FarmBubble>();

	void Awake()
	{
		GameSetting.Init();
		ClientNet.InitNet();
		AutoResolution.ResolutionView();
		NGUIScene.ResetNGUI();

		FarmBubble.ms_FarmScene = this;
		FarmBubble.ms_FarmCamera = m_FarmCamera;
		FarmPanel.Create();
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

		ClientNet.webServer.REQ_FarmStart(PlayerHeros.Player.Status.CHARID, On_FarmStart);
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

		FarmData.SetUserFarmData(data);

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
		RefreshSkill();

		foreach (MyYardData yard in FarmData.ms_MyYardData)
		{
			if (!string.IsNullOrEmpty(yard.seed_id))
				ShowYardBubble(yard);
		}
	}

	void RefreshSkill()
	{
		if (m_lblFarmPoint != null)
			m_lblFarmPoint.text = FarmData.FarmPoint.ToString();

		for (int i = 0; i < m_SkillSlots.Length; ++i)
			m_SkillSlots[i].SetData(i < m_Skills.Count ? m_Skills[i] : null, FarmData.FarmPoint, this);
	}

	void ShowYardBubble(MyYardData yard)
	{
		if (yard.field_num < 0 || yard.field_num >= m_Yards.Length)
			return;

		GameObject go = NGUIScene.AddChild("Prefabs/Farm/FarmBubble", true);
		FarmBubble bubble = go.GetComponent<FarmBubble>();
		bubble.SetTimeBubble(m_Yards[yard.field_num], yard.field_num, yard.left_time, yard.left_time <= 0, FarmData.GetData(yard.seed_id));
		m_Bubbles.Add(bubble);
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

	public void ShowSkillUpPanel(FARM_SKILL_INFO skill, int need_point, string spriteName)
	{
		string msg = LocalizeManager.Translate("농장 포인트 {0}을 사용하여 스킬을 올리시겠습니까?", need_point);
		popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, (o) =>
		{
			ClientNet.webServer.REQ_FarmSkill(skill.id, (rcode, data) =>
			{
				if (rcode != 0)
					return;

				skill.level++;
				FarmData.FarmPoint = data != null && data.HasField("farm_point") ? (int)data["farm_point"].n : FarmData.FarmPoint - need_point;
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

	public void OnBtnTown()
	{
		AutoFade.LoadLevelAdditive("Lobby", Color.black);
	}
}
