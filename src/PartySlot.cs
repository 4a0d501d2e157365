/*
 * A party member's portrait slot in the battle UI. It shows the member's face or monster icon, HP
 * bar, skill icon and turn countdown, and it decides on click whether the skill may be used.
 * InitData binds an actor and its action skill, and then SetData, TurnCount and ResetTurn keep the
 * skill's turn count, the counter, the gauge and the ready glow in step. OnClick_UseSkill reads
 * the IsDimmed, IsCantSkill and IsDie flags, claims the shared DungeonParty.ActivateSlot and
 * raises On_UseSkill; ResetTurn and DimmedSkill(false) release that claim.
 */
using UnityEngine;
using System;


public class PartySlot : MonoBehaviour {
	/// <summary>
	/// Raised only after this slot has been stored as DungeonParty.ActivateSlot, so with no
	/// listener a click just claims the slot.
	/// </summary>
	public Action   On_UseSkill;

	private TurnCounter turnCounter;
	private TurnGauge turnGauge;

	private UIProgressBar prgsHP;
	public UISprite sprGrade;

	[HideInInspector]
	public bool IsActivate;

	[HideInInspector]
	public bool IsSkill;

	private UISprite sprCantSkill;

	[HideInInspector]
	public bool IsCantSkill;

	[HideInInspector]
	public bool IsDimmed;

	[HideInInspector]
	public bool IsDie;
	
	/// <summary>
	/// activeEffect is the ready glow, shown while the skill's turn count is zero or less;
	/// waitedEffect is toggled only through ShowWaitedEffect.
	/// </summary>
	private GameObject activeEffect = null;
    private GameObject waitedEffect = null;

	public CActor pActor;
	
	private SkillItem _SkillItem;

	private UITexture kFace;
	
	void Awake()
	{
		IsActivate = false;
		IsSkill = false;
		IsCantSkill = false;
		IsDimmed = false;
		IsDie = false;


		// Children are found by name, so a renamed or missing child makes GetComponent throw here.
		sprCantSkill = transform.FindChild("CantSkill").GetComponent<UISprite>();
		sprCantSkill.gameObject.SetActive(false);

		turnCounter = transform.FindChild("TurnCounter").GetComponent<TurnCounter>();
		turnCounter.gameObject.SetActive(true);
	
		turnGauge = transform.FindChild("TurnGauge").GetComponent<TurnGauge>();
		turnGauge.gameObject.SetActive(true);
		
		prgsHP = transform.FindChild("Hp").GetComponent<UIProgressBar>();

		
		activeEffect = transform.FindChild("Ef_UI01").gameObject;
		activeEffect.SetActive(false);
		// Render queue 3800 keeps these persistent effects below the one-shot heal and use
		// effects, which use 4000 and so draw on top.
		UI_Utill.setRenderQ(activeEffect, 3800);
		
        waitedEffect = transform.FindChild("Ef_UI02").gameObject;
        waitedEffect.SetActive(false);
        UI_Utill.setRenderQ(waitedEffect, 3800);

	}

    void Update()
    {
        // Every slot runs this check, so one E press plays the heal effect on all slots.
        if (Input.GetKeyDown(KeyCode.E)) ShowHealEffect();
    }

	
//	+-----------------------------------
//	+EFFECT 함수 
//	+-----------------------------------

	GameObject _healEffect;
	GameObject _useEffect;

    /// <summary>
    /// Parents the new instance under the slot with an x offset of -5 and a scale of 106; callers
    /// may then override these.
    /// </summary>
    GameObject CreateSlotEffect(string prefabName)
    {
        GameObject effect = (GameObject)Instantiate(Resources.Load(prefabName, typeof(GameObject)));
        effect.transform.parent = gameObject.transform;
        effect.transform.localPosition = new Vector3(-5f, 0f, 0f);
        effect.transform.localScale = new Vector3(106f, 106f, 1f);
        return effect;
    }

	public void ShowHealEffect()
	{
        _healEffect = CreateSlotEffect("Prefabs/_Effects/Ef_UI04");
		_healEffect.transform.localPosition = new Vector3(-5f, 0f, 0f);
        // Scale is reset to one, so the heal effect drops the 106 scale while the use effect keeps
        // it.
        _healEffect.transform.localScale = Vector3.one;
        
        UI_Utill.setRenderQ(_healEffect, 4000);
		// Each call overwrites _healEffect, but every instance still expires on its own one-second
		// timer.
		Destroy(_healEffect, 1f);
	}
	
