/*
 * Holds a stage's id, score and two reward flags; ToString prints only the id and score.
 */
using UnityEngine;

public class StageClearInfo {
	public string StageId;
	public int Score;
	public bool Reward;
	public bool EventReward;
	public StageClearInfo(string stage_id, int score, bool reward, bool EReward)
	{
		StageId = stage_id;
		Score = score;
		Reward = reward;
		EventReward = EReward;
	}
	public string ToString()
	{
		return "StageClear = " + StageId + " - " + Score;
	}
}
