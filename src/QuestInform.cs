/*
 * Shows a short quest notice with coloured text and optional reward icons, and blocks the joystick
 * while the notice exists. pop stores an optional callback in a static field, instantiates the
 * prefab and fills it in. The callback runs when the object is destroyed, which OnTwenEnd
 * triggers. Because the field is static, a second pop before the first notice is destroyed
 * replaces the pending callback.
 */
using System;
using UnityEngine;

public class QuestInform : Panel
{
	public UILabel _label;
	public UIGrid _grid;
	/// <summary>
	/// Shared by all instances; it holds at most one pending callback.
	/// </summary>
	private static Action onEndCallback;
	public static void pop(string str, Color color, QuestInfo info = null, Action onRecv = null)
	{
		QuestInform.onEndCallback = onRecv;
		GameObject gameObject = NGUIScene.AddChild("Prefabs/UI/lobby/Quest/QuestInform", false);
		QuestInform component = gameObject.GetComponent<QuestInform>();
		component.Text(str, color);
		if (info != null)
		{
			component.SetRewardItem(info);
		}
		else
		{
			// With no rewards, the label's local y is set to 0, which removes the space left for
			// the icon row.
			Vector3 localPosition = component._label.transform.localPosition;
			localPosition.y = 0f;
			component._label.transform.localPosition = localPosition;
		}
	}
	private void Start()
	{
		// The joystick is turned back on in OnDestroy.
		PlayerControlManager.ActivateJoystick(false);
	}
	private void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);
		// The callback is cleared before it runs so it fires at most once.
		if (QuestInform.onEndCallback != null)
		{
			Action callback = QuestInform.onEndCallback;
			QuestInform.onEndCallback = null;
			callback();
		}
	}
	public void Text(string str, Color color)
	{
		this._label.text = str;
		this._label.color = color;
        TELSAVAN.Log("QuestInform : " + str);

	}
	/// <summary>
	/// Adds one invenItem per reward. Currency types pass an empty id with the type name, while
	/// material and accessory rewards resolve their id from data tables. An unmatched type leaves
	/// its created icon unfilled.
	/// </summary>
	public void SetRewardItem(QuestInfo info)
	{
		for (int i = 0; i < info.Reward.Count; i++)
		{
            GameObject original = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
			original = NGUITools.AddChild(this._grid.gameObject, original);
			InvenItemInfo component = original.GetComponent<InvenItemInfo>();
			if (info.Reward[i].RewardType == "Exp")
			{
				component.SetData(string.Empty, info.Reward[i].RewardType, info.Reward[i].Count, base.gameObject, "icon");
			}
			else if (info.Reward[i].RewardType == "VIPExp")
			{
				component.SetData(string.Empty, info.Reward[i].RewardType, info.Reward[i].Count, base.gameObject, "icon");
			}
			else if (info.Reward[i].RewardType == "Gold")
			{
				component.SetData(string.Empty, info.Reward[i].RewardType, info.Reward[i].Count, base.gameObject, "icon");
			}
			else if (info.Reward[i].RewardType == "Crystal")
			{
				component.SetData(string.Empty, info.Reward[i].RewardType, info.Reward[i].Count, base.gameObject, "icon");
			}
			else if (MaterialItem.isMaterialType(info.Reward[i].RewardType))
			{
				MaterialInfo data = MaterialData.GetData(info.Reward[i].Id);
				component.SetData(data.Id, data.Type, info.Reward[i].Count, base.gameObject, "icon");
			}
			else if (info.Reward[i].RewardType == "Accessory")
			{
				AccessoryInfo accessoryInfo = AccessoryData.GetData(info.Reward[i].Id);
				component.SetData(accessoryInfo.Id, "Accessory", info.Reward[i].Count, base.gameObject, "icon");
			}
		}
		// Lays out the grid again after all children have been added.
		this._grid.Reposition();
	}
	public void OnTwenEnd()
	{
		// Destroying the object runs OnDestroy, which re-enables the joystick and fires the
		// callback.
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