	public void ShowUseEffect()
	{
		ShowWaitedEffect(false);
		
        _useEffect = CreateSlotEffect("Prefabs/_Effects/Ef_UI03");
		_useEffect.transform.localPosition = new Vector3(-5f, 0f, 0f);

		UI_Utill.setRenderQ(_useEffect, 4000);
		Destroy(_useEffect, 1f);
	}


	
//	+-----------------------------------
//	+ public 함수 
//	+-----------------------------------

	public void ShowWaitedEffect(bool active)
	{
		waitedEffect.SetActive(active);
	}


	public SkillItem GetSkill()
	{
		return _SkillItem;
	}
	
	public void SetActivate(bool active)
	{
		IsActivate = active;
	}

	public void InitData(CActor member)
	{
		this.pActor = member;

		// kFace is found here and not in Awake, so SetDie needs InitData to have run first.
		kFace = transform.FindChild("Face").GetComponent<UITexture>();

		// Heroes get their texture through a callback that may arrive later. Monsters use a sprite
		// on the same Face object, enabled only when both the sprite and the ally info exist.
		if (member is CHero) {
            member.GetFaceTexture( (Texture2D tex) => {
				kFace.mainTexture = tex;
            } );
		}
		else if (member is CMonster)
		{
			UISprite sprMonIcon = kFace.transform.GetComponent<UISprite>();
			CMonster cm = member as CMonster;
			MonsterAllyInfo info = MonsterAllyData.GetData(cm.Status.ID);
			if (sprMonIcon != null && info != null) {
				sprMonIcon.enabled = true;
				sprMonIcon.spriteName = info.Icon;
			}
		}

		IsDimmed = false;
		IsCantSkill = false;
		sprCantSkill.gameObject.SetActive(false);
		
		SetActionSkill(member.GetActionSkill());
		
		ReadySkill(false, true);
	}


	public void SetData(CActor member, bool dieInit)
	{
		// A null member falls back to the actor bound by InitData.
		if (member == null) member = this.pActor;
		member.partySlot = this;
		
		SetHP(member.Status.PrgsHP, member.Status.HP, member.Status.MaxHP);
		
		IsDimmed = false;
		IsCantSkill = false;
		sprCantSkill.gameObject.SetActive(false);

		// turnCount에 따라 스킬 번개 붙는 것 처리
		if (_SkillItem.CurTurn <= 0)
		{
			// A turn count of zero or less means ready: CurTurn 0 shows the glow without the
			// sound.
			ReadySkill(true, false);
		}
		else
		{
			ReadySkill(false, true);
		}

		if (dieInit) SetDie(false);
	}

	public void SetDie(bool die)
	{
		IsDie = die;
		if (die) {
			kFace.color = Utils.ColorInt(90, 90, 90);

			turnCounter.gameObject.SetActive(false);
			turnGauge.gameObject.SetActive(false);
			// DieDimmed must be set before SetDie runs, as nothing here assigns it.
			DieDimmed.SetActive(true);

			// CantSkill(false) calls DimmedSkill(false), which shows the glow when CurTurn is 0 or
			// less; the hide at the end undoes that for a dead slot.
			CantSkill(false);

		} else {
			kFace.color = Utils.ColorInt(255, 255, 255);

			turnCounter.gameObject.SetActive(true);
			turnGauge.gameObject.SetActive(true);
			DieDimmed.SetActive(false);
		}

		if (die)
			activeEffect.SetActive(false);
	}
	

	[HideInInspector]
	public GameObject DieDimmed;
	
	public void SetHP(float rate, int hp, int maxhp)
	{
		// The bar takes the rate directly, e.g. 0.5 fills half.
		prgsHP.value = rate;
		if (GameSetting.IsTEST) 
		{
			UILabel text = prgsHP.transform.GetComponentInChildren<UILabel>();
			if (text != null)
			prgsHP.transform.GetComponentInChildren<UILabel>().text = "[dddddd]"+hp +"[-][ff0000]"+"/"+"[-][00ff00]"+maxhp + "[-] [ff0000]";
		}
	}
	
