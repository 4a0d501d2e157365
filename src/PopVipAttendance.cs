/*
 * Shows the VIP login reward popup when the server reports a VIP attendance day. The reply's
 * optional fields update buffs, VIP data and point totals before the grid is drawn. The grid
 * itself is built by MonthEvent.SetVipData using the reported day.
 */
using System;
using UnityEngine;

public class PopVipAttendance : MonoBehaviour
{
	public UILabel lblTitle;
	public MonthEvent _monthEvent;

	public static void LobbyPop()
	{
		ClientNet.webServer.REQ_VIPSLogin((int rcode, JSONObject data) => 
		{
			// Without a "day" field, or on error, no popup is shown.
			if (rcode == 0 && data.HasField("day"))
			{
				Pop(data);
			}
		});
	}

	public static void Pop(JSONObject vipAttData)
	{
		QuestManager.UpdateQuestFromSrv((int rcode1, JSONObject data1) =>
		{
			// SetData runs right after instantiation, before this component's Start has run.
			GameObject prefab = NGUIScene.AddChild("Prefabs/UI/lobby/Event/PopVipAttendance", true);
			prefab.GetComponent<PopVipAttendance>().SetData(vipAttData);
		});
	}

	void Start()
	{
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
	}

	/// <summary>
	/// Each field is applied only when present, so a missing field leaves the current value
	/// unchanged; a missing "day" gives 0, which marks no units as gained.
	/// </summary>
	void SetData(JSONObject vipAttData)
	{
		if (vipAttData.HasField("buff_info"))
		{
			JSONObject slist = vipAttData["buff_info"];
			// Each buff entry is added or updated, in list order.
			for (int i = 0; i < slist.Count; i++)
			{
				BuffManager.AddOrUpdate(slist[i]);
			}
		}

		if (vipAttData.HasField("exp_crystal"))
		{
			VIP_Manager.exp_crystal = (int)vipAttData["exp_crystal"].n;
		}

		if (vipAttData.HasField("vip_info"))
		{
			VIP_Manager.RecvVipData(vipAttData["vip_info"], true);
		}

		int day = 0;
		if (vipAttData.HasField("day"))
		{
			day = (int)vipAttData["day"].n;
		}

		if (vipAttData.HasField("skill_point"))
		{
			PlayerHeros.SkillPoint = (int)vipAttData["skill_point"].n;
		}

		if (vipAttData.HasField("farm_point"))
		{
			PlayerHeros.FarmPoint = (int)vipAttData["farm_point"].n;
		}

		_monthEvent.gameObject.SetActive(true);
		_monthEvent.SetVipData(day);
	}
	
	void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
	}

	public void OnBtnClose()
	{
		Destroy(gameObject); // 팝업 끄기
	}
}
