/*
 * Fills the attendance grid, either as the monthly login calendar or as the VIP login reward
 * track, and plays the gain animation on the current day. Month data is cached in the static
 * backupData, which LobbyPop in the popups also writes. Building the grid with reward_check false
 * triggers the reward request, whose reply marks the next day as cleared. CheckEventPopup animates
 * only after other event windows are gone and that reply has arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MonthEvent : MonoBehaviour
{
	public UIGrid gridReward;
	public SortedDictionary<int, MonthEventUnit> dayRewards = new SortedDictionary<int, MonthEventUnit>();
	MonthEventUnit todayEvent;

	public UILabel lblRemainDay;

	bool isRecvMonthEvent;
	public static JSONObject backupData = null;

	void Start()
	{
		// Days left in the month: in a 31-day month on day 29 this is 2, and on the last day it is
		// 0, which picks the separate "none" text.
		if (lblRemainDay != null)
		{
			DateTime now = DateTime.Today;
			int ttlDays = DateTime.DaysInMonth(now.Year, now.Month);
			int remainDays = ttlDays - now.Day;
			if(remainDays == 0) {
				lblRemainDay.text = LocalizeManager.Translate("출석보상 남은 날짜 없음");
			} else {
				lblRemainDay.text = LocalizeManager.Translate("출석보상 남은 날짜", remainDays);
			}
			StartCoroutine(CheckEventPopup());
		}
	}

	public void SetData()
	{
		// The grid is built only once per component, since dayRewards is filled on the first
		// build. A fresh server reply with reward_check already true is only cached here, and no
		// grid is built from it.
		if (dayRewards.Count == 0)
		{
			if(backupData == null) {
				ClientNet.webServer.REQ_MonthData((int rcode, JSONObject data) => {
					if(rcode != 0) {
						return;
					}
					if(data["reward_check"].b) {
						backupData = data;
					} else {
						SetData(data);
					}
				}, true);
			} else {
				SetData(backupData);
			}
		}
	}

	public void Res_MonthData(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			if (data["reward_check"].b)
			{
				backupData = data;
			}			
			else
			{
				SetData(data);
			}
		}
	}

	/// <summary>
	/// Instantiates one unit per month_reward entry and raises each panel's depth by 0, 1, 2 and so
	/// on, so later units draw above earlier ones.
	/// </summary>
	private void SetData(JSONObject data)
	{
		backupData = data;

		JSONObject dayReward = data["month_reward"];
		int zOrder = 0;
		bool reward_check = data["reward_check"].b;
		int count = 0;
		foreach (JSONObject dayInfo in dayReward.list)
		{
			count++;

			GameObject dayObj = NGUIScene.AddChild("Prefabs/UI/lobby/MonthEventUnit", gridReward.transform);
			dayObj.GetComponent<UIPanel>().depth += zOrder++;
			MonthEventUnit eventUnit = dayObj.GetComponent<MonthEventUnit>();
			eventUnit.SetData(dayInfo);
			// Today's unit is the entry whose 1-based position equals UserAccount.SLogin; with
			// SLogin 3, it is the third entry.
			if (todayEvent == null && UserAccount.SLogin == count)
			{
				todayEvent = eventUnit;
				if (reward_check)
				{
					eventUnit.gainObj.SetActive(true);
				}
			}

			// Keyed by the entry's "Id". Adding a duplicate Id throws, which stops the rest of the
			// build.
			dayRewards.Add((int)dayInfo["Id"].n, eventUnit);
		}

		gridReward.Reposition();

		// The reward is requested only once: setting reward_check on the cached data keeps a later
		// rebuild from requesting it again.
		if (!reward_check)
		{
			ClientNet.webServer.REQ_MonthReward(Res_MonthReward, true);
			data["reward_check"].b = true;
		}
	}

	/// <summary>
	/// Units 1 through day are shown as gained, and the unit at position day animates after 0.7
	/// seconds. With day 0 nothing is gained or animated.
	/// </summary>
	public void SetVipData(int day)
	{
		MonthEventUnit lastEvent = null;
		for (int i = 0; i < VipLoginExpRewardData.VipLoginExpRewardInfoList.Count; i++)
		{
			VipLoginExpRewardInfo reward = VipLoginExpRewardData.VipLoginExpRewardInfoList[i];
			GameObject dayObj = NGUIScene.AddChild("Prefabs/UI/lobby/MonthEventUnit", gridReward.transform);
			dayObj.GetComponent<UIPanel>().depth += i;
			MonthEventUnit eventUnit = dayObj.GetComponent<MonthEventUnit>();
			eventUnit.SetVipData(reward, (i + 1 <= day));
			if (i + 1 == day)
			{
				lastEvent = eventUnit;
			}
		}

		if (lastEvent != null)
		{
			DelayedCall.delayCall(gameObject, 0.7f, lastEvent.PlayGainAnimaition);
		}

		gridReward.Reposition();
	}

	public void Res_MonthReward(int rcode, JSONObject data)
	{
		if (rcode != 0)
			return;

		isRecvMonthEvent = true;

		JSONObject data2 = backupData["month_reward"];
		// Marks the first day not yet cleared in the cached data, which matches the reward just
		// granted.
		foreach (JSONObject dayInfo in data2.list)
		{
			if (dayInfo["Clear"].b)
			{
				continue;
			}
			else
			{
				dayInfo["Clear"].b = true;
				break;
			}
		}

		UI_Utill.RecvReward(data);
	}

	/// <summary>
	/// Polls once a second until no EventPageWindow remains and then until no PopNotice remains, in
	/// that order. It then polls every 0.1 seconds until Res_MonthReward has succeeded.
	/// </summary>
	IEnumerator CheckEventPopup()
	{
		yield return new WaitForSeconds(1.0f);
		Queue<Type> search = new Queue<Type>();
		search.Enqueue(typeof(EventPageWindow));
		search.Enqueue(typeof(PopNotice));

		while (true)
		{
			UnityEngine.Object wnd = FindObjectOfType(search.Peek());

			if (wnd != null)
				yield return new WaitForSeconds(1.0f);
			else
			{
				search.Dequeue();
				if (search.Count <= 0)
					break;
			}
		}

		while (!isRecvMonthEvent)
			yield return new WaitForSeconds(0.1f);

		if (todayEvent)
			todayEvent.PlayGainAnimaition();
	}
}
