/*
 * Holds distance, vertical, horizontal and relative position values set on the component; while
 * the loaded level's name contains "Dungeon" or "Tutorial", distance and vertical come from
 * GameSetting instead of the fields.
 */
using UnityEngine;

public class SceneSetting : MonoBehaviour {
    public float idealRelativeHorizontalPos;
    public float idealRelativeVerticalPos;

    public float distance = 13f;
    public float vertical = 35f;

    public float horizontal = 180f;

	public float GetDistance()
    {
		// A substring test on the current level name, so any scene whose name contains either word
		// takes the GameSetting value.
		if(Application.loadedLevelName.Contains("Dungeon") ||
			Application.loadedLevelName.Contains("Tutorial"))
        {
            return GameSetting.Distance;
        }

		return distance;
    }

	public float GetVertical()
    {
		if(Application.loadedLevelName.Contains("Dungeon") ||
			Application.loadedLevelName.Contains("Tutorial"))
        {
			return GameSetting.Vertical;
        }
		return vertical;
    }

	public float GetHorizontal()
    {
        return horizontal;
    }

	public float GetRelativeHorizontalPos()
    {
        return idealRelativeHorizontalPos;
    }

	public float GetRelativeVerticalPos()
    {
        return idealRelativeVerticalPos;
    }
}
