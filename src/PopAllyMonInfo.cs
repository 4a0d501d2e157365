/*
 * Shows an ally monster's detail popup: icon, level against max level, class, six stats and a
 * skill slot, plus buttons to evolve, reinforce or dismiss it. SetData fills it from an
 * AllyMonster and decides which buttons are enabled, while setMonster shows an actor with evolve
 * and reinforce disabled. Dismissal removes the monster from its party if needed, then sends a
 * sell request; on success gold is updated, the monster is deleted from the owned list and the
 * popup closes.
 */
using UnityEngine;

public class PopAllyMonInfo : MonoBehaviour
{
	public InvenCharacter _charIcon;
	public UILabel[] _attr = new UILabel[6];
	public UILabel _labelName;

	public UISprite _sprBg;
	
	public UILabel _labelLevelCost;
	public UILabel _labelRuneType;
	public BtnSkillSlot _btnSkillSlot;
	
	public UIButton _btnEvolution;
	public UIButton _btnReinforce;
	public UIButton _btnFire;
	
	private AllyMonster _allyMoninfo;
	private CActor colleague;
	
	[HideInInspector]
	public string _popType = string.Empty;

	// Use this for initialization
	void Start () {
		// Fades the popup in and lets the back key close it; OnDestroy removes the subscription.
		UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0, 1);
		
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnDestroy() {
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
		
		if (_popType != "gacha" && _popType != "nocam")
			CNPC.CameraSequence(CNPC.PCameraStep.Step2_r);
	}
	
	public void OnClickClose() {
		TELSAVAN.Log("OnClickClose");
		NGUITools.Destroy(gameObject);
	}

	public void OnBtnHelp()
	{
		// Toggles the child named "HelpPanel" on each click.
		var ob = transform.Find("HelpPanel");
		if(ob.gameObject.activeSelf)
		{
			ob.gameObject.SetActive(false);
		}
		else
		{
			ob.gameObject.SetActive(true);
		}
	}
	
	public void OnClickEvolution() {
		TELSAVAN.Log("OnClickEvolution");
		
		// The click is ignored for monsters with no evolve data; otherwise this popup is hidden,
		// not destroyed, while the evolution flow starts.
		EvolveInfo _info = EvolveData.GetData(_allyMoninfo.Id);
		
		if(_info == null)
			return;
		
		this.gameObject.SetActive(false);
		
		PopAllyMonEvolution.pop(_allyMoninfo);		
	}
	
	public void OnClickReinforce()
	{
		TELSAVAN.Log("OnClickReinforce");

		GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/PopAllyMonReinforce", false);
		PopAllyMonReinforce klass = go.GetComponent<PopAllyMonReinforce>();
		klass.SetData(_allyMoninfo);
	}
	
