/*
 * Opens the monthly attendance popup from the lobby when today's login reward is unclaimed, and
 * runs an optional callback once the popup flow ends. Closing the popup also starts the VIP
 * attendance check. The month data fetched here is left in MonthEvent.backupData, so the popup
 * builds its grid from that cache.
 */
using System;
using UnityEngine;

public class PopAttendance : MonoBehaviour
{
	public UILabel lblTitle;
	public MonthEvent _monthEvent;

	public static void LobbyPop(Action onRecv = null)
	{
		onEndCallback = onRecv;
		
		ClientNet.webServer.REQ_MonthData((int rcode, JSONObject data) => {
			if(rcode == 0) {
				MonthEvent.backupData = data;
				// An unclaimed reward opens the popup and defers the callback to OnDestroy; a
				// failed request or an already claimed reward runs it at once.
				if (!data["reward_check"].b)
				{
					Pop();
					return;
				}
			}
			InvokeEndCallback();
		}, true);
	}

	private static Action onEndCallback = null;

	private static void InvokeEndCallback()
	{
		// Clearing the field before the call makes each stored callback run at most once, even if
		// the call itself starts another LobbyPop.
		Action cb = onEndCallback;
		onEndCallback = null;
		if (cb != null)
			cb();
	}

	public static void Pop() {
		// The popup is created after the quest refresh reply, whatever its result code.
		QuestManager.UpdateQuestFromSrv((int rcode1, JSONObject data1) => {
			GameObject prefab = NGUIScene.AddChild("Prefabs/UI/lobby/Event/PopAttendance", true);
		});
	}

	void Start()
	{
		LobbyScene.FromLogin = false;
		
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);

		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
		MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);

		_monthEvent.gameObject.SetActive(true);

		_monthEvent.SetData();
	}

	void OnDestroy()
	{
		MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
		
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
		// Destroying the popup chains the VIP attendance check before the callback.
		PopVipAttendance.LobbyPop();
		InvokeEndCallback();
	}

	public void OnBtnClose()
	{
		Destroy(gameObject); // 팝업 끄기
	}
}
