/*
 * Push notification settings popup that builds one toggle row per entry of a static option list
 * and stores each toggle in ExtendPlayerPrefs under the entry's key. Start fills the grid from a
 * hidden template and names each clone after its key, so the toggle can later be found by name.
 * OnDestroy saves every toggle, while OnClickAll turns all of them on and saves them at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopPushOption : MonoBehaviour
{
	public UIGrid _scrollGrid;
	public GameObject _pushSlotTemplate;
	
	/// <summary>
	/// Built lazily on the first Start and shared by every instance afterwards.
	/// </summary>
	public static List<PushOption> _pushOptions;
	
	/// <summary>
	/// Pairs the preference key, which also becomes the row's object name, with the label shown for
	/// it.
	/// </summary>
	public class PushOption{
		public string _btn;//ex. pushFarmHarvest
		public string _desc;//ex. "농장 수확 알림\t"
		
		public PushOption(string btn, string desc)
		{
			_btn = btn; _desc = desc;
		}
	};
	
	static public PopPushOption pop()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/UI/Option/PopPushOption", false);
		PopPushOption goc = go.GetComponent<PopPushOption>();
		return goc;
	}
	
	private void Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1, null);
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
		
		if(_pushOptions == null)
		{
			_pushOptions = new List<PushOption>();
			_pushOptions.Add(new PushOption("pushShopOpen", "08:00 상점 입고"));
			_pushOptions.Add(new PushOption("pushDailyStamina", "12:00 스태미나 매일보상"));
			_pushOptions.Add(new PushOption("pushDailyCrystal", "18:00 크리스탈 매일보상"));
			_pushOptions.Add(new PushOption("pushDailyGold", "22:00 골드 매일보상"));
			_pushOptions.Add(new PushOption("pushFarmHarvest", "농장 수확 알림\t"));
			_pushOptions.Add(new PushOption("pushGuildMine", "길드광산 채집완료"));
			_pushOptions.Add(new PushOption("pushStaminaMax", "스태미너 Max"));
			_pushOptions.Add(new PushOption("pushSkillPointMax", "스킬포인트 Max"));
		}
		
		_pushSlotTemplate.gameObject.SetActive(false);
		// The template is hidden and moved out of the grid, so only the clones are laid out.
		_pushSlotTemplate.transform.parent = this.transform;
		
		
		for(int i = 0; i < _pushOptions.Count; i++)
		{
			
		    GameObject clone = NGUITools.AddChild(_scrollGrid.gameObject, _pushSlotTemplate);
			clone.SetActive(true);
			
			clone.name = _pushOptions[i]._btn;
			UILabel label = UI_Utill.findGameObjectRecursively(clone, "LabelTitle").GetComponent<UILabel>();
			label.text = _pushOptions[i]._desc;
			
			SetToggle(clone.name);
		}
		
		// Grid layout is put off until a fixed update call, after all rows have been added.
		DelayedCall.onFixedUpdateCall(gameObject, _scrollGrid.Reposition);
	}
	
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
		PlayerControlManager.ActivateJoystick(true);
		
		for(int i = 0; i < _pushOptions.Count; i++)
		{
			SaveToggle(_pushOptions[i]._btn);
		}
	}
	
	public void SetToggle(string name)
	{
		// A key with no saved value counts as on.
		bool status = ExtendPlayerPrefs.GetBool(name, true);

		UIToggle toggle;
		// The row is found by a recursive name search from this popup, so keys must be unique
		// among its children.
		toggle = UI_Utill.findGameObjectRecursively(gameObject, name).GetComponent<UIToggle>();
		toggle.value = status;
	}
	
	public void SaveToggle(string name)
	{
		UIToggle toggle = UI_Utill.findGameObjectRecursively(gameObject, name).GetComponent<UIToggle>();
		ExtendPlayerPrefs.SetBool(name, toggle.value);
	}
	
	/// <summary>
	/// Unlike the one-argument form, this writes the preference immediately as well as setting the
	/// toggle.
	/// </summary>
	public void SetToggle(string name, bool value)
	{
		ExtendPlayerPrefs.SetBool(name, value);
		UIToggle toggle;
		toggle = UI_Utill.findGameObjectRecursively(gameObject, name).GetComponent<UIToggle>();
		toggle.value = value;
	}
	
	public void OnClickClose()
	{
		Destroy(gameObject);
	}
	
	public void OnClickAll()
	{
		for(int i = 0; i < _pushOptions.Count; i++)
		{
			SetToggle(_pushOptions[i]._btn, true);
		}
	}
	
	public void OnClickToggle()
	{
		// UIButton.current identifies the row that raised the event; with none, nothing changes.
		if(UIButton.current == null) return;
		
		UIToggle toggle = UIButton.current.gameObject.GetComponent<UIToggle>();
		// Only the On/Off text is updated here; the value itself is saved in OnDestroy.
		GameObject uiObject = UI_Utill.findGameObjectRecursively(toggle.gameObject, "LabelOnOff");
		
		if(toggle.value)
		{
			uiObject.GetComponent<UILabel>().text = "On";
		}
		else{
			uiObject.GetComponent<UILabel>().text = "Off";
		}
	}
}
