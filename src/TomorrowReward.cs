/*
 * Shows the attendance reward and lets the player claim it. setData(Action) asks the server for
 * the current reward, and OnClickReward claims it and then shows the next reward. Both pass the
 * reward and its progress time to the private setData. A prog_time of zero enables the claim
 * button. A positive prog_time starts a countdown driven by "tomorrowRewardSec" events.
 */
using UnityEngine;

public class TomorrowReward : MonoBehaviour {
	public UIButton _btnRecv;
	public UILabel _lblTimer;
	public InvenItemInfo _itemIcon;
	public InvenCharacter _charIcon;
	public UILabel _title;

	void OnDestroy ()
	{
		// Drops the countdown listener so events stop reaching this destroyed object.
		EventManager.clearEventListener("tomorrowRewardSec");
	}

	public void OnClick()
	{
		
	}

	public void OnClickReward()
	{
		ClientNet.webServer.REQ_TomorrowReward((int rcode, JSONObject data)=>
		{
			int _prog_time = 0;
			if(data.HasField("prog_time"))
				_prog_time = (int)data["prog_time"].n;

			// After a claim, the panel switches to the reward returned as next_reward.
			setData(data["next_reward"], _prog_time);
			GameObject objPop = NGUIScene.AddChild("Prefabs/UI/etc/popItemGetList");
			popItemGetList getPop = objPop.GetComponent<popItemGetList>() ;
			getPop.SetDataWithEffectFromShowList(data, "reward", LocalizeManager.Translate("보상을 받았습니다.")) ;
			UI_Utill.RecvReward(data);
			MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
		});
	}

	public void setData(System.Action onRecv)
	{
		// Placeholder state shown until the server reply arrives.
		_lblTimer.text = "--:--:--";
		_itemIcon.SetEmpty();
		_btnRecv.gameObject.SetActive(false);

		ClientNet.webServer.REQ_TomorrowRewardCheck((int rcode, JSONObject data)=>
		{
			int _prog_time = 0;
			if(data.HasField("prog_time"))
				_prog_time = (int)data["prog_time"].n;

			setData(data["reward"], _prog_time);
			// onRecv is invoked unconditionally, so callers must pass a non-null action.
			onRecv();
			MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
		});
	}

	void setData(JSONObject reward, int prog_time)
	{
		// With no reward, the panel keeps whatever state it already had.
		if(reward == null) return;

		string item_id = reward["id"].str;
		string item_type = reward["type"].str;
		int item_count = (int)reward["count"].n;
		int expire_hour = (int)reward["expire_hour"].n;

		if(item_type=="Monster")
		{
			_itemIcon.gameObject.SetActive(false);
			_charIcon.SetMonsterData(item_id);
		}
		else
		{
			_charIcon.gameObject.SetActive(false);
			// The item icon's cached info is cleared before SetData fills it with the new reward.
			_itemIcon._itemInfo = null;
			_itemIcon._invenItem = null;
			_itemIcon.SetData(item_id, item_type, item_count, gameObject, "icon");
		}


		if(prog_time==0)
		{
			_title.text = LocalizeManager.Translate("출석보상");
			_btnRecv.gameObject.SetActive(true);
		}
		else
		{
			_title.text = LocalizeManager.Translate("다음출석보상");
			_btnRecv.gameObject.SetActive(false);
		}


		if(prog_time > 0)
		{
			_btnRecv.gameObject.SetActive(false);
			MonoSingleton<PlayerHeros>.instance.setTomowrrowRewardCount(prog_time);
			// Any earlier listener is removed first, so only one countdown updates the panel.
			EventManager.clearEventListener("tomorrowRewardSec");
			EventManager.addEventListener("tomorrowRewardSec", delegate(ZEvent e) {
				int sec = (int)e._data;
				_lblTimer.text = UI_Utill.SecToTimeStr(sec);
				// When the countdown reaches zero, the claim button is enabled and the listener
				// unregisters itself.
				if(sec==0)
				{
					_title.text = LocalizeManager.Translate("출석보상");
					_btnRecv.gameObject.SetActive(true);
					EventManager.removeEventListener(e);
				}
			});
		}

	}
}