	public void SetGrade(int grade)
	{
		// Grade 3 gives "star03"; grade 10 would give "star010".
		sprGrade.spriteName = "star0" + grade;
	}
	
	
	public void SetActionSkill(SkillItem skillItem)
	{
		_SkillItem = skillItem;
		
		if (_SkillItem.ActiveInfo != null)
		{
			UISprite spr = transform.FindChild("Skill").GetComponent<UISprite>();
			spr.atlas = NGUIScene.GetAtlas("iconSkill");
			spr.spriteName = _SkillItem.ActiveInfo.Skill_Icon;
			
			UIButton btn = transform.FindChild("Skill").GetComponent<UIButton>();
			btn.normalSprite = spr.spriteName;
		}
		else
		{
			// The log reads pActor, so InitData must have bound an actor first.
			TELSAVAN.LogError("SkillItem is null = "+pActor.Status.NAME + " "+_SkillItem.Id);
		}
	}
	
	
	public int TurnCount()
	{
		// The ready glow is not switched on here, so callers check the returned count.
		_SkillItem.TurnCount();
		turnCounter.On_TurnData(_SkillItem.CurTurn, true);
		turnGauge.On_TurnData(_SkillItem.CurTurn, _SkillItem.MaxTurn);
		return _SkillItem.CurTurn;
	}
	
	public void ResetTurn(int turn = -1)
	{
		_SkillItem.ResetTurn(turn);
		// Passes false where TurnCount passes true, then clears the glow and dimming and releases
		// the active slot.
		turnCounter.On_TurnData(_SkillItem.CurTurn, false);
		turnGauge.On_TurnData(_SkillItem.CurTurn, _SkillItem.MaxTurn);

		ReadySkill(false, true);
		IsDimmed = false;
		DungeonParty.ActivateSlot = null;
	}

	public void CantSkill(bool cantSkill)
	{
		IsCantSkill = cantSkill;
		sprCantSkill.gameObject.SetActive(cantSkill);
		DimmedSkill(cantSkill);
	}

	public void DimmedSkill(bool active)
	{
		IsDimmed = active;
		
		// The glow is toggled only for a ready skill, so dimming a charging skill leaves it off.
		if (_SkillItem.CurTurn <= 0)
			activeEffect.SetActive(!active);

		if(!active)
		{
			DungeonParty.ActivateSlot = null;
		}
	}

	public void ReadySkill(bool active, bool sound=true)
	{
		if (active) {
			IsDimmed = false;
			
			if (sound)
				AudioLive.PlayClip("Battle_SkillOn");
		}
		
		IsSkill = active;
		
		if (activeEffect != null)
			activeEffect.SetActive(active);

		if (pActor != null)
			pActor.ActivateSkillEffect(active);
	}

	public void OnLongClick()
	{
		InstantSkillInfo.pop(_SkillItem.ActiveInfo, _SkillItem.SkillLv, pActor, this);
	}

	public void OnUnClick()
	{
		InstantSkillInfo.hide();
	}

	public void OnClick_UseSkill()
	{
		TELSAVAN.Log("On_SlotActionSkill = click");
		if (TutorialFocus.IsFocus && TutorialManager.FocusTarget != null) return;

		if (_SkillItem == null || StringExtension.IsNullOrEmpty(_SkillItem.Id)) return;

		if (_SkillItem.CurTurn > 0) return;

		if (IsDie) return;
		
		// Clicking the already active slot cancels it, and this check comes before the dimmed
		// check so it works while dimmed.
		if (this == DungeonParty.ActivateSlot)
		{
            ShowWaitedEffect(false);
			pActor.DimmedSlot(false);
			return;
		}

		if (IsDimmed) return;
		
		if (IsCantSkill) return;

		if (pActor.IsAutoBattle) return;

		if (pActor.IsNotMatch) return;

		if (!BattleManager.IsPlayerTurn) return;

		// Only one slot may be active at a time.
		if (DungeonParty.ActivateSlot != null) return;
		
		DungeonParty.ActivateSlot = this;

		if (On_UseSkill != null)
			On_UseSkill();
	}

	public void OnClick_Face()
	{
		// This sets the ally target only while PlayerGroup is waiting for one.
		if (PlayerGroup.ReadyTargetAlly)
		{
			PlayerGroup.SelectedSlot = pActor;
		}
	}
}
