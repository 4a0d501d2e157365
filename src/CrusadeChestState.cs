/*
 * Drives a crusade stage's chest display. Disable shows the closed-chest sprite in gray, Enable
 * hides the sprite and shows chestStates[1], and Open swaps that object for chestStates[2] and
 * replays its position tween. Clear shows the opened sprite in color.
 */
using UnityEngine;

public class CrusadeChestState : MonoBehaviour
{
	private CrusadeStage m_stage;

	public GameObject[] chestStates = new GameObject[4];
	
	private System.Action On_RewardSeqEnd;

	public void Disable (CrusadeStage _stage)
	{		
		_stage._sprStage.enabled = true;		
		_stage._sprStage.spriteName = "cru_chest01";
		_stage._sprStage.GrayScale(true);
		
		for (int i = 0; i < chestStates.Length; i++)
		{
			chestStates[i].SetActive(false);
		}
	}
	
	public void Clear(CrusadeStage _stage)
	{		
		_stage._sprStage.enabled = true;		
		_stage._sprStage.spriteName = "cru_chest03";
		_stage._sprStage.GrayScale(false);
		
		for (int i = 0; i < chestStates.Length; i++)
		{
			chestStates[i].SetActive(false);
		}
	}
	
	public void Enable (CrusadeStage _stage)
	{
		_stage._sprStage.enabled = false;		
		chestStates[1].SetActive(true);
	}
	
	public void Open (CrusadeStage _stage, System.Action Callback = null)
	{
		m_stage = _stage;
		On_RewardSeqEnd = Callback;
		
		_stage._sprStage.enabled = false;
		chestStates[1].SetActive(false);
		chestStates[2].SetActive(true);
		
		TweenPosition tween = chestStates[2].GetComponent<TweenPosition>();
		tween.ResetToBeginning();
		tween.PlayForward();
	}
	
	/// <summary>
	/// Relies on Open having stored the stage and callback. It clears the chest and fires the
	/// callback once, then drops it, so a repeat call only runs Clear.
	/// </summary>
	public void On_RewardSeq ()
	{
		TELSAVAN.LogWarning("Start Reward Select!!!");
		Clear(m_stage);
		
		if (On_RewardSeqEnd != null)
		{
			On_RewardSeqEnd();
			On_RewardSeqEnd = null;
		}
	}
}
