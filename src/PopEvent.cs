/*
 * Runs a lobby event popup whose tabs each show one event panel. LobbyPop fetches month data,
 * stores it in MonthEvent.backupData, and calls Pop only when the server reports reward_check as
 * false. Pop refreshes quests from the server and then adds the popup prefab. Each tab handler
 * clears the active children of the shared scroll view, shows its own panel, hides the other six
 * and asks that panel to fill itself. While the popup is open the joystick is disabled and the
 * popup holds the close-popup back key, and destroying the popup restores both.
 */
using System;
using UnityEngine;

public class PopEvent : MonoBehaviour
{
	public UILabel lblTitle;

	public UIScrollView _scrollView;

	public MonthEvent _monthEvent;
	public DailyQuest _dailyQuest;
	public DailyReward _dailyReward;
	public LevelUp _levelUp;
	public CrystalReward _crystalReward;
	public WorldClear _worldClear;
	public LabyrinthClear _labyrinthClear;

	public static void LobbyPop()
	{
		ClientNet.webServer.REQ_MonthData((int rcode, JSONObject data) => {
			if(rcode == 0) {
				// The data is stored before the reward check, so MonthEvent holds it even when no
				// popup opens; a nonzero rcode skips both the storing and the popup.
				MonthEvent.backupData = data;
				if (!data["reward_check"].b)
				{
					Pop();
				}
			}
		}, true);
	}

	public static void Pop() {
		// The prefab is added inside the quest callback, so the quest update has come back before
		// the popup's panels exist.
		QuestManager.UpdateQuestFromSrv((int rcode1, JSONObject data1) => {
			GameObject prefab = NGUIScene.AddChild("Prefabs/UI/lobby/Event/PopEvent", true);
		});
	}

	void Start()
	{
		// These two calls are undone in OnDestroy; keep the pair symmetric, or the joystick stays
		// off or a handler for a destroyed popup stays subscribed.
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
		MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
	}

	void OnDestroy()
	{
		LobbyScene.FromLogin = false;
		MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
	}

	public void OnBtnClose()
	{
		Destroy(gameObject);
	}

	void ClearGrid(UIGrid grid)
	{
	}

	/// <summary>
	/// Only active children are destroyed, so inactive ones under the view remain. Unity defers
	/// Destroy to the end of the frame, so childCount does not shrink during this loop.
	/// </summary>
	void ClearScroll(UIScrollView view)
	{
		for (int i = 0; i < view.transform.childCount; i++)
		{
			GameObject go = view.transform.GetChild(i).gameObject;
			if (go != null && go.activeSelf)
			{
				Destroy(go.gameObject);
			}
		}
	}

	public void OnClickAttendance()
	{
		// UIToggle.current is the toggle raising this callback, and it fires when switched off
		// too; the check lets only the newly selected tab do work.
		if (UIToggle.current.value)
		{
			ClearScroll(_scrollView);

			// Attendance is the one tab that hides the scroll view.
			_scrollView.gameObject.SetActive(false);
			_monthEvent.gameObject.SetActive(true);
			_dailyQuest.gameObject.SetActive(false);
			_dailyReward.gameObject.SetActive(false);
			_levelUp.gameObject.SetActive(false);
			_worldClear.gameObject.SetActive(false);
			_labyrinthClear.gameObject.SetActive(false);
			_crystalReward.gameObject.SetActive(false);

			_monthEvent.SetData();
		}
	}

	public void OnClickDailyQuest()
	{
		if (UIToggle.current.value)
		{
			ClearScroll(_scrollView);

			_scrollView.gameObject.SetActive(true);
			_monthEvent.gameObject.SetActive(false);
			_dailyQuest.gameObject.SetActive(true);
			_dailyReward.gameObject.SetActive(false);
			_levelUp.gameObject.SetActive(false);
			_worldClear.gameObject.SetActive(false);
			_labyrinthClear.gameObject.SetActive(false);
			_crystalReward.gameObject.SetActive(false);

			_dailyQuest.setData();
		}
	}

	public void OnClickDailyReward()
	{
		if (UIToggle.current.value)
		{
			setDailyReward();
		}
	}

	/// <summary>
	/// Public so it can be called without a toggle.
	/// </summary>
	public void setDailyReward()
	{
		ClearScroll(_scrollView);

		_scrollView.gameObject.SetActive(true);
		_monthEvent.gameObject.SetActive(false);
		_dailyQuest.gameObject.SetActive(false);
		_dailyReward.gameObject.SetActive(true);
		_levelUp.gameObject.SetActive(false);
		_crystalReward.gameObject.SetActive(false);
		_worldClear.gameObject.SetActive(false);
		_labyrinthClear.gameObject.SetActive(false);

		_dailyReward.setData();
	}

	public void OnClickLevelUp()
	{
		if (UIToggle.current.value)
		{
			// Unlike the other tabs, the switch waits for the server reply, so the previous tab
			// stays visible until it arrives; the reply's JSON goes straight to the level-up
			// panel.
			ClientNet.webServer.REQ_LevelUpRewardList((int rcode, JSONObject data) => {
				ClearScroll(_scrollView);

				_scrollView.gameObject.SetActive(true);
				_monthEvent.gameObject.SetActive(false);
				_dailyQuest.gameObject.SetActive(false);
				_dailyReward.gameObject.SetActive(false);
				_worldClear.gameObject.SetActive(false);
				_labyrinthClear.gameObject.SetActive(false);
				_crystalReward.gameObject.SetActive(false);
				_levelUp.gameObject.SetActive(true);

				_levelUp.setData(data);
			});
		}
	}

	public void OnClickCrystalReward()
	{
		if (UIToggle.current.value)
		{
			ClearScroll(_scrollView);

			_scrollView.gameObject.SetActive(true);
			_monthEvent.gameObject.SetActive(false);
			_dailyQuest.gameObject.SetActive(false);
			_dailyReward.gameObject.SetActive(false);
			_levelUp.gameObject.SetActive(false);
			_worldClear.gameObject.SetActive(false);
			_labyrinthClear.gameObject.SetActive(false);
			_crystalReward.gameObject.SetActive(true);

			_crystalReward.setData();
		}
	}

	public void OnClickWorldClear()
	{
		if (UIToggle.current.value)
		{
			ClearScroll(_scrollView);

			_scrollView.gameObject.SetActive(true);
			_monthEvent.gameObject.SetActive(false);
			_dailyQuest.gameObject.SetActive(false);
			_dailyReward.gameObject.SetActive(false);
			_levelUp.gameObject.SetActive(false);
			_crystalReward.gameObject.SetActive(false);
			_labyrinthClear.gameObject.SetActive(false);
			_worldClear.gameObject.SetActive(true);

			_worldClear.setData();
		}
	}

	/// <summary>
	/// The handlers toggle panels in different orders, but each ends in the same state: the scroll
	/// view is on and only its own panel is active.
	/// </summary>
	public void OnClickLabylinthClear()
	{
		if (UIToggle.current.value)
		{
			ClearScroll(_scrollView);

			_scrollView.gameObject.SetActive(true);
			_monthEvent.gameObject.SetActive(false);
			_dailyQuest.gameObject.SetActive(false);
			_dailyReward.gameObject.SetActive(false);
			_levelUp.gameObject.SetActive(false);
			_crystalReward.gameObject.SetActive(false);
			_worldClear.gameObject.SetActive(false);
			_labyrinthClear.gameObject.SetActive(true);

			_labyrinthClear.setData();
		}
	}
}
