/*
 * Shows a monster's stats before and after reinforcement side by side. SetBeforeData fills the
 * left labels and caches the old values. SetAfterData must run after it, because it fills the
 * right labels with each stat's change from those cached values and toggles the level-up sprite.
 * Start plays a looping four-frame arrow animation on the up effect.
 */
#define NGUI

using UnityEngine;

public class AllyMonReinforceResult : MonoBehaviour {
	public UISprite _levelUpSpr;
	public UILabel _lv1;
	public UILabel _stm1;
	public UILabel _atk1;
	public UILabel _dfn1;
	public UILabel _rcovery1;
	public UILabel _evasion1;
	public UILabel _critical1;
	public UILabel _criticalDmg1;

	public UILabel _lv2;
	public UILabel _stm2;
	public UILabel _atk2;
	public UILabel _dfn2;
	public UILabel _rcovery2;
	public UILabel _evasion2;
	public UILabel _critical2;
	public UILabel _criticalDmg2;

	public UILabel _stm2_Delta;
	public UILabel _atk2_Delta;
	public UILabel _dfn2_Delta;
	public UILabel _rcovery2_Delta;
	public UILabel _evasion2_Delta;
	public UILabel _critical2_Delta;
	public UILabel _criticalDmg2_Delta;

	public spriteAnim _upEffect;

	/// <summary>
	/// Snapshot written by SetBeforeData and used only as the baseline for the deltas in
	/// SetAfterData.
	/// </summary>
	private int prevHP, prevATK, prevDEF;
	private float prevEva, prevCri; 
	private int prevCriDG;

	// Use this for initialization
	void Start () {
		string[] frame = {"arrow3_1", "arrow3_2", "arrow3_3", "arrow3_4"};
		_upEffect.SetFrame( frame, 8, null );
		_upEffect.start(true);
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void SetBeforeData( AllyMonster mon )
	{
		_lv1.text = "Lv."+mon.LV;
		UI_Utill.SetStat( null, _stm1, null, mon.HP, 0, LocalizeManager.Translate("체력") );
		UI_Utill.SetStat( null, _atk1, null, mon.ATK, 0, LocalizeManager.Translate("공격력") );
		UI_Utill.SetStat( null, _dfn1, null, mon.DEF, 0, LocalizeManager.Translate("방어력") );
		UI_Utill.SetStat( null, _evasion1, null, mon.EVADE, 0, LocalizeManager.Translate("회피"), true);
		UI_Utill.SetStat( null, _critical1, null, mon.CRI, 0, LocalizeManager.Translate("치명타"), true);
		UI_Utill.SetStat( null, _criticalDmg1, null, mon.CRIDG, 0, LocalizeManager.Translate("치명타 피해"), true);
		
		prevHP = mon.HP;
		prevATK = mon.ATK; prevDEF = mon.DEF;
		prevEva = mon.EVADE;
		prevCri = mon.CRI;
		prevCriDG = mon.CRIDG;
	}

	public void SetAfterData( AllyMonster mon )
	{
		_lv2.text = "Lv."+mon.LV;
		// Level-up is found by comparing the two label strings, so _lv1 must already be set by
		// SetBeforeData. For example, "Lv.5" against "Lv.6" shows the sprite.
		if (_lv1.text != _lv2.text)
		{
			_levelUpSpr.gameObject.SetActive(true);
		} else
			_levelUpSpr.gameObject.SetActive(false);
		UI_Utill.SetStat( null, _stm2, _stm2_Delta, mon.HP, mon.HP - prevHP, LocalizeManager.Translate("체력") );
		UI_Utill.SetStat( null, _atk2, _atk2_Delta, mon.ATK, mon.ATK - prevATK, LocalizeManager.Translate("공격력") );
		UI_Utill.SetStat( null, _dfn2, _dfn2_Delta, mon.DEF, mon.DEF - prevDEF, LocalizeManager.Translate("방어력") );
		// Evasion and crit use float baselines, so their deltas are floats. The trailing true is
		// passed only for these three stats, as in SetBeforeData.
		UI_Utill.SetStat( null, _evasion2, _evasion2_Delta, mon.EVADE, mon.EVADE - prevEva, LocalizeManager.Translate("회피"), true);
		UI_Utill.SetStat( null, _critical2, _critical2_Delta, mon.CRI, mon.CRI - prevCri, LocalizeManager.Translate("치명타"), true);
		UI_Utill.SetStat( null, _criticalDmg2, _criticalDmg2_Delta, mon.CRIDG, mon.CRIDG - prevCriDG, LocalizeManager.Translate("치명타 피해"), true);
	}

}
