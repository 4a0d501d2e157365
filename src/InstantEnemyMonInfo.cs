/*
 * Shows one shared tooltip for an enemy monster with its icon, name and description, and
 * optionally its level, grade and a boss marker. pop creates the panel from a prefab on first use
 * and fills it. It then places the panel beside the mouse using the same offsets and vertical
 * clamp as the ally tooltip. hide only deactivates it.
 */
#define NGUI

using UnityEngine;

public class InstantEnemyMonInfo : MonoBehaviour
{
	public InvenCharacter _charIcon;
	public UISprite _sprBg;
	public UILabel _labelName;
	public UILabel _labelLevel;
	public UILabel _labelDesc;
	
	[HideInInspector]
	public MonsterEnemyInfo _enemyMonInfo;

	private static InstantEnemyMonInfo _inst = null;

	public static InstantEnemyMonInfo pop( InvenCharacter monUI, string type, JSONObject _statData=null )
	{
		if (monUI == null)
			return null;
		
		if (monUI._monEnemyInfo == null)
			return null;
		
		if (_inst == null)
		{
			var prefab = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/InstantEnemyMonInfo");
			_inst = prefab.GetComponent<InstantEnemyMonInfo>();
		}
		_inst.gameObject.SetActive(true);
		
		if (monUI._monEnemyInfo != null)
			_inst.SetData(monUI._monEnemyInfo);
		
		//level, grade, isboss
		if( _statData != null) {
			int lv = (int)_statData["Level"].n;
			int grade = (int)_statData["Grade"].n;
			bool isBoss = _statData["IsBoss"].b;
			_inst.setLevelGrade(lv,grade,isBoss);
		}
		//set position
		var monUIPos = Vector3.zero;
		monUIPos = UI_Utill.GetMouseScreenPos();
		
		var instPos = _inst.transform.localPosition;
		// In the right half of the screen the panel goes left of the cursor, offset by 190 plus 65
		// times the icon's scale.
		if (monUIPos.x > 0)
			instPos.x = monUIPos.x - 190f - 65f * monUI.transform.localScale.x;
		else
			instPos.x = monUIPos.x + 190f + 65f * monUI.transform.localScale.x;
		
		
		instPos.y = monUIPos.y;
		
		
		
		var halfScreen = 360f;    // cradle NGUI UIRoot.minimumHeight 참조
		var height = _inst._sprBg.height/2;
		var beTopY = monUIPos.y + height;
		var beBottomY = monUIPos.y - height;
		
		if (beTopY > halfScreen)
			instPos.y += halfScreen - beTopY;
		
		if (beBottomY < -halfScreen)
			instPos.y -= halfScreen + beBottomY;
		
		_inst.transform.localPosition = instPos;

		UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1f);
		return _inst;
	}
	
	public static void hide()
	{
		if( _inst != null )
			_inst.gameObject.SetActive(false);
	}
	
	public void SetData( MonsterEnemyInfo enemyMon )
	{
		if( enemyMon == null )
			return;
		
		_enemyMonInfo = enemyMon;

		_charIcon.SetMonsterEnemyInfo(_enemyMonInfo, this.gameObject, "icon"); //icon
		
		_labelName.text = _enemyMonInfo.Name; //name

		//desc
		_labelDesc.text = _enemyMonInfo.Desc;
		
	}

	public void setLevelGrade(int level, int grade, bool isBoss) {
		//grade
		_charIcon.setGrade(grade);
		
		//level
		_labelLevel.text = string.Format("Lv {0}", level);
		// For a boss, level 12 shows "Lv 12" followed by the translated word wrapped in [ff0000]
		// and [-] color markup.
		if (isBoss) {
			_labelLevel.text += "  [ff0000]" + LocalizeManager.Translate("Boss") + "[-]";
		}
	}
}