	public void OnClickFire()
	{
		// A monster in a party first needs confirmation to leave it; OnPartyRemoveOk then removes
		// it and continues into the same onFire.
		if(PlayerPartyManager.IsExist(_allyMoninfo.Actor,false))
		{
			popMsgBox.Pop(LocalizeManager.Translate("현재 파티구성된 몬스터 고용해지")
					, popMsgBox.MT_OK_CANCEL, OnPartyRemoveOk, null);
		}
		else
		{
			TELSAVAN.Log("OnClickFire");			
			string msg = LocalizeManager.Translate("아이템 판매", 0);
			popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onFire, null);
		}
	}
	
	public void OnPartyRemoveOk(object data)
	{
		PlayerPartyManager.RemoveParty(_allyMoninfo.Actor, -1);
		onFire(null);
	}
	
	private void onFire(object data)
	{
		JSONObject postData = new JSONObject();
		
		JSONObject arrayList = new JSONObject(JSONObject.Type.ARRAY);
		
		JSONObject objCard = new JSONObject(JSONObject.Type.OBJECT);
		objCard.AddField("type", "Monster");
		objCard.AddField("item_id", _allyMoninfo.UID);
		
		arrayList.Add(objCard);
		postData.AddField("data", arrayList);
		
		var sellMonList = new System.Collections.Generic.List<AllyMonster>();
		sellMonList.Add(_allyMoninfo);
		
		// Sells this one monster through the list request; the reply goes to On_Recv.
		ClientNet.webServer.REQ_UserSellList(null,sellMonList, On_Recv);
	}
	
	public void On_Recv(int rcode, JSONObject data) {
		// Only rcode 0 applies the returned gold, removes the monster by UID and closes the popup.
		if (rcode == 0) {
			if (data.HasField("gold")) {
				int gold = (int)data["gold"].n;

				PlayerHeros.Gold = gold;
			}			
			
			PlayerAllyMonList.DelMon(_allyMoninfo.UID);
			
			NGUITools.Destroy(gameObject);
		}
	}
	
	public void UpdateInfo() {
		// Reloads the monster by UID before refilling, keeping the current popup type at its
		// default.
		_allyMoninfo = PlayerAllyMonList.GetMon(_allyMoninfo.UID,false);
		
		SetData(_allyMoninfo);
	}
	
	public void SetData(AllyMonster allyMon, string popType = "") {
		// Null input leaves the popup unchanged. The "gacha" type hides all three buttons and
		// shrinks the background by 80 to match.
		if (allyMon == null)
			return;
		
		_popType = popType;
		_allyMoninfo = allyMon;
		setActorSub(_allyMoninfo.Actor);
		
		if (popType == "gacha") {
			_btnEvolution.gameObject.SetActive(false);
			_btnReinforce.gameObject.SetActive(false);
			_btnFire.gameObject.SetActive(false);
			
			_sprBg.height = _sprBg.height - 80;
		}
		else {
			// Evolution is enabled only when evolve data exists for this monster id, while Fire is
			// always enabled here.
			EvolveInfo _evolinfo = EvolveData.GetData(allyMon.Id);
	
			if (_evolinfo == null) {
				UI_Utill.ButtonEnable(_btnEvolution, false, new Color(0.296875f, 0.2890625f, 0.25390625f), new Color(0.59375f, 0.58984375f, 0.5390625f));
			} else {
				UI_Utill.ButtonEnable(_btnEvolution, true, Color.white, Color.black);
			}
			
			MonsterAllyInfo data = MonsterAllyData.GetData(allyMon.Id);
			
			// Reinforce is disabled once the monster's exp fills the hero's level, its max level.
			float fValue; int nMin, nMax;
			if (UI_Utill.CaclMonsterExp(allyMon.EXP, out fValue, out nMin, out nMax) > PlayerHeros.Player.Status.LV) {
				UI_Utill.ButtonEnable(_btnReinforce, false, new Color(0.296875f, 0.2890625f, 0.25390625f), new Color(0.59375f, 0.58984375f, 0.5390625f));
			} else {
				UI_Utill.ButtonEnable(_btnReinforce, true, Color.white, Color.black);
			}
			UI_Utill.ButtonEnable(_btnFire, true, Color.white, Color.black);
		}
	}
	
	public void setMonster(CMonster mon) {
		UI_Utill.ButtonEnable(_btnEvolution, false, new Color(0.296875f, 0.2890625f, 0.25390625f), new Color(0.59375f, 0.58984375f, 0.5390625f));
		UI_Utill.ButtonEnable(_btnReinforce, false, new Color(0.296875f, 0.2890625f, 0.25390625f), new Color(0.59375f, 0.58984375f, 0.5390625f));

		setActorSub(mon);

	}
	
	/// <summary>
	/// Needs six labels in _attr; the last three put the value on a new line.
	/// </summary>
	public void SetStat(CActor actor) {
		_attr[0].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", actor.Status.ATK.ToString());
		_attr[1].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", actor.Status.DEF.ToString());
		_attr[2].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", actor.Status.HP.ToString());
		_attr[3].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "회피", actor.Status.EVADE.ToString());
		_attr[4].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타", actor.Status.CRI.ToString());
		_attr[5].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타 피해", actor.Status.CRIDG.ToString());
	}

	private void setActorSub(CActor actor) {
		_charIcon.SetActor(actor, gameObject, "icon");
		MonsterAllyInfo data = MonsterAllyData.GetData(actor.Status.ID);
		
		// Level comes from _allyMoninfo rather than the actor and is written back into the actor's
		// status before the stats are shown, so an ally must already be set.
		_labelLevelCost.text = "Lv." + _allyMoninfo.LV + " / MaxLv." + actor.Status.MaxLV;

		_labelName.text = data.Name;
		actor.Status.LV = _allyMoninfo.LV;
		_labelRuneType.text = UI_Utill.translateClass(actor.Status.CLASS);
		
		SetStat(actor);

		_btnSkillSlot.SetActorSkill(actor, 1, "스킬");
	}
	
	
	public void CleanData()
	{
	}
}
