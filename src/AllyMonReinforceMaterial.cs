/*
 * Manages ten material slots for reinforcing an ally monster and shows the experience they are
 * expected to give. AddItem fills the first inactive slot and RemoveItem deactivates the slot
 * whose item UID matches; both then recompute the label. A slot counts as empty only by whether
 * its GameObject is active. SetData must run before any item is added, because UpdateData reads
 * the stored monster.
 */
#define NGUI

using UnityEngine;

public class AllyMonReinforceMaterial : MonoBehaviour {
	public UILabel _exp;
	private AllyMonster _monInfo;
	public InvenItemInfo[] _needItems = new InvenItemInfo[10];

	// Use this for initialization
	void Start () {
		init();
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Resetting is handed to the reinforce popup found from the UI root; no slots are cleared
	/// here.
	/// </summary>
	public void OnClickInit()
	{
		PopAllyMonReinforce pop = UI_Utill.GetComponentFromRoot<PopAllyMonReinforce>();
		pop.InitMaterial();
	}

	public void init()
	{
		for( int index = 0; index < 10; index++ )
			_needItems[index].gameObject.SetActive(false);
		_exp.text = "0";
	}

	public void SetData(AllyMonster monInfo)
	{
		_monInfo = monInfo;
	}

	public void RemoveItem( InvenItemInfo iconUI )
	{
		for( int index = 0; index < 10; index++ )
		{
			InvenItemInfo slot = _needItems[index];
			// Only the first matching slot is cleared, and a slot with a null item or UID never
			// matches.
			if (slot._invenItem != null && slot._invenItem.UID != null && slot._invenItem.UID == iconUI._invenItem.UID)
			{
				NGUITools.SetActive(slot.gameObject, false);
				break;
			}
		}
		UpdateData ();
	}
	private InvenItemInfo GetEmpty()
	{
		for( int index = 0; index < 10; index++ )
		{
			InvenItemInfo itemUI = _needItems[index];
			if ( UI_Utill.IsActive(itemUI.gameObject) == false )
				return itemUI;
		}
		return null;
	}
	// 무조건비어있는 아이템창에 추가시키고 아이템창이 꽉찼으면 false리턴
	public bool AddItem(InvenItemInfo iconUI)
	{
		InvenItemInfo emptySlot = GetEmpty();
		if( emptySlot == null )
			return false;

		NGUITools.SetActive(emptySlot.gameObject, true);
		emptySlot.SetData(iconUI._invenItem, gameObject, "allyMonReinforce");
		emptySlot.setCount(1);
		UpdateData ();
		return true;
	}

	public void UpdateData()
	{
		// 예상되는 결과 경험치
		int reqMonsterExp = 0;
		int totExp = 0;
		foreach (var needItemInfo in _needItems) {
			if( UI_Utill.IsActive(needItemInfo.gameObject) == false )
				continue;

			reqMonsterExp += (int)(_monInfo.LV * ServerValueListData.PriceGrow);
			int itemExp = (needItemInfo._itemInfo as MaterialInfo).Exp;
			totExp += itemExp;
		}

		// With a MonsterGrow guild buff of 20 the multiplier is 1.2, so 150 experience becomes
		// 180. With no guild or no buff the total is shown unscaled.
		float regidence = 1f;
		var guild = GuildManager._myGuildInfo;
		if (guild != null) {
			var buff = guild.GetBuff("MonsterGrow");
			if (buff != null) {
				regidence = 1f + buff.value / 100f;
				totExp = (int) Mathf.Round(totExp * regidence);
			}
		}

		_exp.text = totExp.ToString();
	}
}
