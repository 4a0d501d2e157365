/*
 * Pause popup that sets DungeonPanel.IsBattlePause, freezes game time by setting Time.timeScale to
 * 0, and restores the saved scale on close.
 */
using UnityEngine;
using System;

public class PopBattlePause : MonoBehaviour {
	
	public static Action On_ExitFunc = null;
	float originTimeScale;
	
	void Start(){
		DungeonPanel.IsBattlePause = true;
		originTimeScale = Time.timeScale;
		Time.timeScale = 0f;
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
	}
	
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
		PlayerControlManager.ActivateJoystick(true);
	}
	
	public void OnClickClose()
	{
		DungeonPanel.IsBattlePause = false;
		Time.timeScale = originTimeScale;
		// Time resumes at once; the object itself is removed a second later.
		Destroy(gameObject, 1f);
	}
	
	public void OnClickExitDungeon()
	{
		OnBattleExit();
	}
	
	private void OnBattleExit()
	{
		// Marks the battle as timed out, hides the popup, then closes it normally so the time
		// scale is restored.
		BattleGroup.BattleTimeOut = true;
		this.gameObject.SetActive(false);
		OnClickClose();
	}
	
}
