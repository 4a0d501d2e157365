/*
 * Shows timed daily rewards reported by the server, lets the player claim each one, and refreshes
 * the event popup when the reset countdown ends. setData sends REQ_TimeRewardCheck and, on rcode
 * 0, runs SetDataCo. SetDataCo clears the old rows, subscribes a SecTimer countdown and creates
 * one row per time_reward_info entry with its start and end times. OnClickReward claims a reward,
 * removes only that row on success and closes the gap with Reposition. SecTimer listeners are
 * tagged with this object so OnDestroy can drop them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyReward : MonoBehaviour 
{
	public UIScrollView _scrollView;
	public DailyRewardSlot _slotTemplate;
	
	List<DailyRewardSlot> _slotList = new List<DailyRewardSlot>();

	int _gridHeight = 162;

	Vector3 vStartPos = new Vector3(223, 17, 0);

	void Awake()
	{
		this._slotTemplate.gameObject.SetActive(false);
		this._slotTemplate.transform.parent = this.gameObject.transform;
	}
	 
	void OnDestroy()
	{
		EventManager.removeEventListenerByTag("SecTimer", this);
	}
	
	/// <summary>
	/// With no argument, every row is destroyed and the list is cleared. With a slot, only that row
	/// is destroyed and the rest move up through Reposition.
	/// </summary>
	void removeSlot(DailyRewardSlot remSlot = null)
	{
		for (int i = 0; i < this._slotList.Count; i++)
		{
			DailyRewardSlot userItemSlot = this._slotList[i];

			if (userItemSlot != null)
			{
				if (remSlot != null)
				{
					if (remSlot == userItemSlot)
					{
						GameObject.Destroy(userItemSlot.gameObject);
						// The list changes in the middle of the loop, which is why the method
						// returns straight away rather than continuing.
						this._slotList.Remove(userItemSlot);
						this.Reposition();
						return;
					}
				}
				else
				{
					userItemSlot.gameObject.transform.parent = null;
					GameObject.Destroy(userItemSlot.gameObject);
				}
			}
		}
		this._slotList.Clear();
	}

	public void OnClickReward(DailyRewardSlot slot)
	{
		ClientNet.webServer.REQ_TimeReward(slot._dailyRewardInfo.Id, (int rcode, JSONObject data) =>
		{
			if (rcode == 0)
			{
				popItemGetList.pop(data, LocalizeManager.Translate("보상을 받았습니다."));
				UI_Utill.RecvReward(data);

				this.removeSlot(slot);
				
				MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopEvent>());
				MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>());
			}
		});
	}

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

	/// <summary>
	/// Positions depend only on list index: row i goes to y = 17 - 162*i, the same layout
	/// AddToScroll builds.
	/// </summary>
	void Reposition()
	{
		for (int i = 0; i < this._slotList.Count; i++)
		{
			DailyRewardSlot slot = this._slotList[i];

			Vector3 pos = slot.gameObject.transform.localPosition;
			pos.x = this.vStartPos.x;
			pos.y = this.vStartPos.y - (this._gridHeight * i);;
			slot.gameObject.transform.localPosition = pos;
		}
	}

	public void setData()
	{
		ClientNet.webServer.REQ_TimeRewardCheck((int rcode, JSONObject data) =>
		{
			if (rcode != 0) return;
			
			this.StartCoroutine(this.SetDataCo(data));
		});
	}

	IEnumerator SetDataCo(JSONObject data)
	{
		WaitPrgs.show();
		this.removeSlot();

		// progTime starts at the server's reset_prog_time. The listener subtracts one per SecTimer
		// event, and at exactly zero it unsubscribes itself and has PopEvent rebuild the daily
		// rewards.
		int progTime = (int)data["reset_prog_time"].n;
		EventManager.addEventListener("SecTimer", (e) =>
		{
			progTime--;
			if (progTime == 0)
			{
				EventManager.removeEventListener(e);
				PopEvent popEvent = UI_Utill.GetComponentFromRoot<PopEvent>();
				popEvent.setDailyReward();
			}
		},this);
		JSONObject infoArr = data["time_reward_info"];
		float yPos = 0;
		
		for (int i = 0; i < infoArr.Count; i++)
		{
			string id = infoArr[i]["id"].str;
			int start = (int)infoArr[i]["start_prog_time"].n;
			int end = (int)infoArr[i]["end_prog_time"].n;
			
			TimeRewardInfo info = TimeRewardData.GetData(id);
			// Reward_1 is left out when the current VIP level gives a DungeonTicket count of 0.
			if (info.Id == "Reward_1")
			{
				VipInfo vinfo = VipInfoData.GetData(VIP_Manager.vip_lv);
				if (vinfo.DungeonTicket == 0)
					continue;
			}
			
			DailyRewardSlot upSlot = Instantiate(this._slotTemplate) as DailyRewardSlot;
			upSlot.gameObject.SetActive(true);
			
			// setData(info, true) shows the button, but setTimer straight after hides both the
			// button and the wait sprite until the first SecTimer event decides.
			upSlot.setData(info, true);
			upSlot.setTimer(start, end);
			
			this._slotList.Add(upSlot);
			yPos = this.AddToScroll(upSlot.gameObject, yPos) - this._gridHeight;

			yield return null;
		}

		MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentToParent<PopEvent>(this.gameObject));
		WaitPrgs.hide();
	}
}
