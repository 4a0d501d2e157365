/*
 * Holds a labyrinth stage's id, score and two reward flags, all set by the constructor.
 */
using UnityEngine;

public class LabyrinthClearInfo {
	
	public string id;
	public int score;
	public bool reward;
	public bool event_reward;
	
	public LabyrinthClearInfo(string stage_id, int scr, bool rwrd, bool e_reward)
	{
		id = stage_id;
		score = scr;
		reward = rwrd;
		event_reward = e_reward;
	}
}
