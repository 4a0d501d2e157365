/*
 * Builds and maintains the level-up reward list inside the event popup, and answers whether any
 * level-up reward is waiting to be claimed. The server's reward list is cached in the static
 * _LevelupQuestRewardRecv, which setData, isRewarded and both isCompleteLevelUpQuest overloads
 * read. SetDataCo filters the event table against that cache and the player's level, then lays out
 * one cloned slot per eligible entry. Claiming a slot goes through OnClickReward, which removes
 * that slot, re-fetches the list and refreshes red dots. A list is filled only when setData is
 * called with a fresh server response.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelUp : MonoBehaviour
{
	/// <summary>
	/// Server response whose "list" array holds a "level" and a "reward" flag per entry; null until
	/// the first list request succeeds, and shared by every instance.
	/// </summary>
	public static JSONObject _LevelupQuestRewardRecv = null;

	public UIScrollView _scrollView;
	public LevelUpSlot _slotTemplate;

	List<LevelUpSlot> _slotList = new List<LevelUpSlot>();

	List<GameObject> _scrollItems = new List<GameObject>();
	/// <summary>
	/// Vertical spacing in local units between consecutive slots.
	/// </summary>
	int _gridHeight = 162;
	private LevelUpSlot _selectedSlot;
	
	private Vector3 vStartPos = new Vector3(223, 17, 0); // grid pos

	void Awake()
	{
		// The template stays inactive under this object; only its clones are activated and moved
		// into the scroll view.
		_slotTemplate.gameObject.SetActive(false);

		_slotTemplate.transform.parent = gameObject.transform;
	}

	void OnDestroy ()
	{
	}

	/// <summary>
	/// With no argument, destroys every slot and empties the list. With a slot, destroys just that
	/// one and closes the gap through Reposition; returning right after Remove keeps the loop from
	/// running on a list it has just changed.
	/// </summary>
	void removeSlot(LevelUpSlot remSlot = null)
	{
		for (int i = 0; i < _slotList.Count; i++)
		{
			LevelUpSlot slot = _slotList[i];
			if (slot != null)
			{
				if (remSlot != null)
				{
					if (remSlot == slot)
					{
						Destroy(slot.gameObject);
						_slotList.Remove(slot);

						Reposition();
						return;
					}
				}
				else
				{
					slot.gameObject.transform.parent = null;
					Destroy(slot.gameObject);
				}
			}
		}
		_slotList.Clear();
	}

	public void OnClickReward(LevelUpSlot slot)
    {
		// The level is sent as a string; the reply is handled only when rcode is 0.
		ClientNet.webServer.REQ_LevelUpReward(slot._info.Level.ToString(), (int rcode, JSONObject data) =>
		{
			if (rcode != 0)
				return;

			popItemGetList.pop(data, LocalizeManager.Translate("보상을 받았습니다."));
			UI_Utill.RecvReward(data);

			removeSlot(slot);

			//일일보상 루틴 재시작
			ClientNet.webServer.REQ_LevelUpRewardList((int rcode2, JSONObject data2) => {
				if (rcode2 != 0) {
					return;
				}

				_LevelupQuestRewardRecv = data2;
				MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopEvent>(false));
			});
		});
	}

	/// <summary>
	/// Puts the slot under the scroll view at vStartPos offset by yPos and returns that offset
	/// unchanged. SetDataCo then subtracts _gridHeight: the first slot lands at y 17, the next yPos
	/// is -162, and the second lands at -145.
	/// </summary>
	public float AddToScroll(GameObject slot, float yPos)
	{
		Transform T = slot.transform;
		T.parent = _scrollView.gameObject.transform;

		Vector3 newSlotPos = T.localPosition;
		newSlotPos.x = vStartPos.x;
		newSlotPos.y = vStartPos.y + yPos;

		T.localPosition = newSlotPos;

		T.localRotation = Quaternion.identity;
		T.localScale = Vector3.one;

		slot.layer = _scrollView.gameObject.layer;

		float resultY = newSlotPos.y - vStartPos.y;

		return resultY;
	}

	/// <summary>
	/// Restacks the remaining slots from index 0. For example, after a removal the slot at index 2
	/// goes to y = 17 - 162*2 = -307.
	/// </summary>
	void Reposition()
	{
		for (int i = 0; i < _slotList.Count; i++)
		{
			LevelUpSlot slot = _slotList[i];
			Vector3 newSlotPos = slot.gameObject.transform.localPosition;
			newSlotPos.x = vStartPos.x;

			newSlotPos.y = vStartPos.y - (_gridHeight * i);
			slot.gameObject.transform.localPosition = newSlotPos;
		}
	}

	public void setData(JSONObject data)
	{
		_LevelupQuestRewardRecv = data;
		StartCoroutine(SetDataCo());
	}

	/// <summary>
	/// Sorting by Level first makes the list run in ascending level. Yielding once per slot spreads
	/// instantiation across frames while the wait indicator is shown.
	/// </summary>
	IEnumerator SetDataCo() {
		WaitPrgs.show(false, false);
		removeSlot();
		float yPos = 0;

		LevelUpEventData.LevelUpEventInfoList.Sort((LevelUpEventInfo a, LevelUpEventInfo b)=> {
			return a.Level.CompareTo(b.Level);
		});

		for (int i = 0; i < LevelUpEventData.LevelUpEventInfoList.Count; i++) {
			LevelUpEventInfo info = LevelUpEventData.LevelUpEventInfoList[i];

			if (isRewarded(info.Level))
				continue;
			// An entry is shown only when it is unclaimed and the player's level has reached both
			// OpenLevel and ShowLevel.
			if (PlayerHeros.Player.Status.LV < info.OpenLevel)
				continue;

			if (info.ShowLevel > PlayerHeros.Player.Status.LV)
				continue;

			LevelUpSlot newSlot = Instantiate(_slotTemplate) as LevelUpSlot;
			newSlot.gameObject.SetActive(true);
			newSlot.setData(info);
			_slotList.Add(newSlot);
			yPos = this.AddToScroll(newSlot.gameObject, yPos) - _gridHeight;
			yield return null;
		}
		MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentToParent<PopEvent>(gameObject, false));
		WaitPrgs.hide();
	}

	/// <summary>
	/// Returns false when no list is cached yet; otherwise true if any entry with this level has
	/// its reward flag set.
	/// </summary>
	static bool isRewarded(int level)
	{
		if (_LevelupQuestRewardRecv == null) {
			return false;
		}

		JSONObject List = _LevelupQuestRewardRecv["list"];

		for (int i = 0; i < List.Count; i++) {
			int lvl = (int)List[i]["level"].n;
			if (lvl == level) {
				bool reward = List[i]["reward"].b;
				if (reward) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Guards against sending a second list request while one is still in flight.
	/// </summary>
	static bool isSendLevelReward = false;
	public static bool isCompleteLevelUpQuest()
	{
		// On the first call without cached data, this returns false, sends one request and
		// refreshes the lobby red dot when the reply arrives.
		if (_LevelupQuestRewardRecv == null && !isSendLevelReward) {
			isSendLevelReward = true;
			ClientNet.webServer.REQ_LevelUpRewardList((int rcode, JSONObject data) => {
				isSendLevelReward = false;
				if (rcode != 0) {
					return;
				}

				_LevelupQuestRewardRecv = data;
				MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
			});
			return false;
		}
		return isCompleteLevelUpQuest(_LevelupQuestRewardRecv);
	}

	static bool isCompleteLevelUpQuest(JSONObject LevelupQuestRewardRecv)
	{
		for (int i = 0; i < LevelUpEventData.LevelUpEventInfoList.Count; i++)
		{
			LevelUpEventInfo info = LevelUpEventData.LevelUpEventInfoList[i];

			if (isRewarded(info.Level))
				continue;
			if (PlayerHeros.Player.Status.LV < info.OpenLevel)
				continue;

			if (info.ShowLevel > PlayerHeros.Player.Status.LV)
				continue;

			// Reports true for the first shown entry whose Level the player has also reached, that
			// is, a reward that can be claimed now.
			if (PlayerHeros.Player.Status.LV >= info.Level)
				return true;
		}
		return false;
	}
}
