using UnityEngine;

/// <summary>
/// One arena team: the own attack or defence team, or a rival from the search (targetInfo, rank,
/// random_str for arena_start/arena_end). Five slots, null for an empty one.
/// </summary>
public class ArenaBattleTeaminfo
{
	public UserDefault targetInfo;
	public CActor[] group = new CActor[5];
	public FormationType formation = FormationType.Normal;
	public int rank;
	public string random_str = string.Empty;

	int m_BattlePoint = -1;

	/// <summary>
	/// The value the server gave, else summed from the members.
	/// </summary>
	public int battlePoint
	{
		get
		{
			if (m_BattlePoint >= 0)
				return m_BattlePoint;

			int point = 0;
			foreach (CActor actor in group)
			{
				if (actor != null)
					point += actor.GetBattlePoint();
			}
			return point;
		}
		set { m_BattlePoint = value; }
	}

	/// <summary>
	/// Destroys the team's actors: only for teams that own them (rivals).
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < group.Length; ++i)
		{
			if (group[i] != null)
				GameObject.Destroy(group[i].gameObject);
			group[i] = null;
		}
	}

	public int GetMemberCount()
	{
		int count = 0;
		foreach (CActor actor in group)
		{
			if (actor != null)
				++count;
		}
		return count;
	}
}
