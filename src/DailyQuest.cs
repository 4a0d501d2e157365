/*
 * Builds a scroll list of daily quest rows from QuestManager.quest_list, placing quests whose
 * goals are met above those still in progress, and rebuilds the list after a reward is claimed.
 * setData starts SetDataCo, which destroys the old rows, clones the hidden template for each
 * eligible quest and stacks the clones downward through AddToScroll. Row buttons call back into
 * OnClickReward, which asks QuestManager for the reward and, on rcode 0, shows a popup and calls
 * setData again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyQuest : MonoBehaviour
{
	public UIScrollView _scrollView;
	public DailyQuestSlot _slotTemplate;

	DailyQuestSlot _selectedSlot = null;

	List<DailyQuestSlot> _QuestSlotList = new List<DailyQuestSlot>();

	List<GameObject> _scrollItems = new List<GameObject>();

	/// <summary>
	/// Vertical spacing between rows in scroll-view local units; each new row is placed this far
	/// below the previous one.
	/// </summary>
	int _gridHeight = 162;

	Vector3 vStartPos = new Vector3(223, 17, 0);

	void Awake()
	{
		this._slotTemplate.gameObject.SetActive(false);
		this._slotTemplate.transform.parent = this.gameObject.transform;
	}

	void OnDestroy()
	{
	}

	void removeAllSlot()
	{
		for (int i = 0; i < this._QuestSlotList.Count; i++)
		{
			DailyQuestSlot userItemSlot = this._QuestSlotList[i];

			if (userItemSlot != null)
			{
				// The row is detached before Destroy so it leaves the scroll view at once, because
				// Destroy only takes effect at the end of the frame.
				userItemSlot.gameObject.transform.parent = null;
				GameObject.Destroy(userItemSlot.gameObject);
			}
		}
		this._QuestSlotList.Clear();
	}

	public void OnClickReward(DailyQuestSlot slot)
	{
		QuestManager.RecvReward(slot._info.id, (int rcode, JSONObject data) =>
		{
			if (rcode == 0)
			{
				QuestInfo info = QuestData.GetData(slot._info.id);
				popItemGetList.popQuest(info);
				
				setData();
			}
		});
	}

	/// <summary>
	/// Puts the slot at vStartPos offset by yPos and returns that offset. Callers subtract
	/// _gridHeight from the result, so rows land at y 17, -145, -307 and so on.
	/// </summary>
	public float AddToScroll(GameObject slot, float yPos)
	{
		Transform tr = slot.transform;
		tr.parent = this._scrollView.gameObject.transform;

		Vector3 pos = tr.localPosition;
		pos.x = this.vStartPos.x;
		pos.y = this.vStartPos.y + yPos;
		tr.localPosition = pos;

		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;

		slot.layer = this._scrollView.gameObject.layer;

		return pos.y - vStartPos.y;
	}

	public void setData()
	{
		// With an empty list this returns before the coroutine runs, so any rows already shown
		// stay on screen.
		if (QuestManager.quest_list.Count == 0)
			return;

		StartCoroutine("SetDataCo");
	}

	IEnumerator SetDataCo()
	{
		WaitPrgs.show();

		this.removeAllSlot();

		var yPos = 0.0f;

		for (int i = 0; i < QuestManager.quest_list.Count; i++)
		{
			QuestInfoOngoing quest = QuestManager.quest_list[i];

			if (quest.type == "Daily" && quest.state != "Complete" && quest.isComplete() == true)
			{
				QuestInfo info = QuestData.GetData(quest.id);

				if (info.ShowLevel <= PlayerHeros.Player.Status.LV)
				{
					DailyQuestSlot questSlot = Instantiate(this._slotTemplate) as DailyQuestSlot;
					questSlot.gameObject.SetActive(true);

					questSlot.setData(quest);
					this._QuestSlotList.Add(questSlot);

					yPos = this.AddToScroll(questSlot.gameObject, yPos) - this._gridHeight;

					// Waits one frame after each row while the wait indicator is shown.
					yield return null;
				}
			}
		}

		// The second pass adds quests that are not yet complete, continuing from the same yPos so
		// they sit below the completed ones.
		for (int i = 0; i < QuestManager.quest_list.Count; i++)
		{
			QuestInfoOngoing quest = QuestManager.quest_list[i];

			if (quest.type == "Daily" && quest.state != "Complete" && quest.isComplete() == false)
			{
				QuestInfo info = QuestData.GetData(quest.id);

				if (info.ShowLevel <= PlayerHeros.Player.Status.LV)
				{
					DailyQuestSlot questSlot = Instantiate(this._slotTemplate) as DailyQuestSlot;
					questSlot.gameObject.SetActive(true);

					questSlot.setData(quest);
					this._QuestSlotList.Add(questSlot);

					yPos = this.AddToScroll(questSlot.gameObject, yPos) - this._gridHeight;

					yield return null;
				}
			}
		}

		MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentToParent<PopEvent>(this.gameObject));
		WaitPrgs.hide();
	}
}
