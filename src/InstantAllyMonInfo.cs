/*
 * Shows one shared popup with a monster's icon, name, class label, six stat lines and skill icons.
 * The static pop overloads create the popup from a prefab on first use and reuse it afterwards.
 * Each call reactivates it and fills it through SetData; the overloads that take a UI element also
 * place it beside the mouse with setPos and fade it in. A live AllyMonster goes through
 * setActorSub, which shows level, real stats and skills. Table info goes through setMonsterInfo,
 * which blanks the level, hides the skill grid and shows every stat as zero.
 */
#define NGUI

using UnityEngine;

public class InstantAllyMonInfo : MonoBehaviour {
	public InvenCharacter _charIcon;
	public UISprite _sprBg;
	public UILabel _labelName;
	public UILabel _labelLevelCost;
	public UILabel _labelRuneType;
	public UIGrid _gridSkill;
	/// <summary>
	/// Indexed 0 to 5 by every SetStat overload, so all six labels must be assigned or those writes
	/// throw.
	/// </summary>
	public UILabel[] _attr = new UILabel[6];

	/// <summary>
	/// Set only by SetData(AllyMonster); setActorSub reads its level and setSkillSlot reads its
	/// actor.
	/// </summary>
	private AllyMonster _allyMon;
	private CActor colleague = null;

	[HideInInspector]
	public MonsterAllyInfo _allyMonInfo;
	[HideInInspector]
	public MonsterEnemyInfo _enemyMonInfo;

	/// <summary>
	/// The single popup that every pop overload fills and hide deactivates; it is created lazily
	/// and reused.
	/// </summary>
	private static InstantAllyMonInfo _inst = null;
 
	/// <summary>
	/// Returns null when the UI is null or carries neither an actor nor table info; the type
	/// argument is not read.
	/// </summary>
	public static InstantAllyMonInfo pop(InvenCharacter monUI, string type)
	{
		if (monUI==null)
			return null;

		if (monUI._allyActor == null && monUI._monAllyInfo == null)
			return null;
		
		if( _inst == null )
		{
			var prefab = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/InstantAllyMonInfo");
			_inst = prefab.GetComponent<InstantAllyMonInfo>();
		}
		_inst.gameObject.SetActive(true);

		// The live actor is preferred; table info is shown only when there is no actor.
		if (monUI._allyActor != null)
			_inst.SetData( monUI._allyActor );
		else if (monUI._monAllyInfo != null)
			_inst.SetData( monUI._monAllyInfo );
		
		setPos(monUI);
		return _inst;
	}

