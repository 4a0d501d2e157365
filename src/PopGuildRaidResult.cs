using UnityEngine;

/// <summary>
/// Result of a guild raid fight: the raid, the damage dealt (GuildRaidManager.BattleDamage) and
/// the rewards of the guild_raid_end reply; closing it goes back (onClose).
/// </summary>
public class PopGuildRaidResult : Panel
{
	public UILabel m_lblRaidName;
	public UILabel m_lblDamage;

	System.Action m_OnClose;

	public static PopGuildRaidResult Create()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/GuildRaid/PopGuildRaidResult", true);
		PopGuildRaidResult pop = go.GetComponent<PopGuildRaidResult>();
		pop.Open();
		return pop;
	}

	public void SetData(JSONObject data, System.Action onClose)
	{
		m_OnClose = onClose;
		m_lblRaidName.text = GuildRaidManager.RaidName;
		m_lblDamage.text = GuildRaidManager.BattleDamage.ToString("#,0");

		if (data != null)
			UI_Utill.RecvReward(data);
	}

	public void OnClick_Close()
	{
		Close();
		Destroy(gameObject);
		if (m_OnClose != null)
			m_OnClose();
	}
}
