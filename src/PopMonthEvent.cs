/*
 * Shows the monthly attendance popup, one reward unit per day, with the server's month data cached
 * in a static field so later openings skip the request. When the reward has not yet been claimed,
 * the popup asks the server for it. Once the claim succeeds it marks the next uncleared day in the
 * cache. `CheckEventPopup` waits for other event windows to close and for that claim reply, then
 * plays the gain animation on today's unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class PopMonthEvent : MonoBehaviour
{
    public UIGrid gridReward;

    MonthEventUnit todayEvent = null;
    public UILabel lblRemainDay;
    private bool isRecvMonthEvent = false;

    /// <summary>
    /// Keyed by each node's `Id`; `Add` throws on a repeated Id.
    /// </summary>
    public SortedDictionary<int, MonthEventUnit> dayRewards = new SortedDictionary<int, MonthEventUnit>();

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
    }

    /// <summary>
    /// Holds the `month_reward` list once known; `SetData` and `Res_MonthReward` keep it current
    /// for reopening.
    /// </summary>
    static JSONObject backupData = null;
    public static void ShowPopup()
    {
        if (backupData == null)
        {
            ClientNet.webServer.REQ_MonthData(Res_MonthData, true);
        }
        else
        {
            CreatePopup(backupData);
        }

        // The joystick is turned back on by `Res_MonthData` when no popup is shown, and otherwise
        // by `OnBtnClose`.
        PlayerControlManager.ActivateJoystick(false);
    }

    public static void Res_MonthData(int rcode, JSONObject data)
    {
        if (0 == rcode)
        {
            // A true `reward_check` only caches the list and shows no popup; otherwise the whole
            // reply, including the flag, goes to the popup.
            if (data["reward_check"].b)
            {
                backupData = data["month_reward"];
                PlayerControlManager.ActivateJoystick(true);
            }
            else
            {
                CreatePopup(data);
            }
        }
        else
        {
            PlayerControlManager.ActivateJoystick(true);
        }
    }

    public static void CreatePopup(JSONObject data)
    {
        GameObject inst = NGUIScene.AddChild("Prefabs/UI/lobby/PopMonthEvent", true);
        inst.GetComponent<PopMonthEvent>().SetData(data);
    }

    void Start()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);

        DateTime now = DateTime.Today;
        int maxDay = DateTime.DaysInMonth(now.Year, now.Month);

        // Counts days after today in the current local month: on day 28 of a 30-day month this
        // gives 2, and the last day uses the no-days-left text.
        int remainDay = maxDay - now.Day;
        if (remainDay == 0)
        {
            lblRemainDay.text = LocalizeManager.Translate("출석보상 남은 날짜 없음");
        }
        else
        {
            lblRemainDay.text = LocalizeManager.Translate("출석보상 남은 날짜", remainDay);
        }

        StartCoroutine(CheckEventPopup());
    }

    public void SetData(JSONObject data)
    {
        // Accepts either a full reply, taking its `month_reward` entry, or the cached list itself.
        // A missing `reward_check`, as with the cache, counts as already claimed.
        JSONObject rewardData = data["month_reward"] ?? data;
        backupData = rewardData;
        int deptIdx = 0;
        bool isRecive = data["reward_check"] == null || data["reward_check"].b;

        int day = 0;
        foreach (JSONObject node in rewardData.list)
        {
            day++;

            GameObject itemObj = NGUIScene.AddChild("Prefabs/UI/lobby/MonthEventUnit", gridReward.transform);
            
            // Each unit's panel depth goes up by one per day, so later days draw above earlier
            // ones.
            itemObj.GetComponent<UIPanel>().depth += deptIdx++;

            MonthEventUnit eventUnit = itemObj.GetComponent<MonthEventUnit>();
            eventUnit.SetData(node);

            // Today is the unit whose 1-based position equals `UserAccount.SLogin`. If already
            // claimed, its gained marker is shown at once instead of animated.
            if (todayEvent == null && UserAccount.SLogin == day)
            {
                todayEvent = eventUnit;
                if (isRecive)
                {
                    eventUnit.gainObj.SetActive(true);
                }
            }

            dayRewards.Add((int)node["Id"].n, eventUnit);
        }
        gridReward.Reposition();

        if (!isRecive)
        {
            ClientNet.webServer.REQ_MonthReward(Res_MonthReward, true);
        }
    }

    public void Res_MonthReward(int rcode, JSONObject data)
    {
        if (0 != rcode)
        {

            return;
        }
        isRecvMonthEvent = true;


        // Marks only the first entry not yet `Clear`, so the cached list shows today as claimed on
        // the next opening.
        foreach (var item in backupData.list)
        {
            if (item["Clear"].b)
            {
                continue;
            }
            item["Clear"].b = true;
            break;
        }
    }

    public void OnBtnClose()
    {
        // 팝업창 띄워진경우 joystick 작동 못하게. 닫으면 풀어줌.
        PlayerControlManager.ActivateJoystick(true);

        Destroy(gameObject);
    }

    IEnumerator CheckEventPopup()
    {
        yield return new WaitForSeconds(1f);

        Queue<Type> search = new Queue<Type>();
        search.Enqueue(typeof(EventPageWindow));
        search.Enqueue(typeof(PopNotice));

        while (true)
        {
            // `FindObjectOfType` returns null when no such window exists, and
            // `IsInstanceOfType(null)` is false. Each window type is rechecked every second until
            // it is gone, then the next type in the queue is checked.
            if (search.Peek().IsInstanceOfType(FindObjectOfType(search.Peek())))
            {
                yield return new WaitForSeconds(1f);
                continue;
            }
            else
            {
                search.Dequeue();
                if (search.Count <= 0) break;
            }
        }

        // Only a successful claim reply ends this wait, so the animation plays only after a claim
        // made by this popup.
        while (!isRecvMonthEvent)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (todayEvent)
        {
            todayEvent.PlayGainAnimaition();
        }
    }
}