	static void setPos( MonoBehaviour monUI ) {
		if (monUI == null)
			return;
		// The popup follows the mouse position, not the position of monUI itself.
		var monUIPos = Vector3.zero;
		monUIPos = UI_Utill.GetMouseScreenPos();
		
		var instPos = _inst.transform.localPosition;
		// The popup opens on the side away from the mouse: with mouse x = 100 and scale 1, x = 100
		// - 190 - 65 = -155.
		if( monUIPos.x > 0 )
			instPos.x = monUIPos.x - 190f - 65f * monUI.transform.localScale.x;
		else
			instPos.x = monUIPos.x + 190f + 65f * monUI.transform.localScale.x;
		
		
		instPos.y = monUIPos.y;
		
		
		
		// Taken as half the UI height; the popup is pulled back inside plus or minus this value.
		var halfScreen = 360f;    // cradle NGUI UIRoot.minimumHeight 참조
		var height = _inst._sprBg.height/2;
		var beTopY = monUIPos.y + height;
		var beBottomY = monUIPos.y - height;
		
		// With mouse y = 300 and a background 200 high, the top is 400, so y becomes 300 + (360 -
		// 400) = 260; a bottom of -400 likewise moves y up by 40.
		if( beTopY > halfScreen)
			instPos.y += halfScreen - beTopY;
		
		if( beBottomY < -halfScreen)
			instPos.y -= halfScreen + beBottomY;
		
		_inst.transform.localPosition = instPos;
		
		// Fades the popup in each time it is positioned.
		UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0,1f );
	}

	/// <summary>
	/// Neither moves nor fades the popup, so it keeps its last position.
	/// </summary>
	public static void pop(AllyMonster _allyActor)
	{
		if( _inst == null )
		{
			var prefab = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/InstantAllyMonInfo");
			_inst = prefab.GetComponent<InstantAllyMonInfo>();
		}
		_inst.gameObject.SetActive(true);
		
		_inst.SetData( _allyActor );
	}

	public static void pop(MonoBehaviour monUI,  MonsterAllyInfo info)
	{
		if( _inst == null )
		{
			var prefab = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/InstantAllyMonInfo");
			_inst = prefab.GetComponent<InstantAllyMonInfo>();
		}
		_inst.gameObject.SetActive(true);

		_inst.SetData( info );
		setPos(monUI);
	}

	/// <summary>
	/// Only deactivates the popup; the instance stays for the next pop.
	/// </summary>
	public static void hide()
	{
		if( _inst != null )
			_inst.gameObject.SetActive(false);
	}

	void Start () {
	}
	
	
	void Update () {
	}
	
	void OnDestroy()
	{
	}
	
	public void SetData( AllyMonster allyMon )
	{
		if( allyMon == null )
			return;

		_allyMon = allyMon;

		setActorSub( _allyMon.Actor );
	}
	
	public void SetData( MonsterAllyInfo allyMon )
	{
		if( allyMon == null )
			return;

		_allyMonInfo = allyMon;

		setMonsterInfo(_allyMonInfo);
	}


	public void SetData( MonsterEnemyInfo enemyMon )
	{
		if( enemyMon == null )
			return;
		
		_enemyMonInfo = enemyMon;

		setMonsterInfo(_enemyMonInfo);
	}

	/// <summary>
	/// Reads live values from actor.Status; the last three labels put the value on a new line under
	/// the name.
	/// </summary>
	public void SetStat( CActor actor )
	{
		_attr[0].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", actor.Status.ATK.ToString()); // 공격력
		_attr[1].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", actor.Status.DEF.ToString()); // 방어력
		_attr[2].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", actor.Status.HP.ToString()); // 체력
		_attr[3].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "회피", actor.Status.EVADE.ToString()); // 회피
		_attr[4].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타", actor.Status.CRI.ToString()); // 치명타
		_attr[5].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타 피해", actor.Status.CRIDG.ToString()); // 치명타 피해
	}

	/// <summary>
	/// Writes "0" for every stat; info is not read.
	/// </summary>
	public void SetStat( MonsterAllyInfo info )
	{
		_attr[0].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", "0"); // 공격력
		_attr[1].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", "0"); // 방어력
		_attr[2].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", "0"); // 체력
		_attr[3].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "회피", "0"); // 회피
		_attr[4].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타", "0"); // 치명타
		_attr[5].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타 피해", "0"); // 치명타 피해
	}
	
	public void SetStat( MonsterEnemyInfo info )
	{
		_attr[0].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", "0"); // 공격력
		_attr[1].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", "0"); // 방어력
		_attr[2].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", "0"); // 체력
		_attr[3].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "회피", "0"); // 회피
		_attr[4].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타", "0"); // 치명타
		_attr[5].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타 피해", "0"); // 치명타 피해
	}

	private void setActorSub(CActor actor) {
		_charIcon.SetActor( actor, this.gameObject, "icon"); //icon
		
		// Table row found by the actor's status ID, used here only for the name; a missing row
		// would throw at info.Name.
		MonsterAllyInfo info = MonsterAllyData.GetData(actor.Status.ID);
	
		_labelLevelCost.text = "Lv."+_allyMon.LV+" / MaxLv."+actor.Status.MaxLV; //levelandcost

		_labelName.text = info.Name; //name

		// Copies the ally's level into the actor's status after MaxLV is shown and before SetStat
		// and setSkillSlot read the actor.
		actor.Status.LV = _allyMon.LV;

		_labelRuneType.text = UI_Utill.translateClass( actor.Status.CLASS ); // ItemType
		
		SetStat( actor ); // #Atk, #Def, #Hp



		
		setSkillSlot(actor); //gridSkillSlot

	}


	/// <summary>
	/// The field is assigned before the null check, so passing null clears it and leaves the
	/// display unchanged.
	/// </summary>
	public void setMonsterInfo( MonsterAllyInfo info ) {
		
		_allyMonInfo = info;

		if (_allyMonInfo == null)
			return;

		// Table info shows no level or skills, so the last actor's are cleared.
		_labelLevelCost.text = string.Empty;
		if( _gridSkill != null )
			_gridSkill.gameObject.SetActive(false);
		
		_charIcon.SetMonsterAllyInfo( info, this.gameObject, "icon"); //icon
		
		_labelName.text = info.Name; //name
		
		_labelRuneType.text = UI_Utill.translateClass( info.Class ); // ItemType
		
		SetStat( info ); // #Atk, #Def, #Hp
	}


	
	public void setMonsterInfo( MonsterEnemyInfo info ) {
		
		_enemyMonInfo = info;
		
		if (_enemyMonInfo == null)
			return;

		// Table info shows no level or skills, so the last actor's are cleared.
		_labelLevelCost.text = string.Empty;
		if( _gridSkill != null )
			_gridSkill.gameObject.SetActive(false);
		
		_charIcon.SetMonsterEnemyInfo( info, this.gameObject, "icon"); //icon
		
		_labelName.text = info.Name; //name
		
		_labelRuneType.text = UI_Utill.translateClass( info.Class ); // ItemType
		
		SetStat( info ); // #Atk, #Def, #Hp
		
	}
	/// <summary>
	/// Makes the grid visible again after setMonsterInfo hid it.
	/// </summary>
	public void setSkillSlot( CActor actor) {
		if( _gridSkill == null )
			return;
		_gridSkill.gameObject.SetActive(true);
		
		// Only children carrying SkillIcon are destroyed. Destroy is deferred, so the old icons are
		// detached first (from the last child back) to leave the grid before Reposition runs below.
		for( int i=_gridSkill.transform.childCount-1; i>=0; --i	) {
			var slot = _gridSkill.transform.GetChild(i).gameObject.GetComponent<SkillIcon>();
			if( slot != null ) {
				slot.transform.parent = null;
				Destroy(slot.gameObject);
			}
		}
		
		// The prefab is loaded again on every call; one icon is added per non-null skill item.
		var prefab = (GameObject)Resources.Load( "Prefabs/UI/etc/SkillIcon" , typeof( GameObject ) );

		foreach ( var skillitem in actor.SkillItems )
		{
			if (skillitem==null)
				continue;

			var slot  = NGUITools.AddChild( _gridSkill.gameObject, prefab);
			var icon = slot.GetComponent<SkillIcon>();
			// Passes the stored ally's actor when there is one, otherwise null, along with this
			// popup's parent object.
			if (_allyMon != null && _allyMon.Actor != null)
				icon.SetSkillItem(skillitem, _allyMon.Actor, this.gameObject.transform.parent.gameObject);
			else
				icon.SetSkillItem(skillitem, null, this.gameObject.transform.parent.gameObject);

		}
		
		// Lays out the new icons, which works because the old ones were already detached above.
		_gridSkill.Reposition();
		
	}
	
	
}
