/*
 * Keeps, in static state, the names of the last three scenes passed to InsertScene and reports the
 * one before the newest.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneHistoryManager {

    const int levelHistoryCount = 3;
    private static List<string> sceneHistory = new List<string>();

	public static void InsertScene(string levelName){
        sceneHistory.Add(levelName);
        if (sceneHistory.Count > levelHistoryCount)
        {
            sceneHistory.RemoveAt(0);
        }
	}

    /// <summary>
    /// Returns the second-newest entry: after inserting A, B, C and D the list holds B, C, D and
    /// this gives C; with fewer than two entries it gives an empty string.
    /// </summary>
    public static string GetPrevScene()
    {
        int count = sceneHistory.Count;
        if (count < 2)
        {
            return string.Empty;
        }
        return sceneHistory[count - 2];
    }
}
