using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Actors made only to be shown for a while (friends' heroes, ranking avatars), kept in named
/// groups so that the screen that made them removes them all when it closes.
/// </summary>
public class TemporaryPlayerMgr
{
	const string DefaultGroup = "defaultTemporary";

	static Dictionary<string, List<CActor>> groups = new Dictionary<string, List<CActor>>();

	public static void AddTmpPlayer(CActor actor, string group = DefaultGroup)
	{
		if (actor == null)
			return;
		if (string.IsNullOrEmpty(group))
			group = DefaultGroup;
		List<CActor> list;
		if (!groups.TryGetValue(group, out list))
			groups[group] = list = new List<CActor>();
		if (!list.Contains(actor))
			list.Add(actor);
	}

	/// <summary>
	/// Destroys the actors of the group (the default group when none is named).
	/// </summary>
	public static void ClearTmpChildPlayer(string group = null)
	{
		if (string.IsNullOrEmpty(group))
			group = DefaultGroup;
		List<CActor> list;
		if (!groups.TryGetValue(group, out list))
			return;
		groups.Remove(group);
		foreach (CActor actor in list)
			if (actor != null)
				Object.Destroy(actor.gameObject);
	}
}
