/*
 * Drives an evolution popup for either a hero or an ally monster. The static pop stores the target
 * and asks the server for an evolve check. RecvAfter keeps the returned "evolve" stats,
 * instantiates the popup prefab and fills it through setHeroInfo or setAllyInfo. Those show the
 * current and next-grade icons, the gold price (reduced during an "Evolve" hot time) and material
 * counts via setMaterial. Evolving is paid with gold through OnClickConfirm, or with crystal after
 * a price query through OnClickPayEvolution. Both end in On_Recv, which applies the new balance,
 * updates stats, plays effects and then shows the gacha effect, whose end callback refreshes the
 * party manager and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopAllyMonEvolution : MonoBehaviour
{
	/// <summary>
	/// Reset to false in Start and set true in OnGachaEffectEnd only when the tutorial check there
	/// returns true.
	/// </summary>
	public static bool IsEvol = false;
	/// <summary>
	/// Count labels are filled by index: material i uses label i, and the core uses the label after
	/// the last icon. init hides all five, so the array must hold at least five entries.
	/// </summary>
	public UILabel[] _needItemsLabel = new UILabel[5];
	public UIButton m_btnEvol;
	
	public UIButton m_btnClose;
	
	
	public InvenCharacter _charIcon1;
	public UILabel _labelName1;
	public UILabel _labelLevelCost1;
	public UILabel _labelPrice;
	
	public InvenCharacter _charIcon2;
	public UILabel _labelName2;
	public UILabel _labelLevelCost2;
	
	public UIGrid _itemGrid; 
	public spriteAnim _upEffect;
	
	/// <summary>
	/// RecvAfter calls either setHeroInfo or setAllyInfo, so normally only one of these two is
	/// non-null; the methods below test the ally first, then the hero.
	/// </summary>
	private CHero _hero;
	private AllyMonster _allyMoninfo = null;
	
	/// <summary>
	/// Static so the static RecvAfter callback can learn which target pop asked about;
	/// OnGachaEffectEnd reads it again after evolving.
	/// </summary>
	private static object _actor;
	
	/// <summary>
	/// Holds the "evolve" object of the last check reply; it is not cleared when a reply lacks that
	/// field, so the second icon then gets the previous value.
	/// </summary>
	private static JSONObject _recvData = null;
	
	/// <summary>
	/// Icons created by setMaterial, materials first and core last; On_Recv attaches an effect to
	/// each, and its count decides the core label index.
	/// </summary>
	List<InvenItemInfo> _itemList = new List<InvenItemInfo>();
	
	/// <summary>
	/// An empty UID in the request stands for the hero, while an ally monster sends its own UID. No
	/// UI exists until the reply arrives in RecvAfter.
	/// </summary>
	public static void pop(object actor)
	{
		_actor = actor;

		if (actor is CHero) {
			ClientNet.webServer.REQ_AllyEvolveCheck(string.Empty, RecvAfter);
		}
		else {
			ClientNet.webServer.REQ_AllyEvolveCheck((actor as AllyMonster).UID, RecvAfter);
		}
	}
	
	/// <summary>
	/// Runs whatever the rcode is, and builds the popup even when the reply has no "evolve" field.
	/// </summary>
	public static void RecvAfter(int rcode, JSONObject data) { 
		if (data.HasField("evolve")) {
			_recvData = data["evolve"];
		}
		
		// Awake on the new instance registers it in g_Inst before setHeroInfo or setAllyInfo runs.
		GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/PopAllyMonEvolution", false);
		PopAllyMonEvolution klass = go.GetComponent<PopAllyMonEvolution>();
		
		if (_actor is CHero) {
			klass.setHeroInfo(_actor as CHero);
		}
		else {
			klass.setAllyInfo(_actor as AllyMonster);
		}
	}

	
	/// <summary>
	/// InitData is cleared here and set in Start, so it is true only once this popup has finished
	/// Start.
	/// </summary>
	void Awake() {
		
		g_Inst = this;
		InitData = false;
	}
	// Use this for initialization
	void Start () {
		// Starts the looping arrow animation from four frames, then lets the back key close the
		// popup; OnDestroy removes that subscription.
		string[] spr = { "arrow3_1" , "arrow3_2" , "arrow3_3" , "arrow3_4" };
		
		_upEffect.SetFrame(spr, 8);
		_upEffect.start(true);
		
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
		InitData = true;
		
		IsEvol = false;
	}
	
	void OnDestroy() {
		// Removes the same delegate registered in Start so the back key no longer targets a
		// destroyed popup.
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
		
		g_Inst = null;
	}

	void init() {
		// setMaterial re-enables only the labels it fills, so unused ones stay hidden.
		for (int i = 0; i < 5; ++i) {
			_needItemsLabel[i].gameObject.SetActive(false);
		}
	}

	//진화연출 끝남
	void OnGachaEffectEnd() { 
		TELSAVAN.LogWarning ("OnGachaEffectEnd");
		
		if(TutorialManager.IsPrgsTutorial((TutoChapterName)(-1))){
			IsEvol = true;
		}
		
		// Shows the party manager, points it at the evolved character (the hero itself or the
		// ally's Actor) and refreshes it before this popup closes.
		PopPartyManager partyMgr = UI_Utill.SetActive<PopPartyManager>(true);
		if (_actor is CHero) {			
			partyMgr.ChangeCharacter(_actor as CHero);			
		}
		else {
			partyMgr.ChangeCharacter((_actor as AllyMonster).Actor);
		}
	
		partyMgr.UpdateData(null);	

		OnClickClose();
	}

	//즉시 진화
	public void OnClickPayEvolution() {
		TELSAVAN.Log("OnClickPayEvolution");
		
		// Queries today's instant-evolve count and crystal price first; the evolve itself runs
		// only from the OK button of the box built in On_RecvImmediatePrice.
		if (_allyMoninfo != null) {
			ClientNet.webServer.REQ_ImmediatePrice(_allyMoninfo.UID, "Monster", On_RecvImmediatePrice);
		}
		else if (_hero != null) {
			ClientNet.webServer.REQ_ImmediatePrice(string.Empty, "Monster", On_RecvImmediatePrice);
		}
	}
	
	public void On_RecvImmediatePrice(int rcode, JSONObject data) {
		// Any other rcode shows nothing; on success "up_count" and "total_price" fill a pay box
		// whose OK calls OnPayEvolution.
		if (rcode == 0) {
			int count = (int)data["up_count"].n;
			int price = (int)data["total_price"].n;
			
			popPayMsgBox payMsgBox = popPayMsgBox.Pop(null, null);
			payMsgBox._lblTitle.text = LocalizeManager.Translate("즉시진화");
			payMsgBox._lblOkBtn.text = LocalizeManager.Translate("즉시진화");
			payMsgBox._lblMsg1.text = LocalizeManager.Translate("오늘 즉시진화 횟수 : [ffff66]{0}[-] 회", count);
			payMsgBox._lblPayType.text = LocalizeManager.Format("{0}:", "진화비용");
			payMsgBox._lblPayCount.text = "X " + price.ToString();
			payMsgBox._lblMsg2.text = LocalizeManager.Translate("즉시진화 설명");
			payMsgBox._okFunc = OnPayEvolution;
		}
	}
	
	public void OnPayEvolution() {
		// Requests evolution paid in "Crystal" with flag 0; the reply goes to the same On_Recv as
		// the gold path.
		if (_allyMoninfo != null) {
			MonsterAllyInfo allyAi = MonsterAllyData.GetData(_allyMoninfo.Id);
			
			ClientNet.webServer.REQ_AllyEvolve(_allyMoninfo.UID, "Crystal",0, On_Recv);
		}
		else if (_hero != null) {
			ClientNet.webServer.REQ_AllyEvolve(string.Empty, "Crystal",0, On_Recv);
		}
	}
	
	public void OnClickConfirm() {
		
		// During the monster-training tutorial it sends a "Gold" evolve with flag 1 for the ally's
		// UID, skipping the material and gold checks.
		if(TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_MonsterTrain)){
			
			ClientNet.webServer.REQ_AllyEvolve(_allyMoninfo.UID, "Gold",1, On_Recv);
			return;
		}
		
		// _isOK is cleared by setMaterial when any material or core count falls short.
		if (!_isOK) {
			popMsgBox.Pop(LocalizeManager.Translate("재료가 부족합니다."), popMsgBox.MT_OK, null, null);
			return;
		}
		EvolveGradeInfo _info = null;
		if (_allyMoninfo != null) {
			_info = EvolveData.GetGradeinfo(_allyMoninfo.Class, _allyMoninfo.Grade);
		}
		else if (_hero != null) {
			_info = EvolveData.GetGradeinfo(_hero.Status.CLASS, _hero.Status.GRADE);
		}
		
		// Compares the shown price, discounted during an "Evolve" hot time, with gold.
		int price = _info.Price;
		HotTimeData hotTimeData = ServerValueListData.GetHotTimeData("Evolve");
		if (hotTimeData != null) {
			// Example: a price of 1000 with hot-time Value 20 gives RoundToInt(1000 - 200) = 800.
			price = Mathf.RoundToInt(price - (price * (hotTimeData.Value / 100.0f)));
		}
		// A gold shortfall only shows a message, and no request is sent.
		if (price > PlayerHeros.Gold) {
			popMsgBox.Pop(LocalizeManager.Translate("골드가 부족합니다."), popMsgBox.MT_OK_CANCEL, null, null);
			return;
		}
		
		if (_allyMoninfo != null) {
			ClientNet.webServer.REQ_AllyEvolve(_allyMoninfo.UID, "Gold",0, On_Recv);
		}
		else if (_hero != null) {
			ClientNet.webServer.REQ_AllyEvolve(string.Empty, "Gold",0, On_Recv);
		}
	}
	
	/// <summary>
	/// Static flag: false from Awake of the current popup until its Start runs.
	/// </summary>
	public static bool InitData = false;
	/// <summary>
	/// Handles both payment paths, but only for rcode 0. The grade info is looked up before this
	/// reply updates the grade, so it describes the cost just paid.
	/// </summary>
	public void On_Recv(int rcode, JSONObject data) {
		if (rcode == 0) {
			EvolveGradeInfo _info = null;
			if (_allyMoninfo != null) {
				_info = EvolveData.GetGradeinfo(_allyMoninfo.Class, _allyMoninfo.Grade);
			}
			else if (_hero != null) {
				_info = EvolveData.GetGradeinfo(_hero.Status.CLASS, _hero.Status.GRADE);
			}
			
			
			// A "gold" field marks the gold path: the client applies the new balance and removes
			// the listed materials and core itself, skipping materials with no MaterialData entry
			// as setMaterial does.
			if (data.HasField("gold")) {
				
				int gold = (int)data["gold"].n;
				
				PlayerHeros.Gold = gold;
				

				for(int i=0;i<_info.MaterialList.Count;i++)
				{
					var mate = _info.MaterialList[i];

					var mateinfo = MaterialData.GetData(mate.Id);
					
					if(mateinfo == null)
						continue;
					
					PlayerInventory.RemoveMaterialItemByID(mate.Id,mate.Count);
				}
				
				// The core item id is the monster id plus "Core" for allies and "LeaderCore" for
				// the hero, matching setMaterial and isEvolutionable.
				if (_info.CoreCount > 0) {
					if (_allyMoninfo != null) {
						PlayerInventory.RemoveMaterialItemByID(_allyMoninfo.Id + "Core", _info.CoreCount);
					}
					else if (_hero != null) {
						PlayerInventory.RemoveMaterialItemByID("LeaderCore", _info.CoreCount);
					}
				}
				
			}
			else if (data.HasField("crystal")) {
				// A "crystal" field marks the instant path: only the balance is replaced, and no
				// materials are removed.
				int crystal = (int)data["crystal"].n;				
				int buyAmount = crystal - PlayerHeros.Crystal;
				PlayerHeros.Crystal = crystal;
			}
			
			if (_allyMoninfo != null && data.HasField("monster")) {
				// Refetches the ally by UID, overwrites it from the reply's "monster" object, then
				// recomputes its stats and equipment stats.
				JSONObject mon = data["monster"];

				_allyMoninfo = PlayerAllyMonList.GetMon(_allyMoninfo.UID,false);
				_allyMoninfo = PlayerHeros.JsonToAllyMonster(mon, _allyMoninfo);
				_allyMoninfo.UpdateStat();
				_allyMoninfo.Actor.CalcEquipedStat();					
			}
			else if (_hero != null && data.HasField("char_info")) {
				JSONObject info = data["char_info"];

				// Only fields present in "char_info" are copied onto the hero; missing ones keep
				// their old values.
				if (info.HasField("attack")) {
					_hero.Stat.ATK = (int)info["attack"].n;
				}
				if (info.HasField("defence")) {
					_hero.Stat.DEF = (int)info["defence"].n;
				}
				if (info.HasField("hp")) {
					_hero.Stat.HP = (int)info["hp"].n;
				}
				if (info.HasField("evade")) {
					_hero.Stat.EVADE = (int)info["evade"].n;
				}
				if (info.HasField("cri")) {
					_hero.Stat.CRI = (int)info["cri"].n;
				}
				if (info.HasField("cri_dmg")) {
					_hero.Stat.CRIDG = (int)info["cri_dmg"].n;
				}
				
				if (info.HasField("grade")) {
					_hero.Status.GRADE = (int)info["grade"].n;
				}
				
				if (info.HasField("battle_point")) {
					_hero.Status.BattlePoint = (int)info["battle_point"].n;
				}
				
				_hero.CalcEquipedStat();
			}
			
			WaitPrgs.show(false, false);
		
			// One effect goes on the current-grade icon and every material icon, and a second
			// effect goes on the next-grade icon.
			var effObj = (GameObject)Resources.Load("Prefabs/_Effects/Ef_UI07", typeof(GameObject));
			UI_Utill.setRenderQ(effObj, 4000);
			NGUITools.AddChild(_charIcon1.gameObject , effObj);
			
			foreach(var item in _itemList) {
				NGUITools.AddChild(item.gameObject , effObj);
			}
			
			effObj = (GameObject)Resources.Load("Prefabs/_Effects/Ef_UI08", typeof(GameObject));
			UI_Utill.setRenderQ(effObj, 4000);
			NGUITools.AddChild(_charIcon2.gameObject , effObj);

			// The gacha presentation starts three seconds later so these effects play first; its
			// end callback OnGachaEffectEnd closes this popup.
			DelayedCall.delayCall(gameObject, 3f, delegate() {
				WaitPrgs.hide();
				
				if (_allyMoninfo != null) {
					GachaEffect.pop(_allyMoninfo.GetStaticInfo().Id, _allyMoninfo.Grade, OnGachaEffectEnd);
				}
				else if (_hero != null) {
					GachaEffect.popHero(_hero, true, OnGachaEffectEnd);
				}
			});
			
			MonoSingleton<RedDotMgr>.instance.UpdateRedDot(null);
			AudioLive.PlayClip("UI_Evole", true);
		}
	}
	

	public void OnClickClose() {
		// Destroying the object triggers OnDestroy, which drops the back-key subscription and
		// clears g_Inst.
		NGUITools.Destroy(gameObject);
	}
	
	public void setAllyInfo(AllyMonster allyMon) {
		// Fills the left side with the ally's current grade and name and the price label with the
		// hot-time-adjusted price, then the right side and the material grid.
		EvolveGradeInfo _info = EvolveData.GetGradeinfo(allyMon.Class, allyMon.Grade);
		init();
		
		MonsterAllyInfo data = MonsterAllyData.GetData(allyMon.Id);
		_allyMoninfo = allyMon;
		_charIcon1.SetAllyData(allyMon, null, string.Empty);
		_charIcon1.setGrade(_allyMoninfo.Actor.Status.GRADE);
		_labelName1.text = data.Name;
		_labelLevelCost1.text = string.Empty;
		int price = _info.Price;
		HotTimeData hotTimeData = ServerValueListData.GetHotTimeData("Evolve");
		if (hotTimeData != null) {
			price = Mathf.RoundToInt(price - (price * (hotTimeData.Value / 100.0f)));
		}
		
		_labelPrice.text = price.ToString();
		setAllyInfo2();

		setMaterial();
	}
	
	private void setAllyInfo2() {
		_charIcon2.SetAllyData(_allyMoninfo, null, string.Empty);
		// The right icon shows the same ally one grade higher, with the stats from the check reply
		// attached.
		_charIcon2.setGrade(_allyMoninfo.Actor.Status.GRADE+1);
		_charIcon2._statData = _recvData;
		_labelName2.text = _allyMoninfo.Name;
		_labelLevelCost2.text = string.Empty;
	}
	
	// 진화
	public void setHeroInfo(CHero hero) {
		// Same layout as setAllyInfo, but the name comes from the hero's status and the icons are
		// set through SetActor.
		EvolveGradeInfo _info = EvolveData.GetGradeinfo(hero.Status.CLASS, hero.Status.GRADE);
		init();
		
		_hero = hero;
		_charIcon1.SetActor(_hero, null, string.Empty);
		_charIcon1.setGrade(_hero.Status.GRADE);
		_labelName1.text = _hero.Status.NAME;
		_labelLevelCost1.text = string.Empty;
		int price = _info.Price;
		HotTimeData hotTimeData = ServerValueListData.GetHotTimeData("Evolve");
		if (hotTimeData != null) {
			price = Mathf.RoundToInt(price - (price * (hotTimeData.Value / 100.0f)));
		}
		
		_labelPrice.text = price.ToString();
		setHeroInfo2();

		setMaterial();
	}
	
	private void setHeroInfo2() {
		_charIcon2.SetActor(_hero, null, string.Empty);
		// The right icon shows the hero one grade higher, with the stats from the check reply
		// attached.
		_charIcon2.setGrade(_hero.Status.GRADE+1);
		_charIcon2._statData = _recvData;
		_labelName2.text = _hero.Status.NAME;
		_labelLevelCost2.text = string.Empty;
	}
	
	/// <summary>
	/// Static check for red dots and buttons: needs a grade entry, all listed materials, the core
	/// when CoreCount &gt; 0, and the shown gold price.
	/// </summary>
	public static bool isEvolutionable(CActor actor) {
		EvolveGradeInfo _info = null;
		_info = EvolveData.GetGradeinfo(actor.Status.CLASS, actor.Status.GRADE);			

		if (_info == null) {
			return false;
		}
		
		MaterialInfo matinfo = null;

		// Unlike setMaterial, this ignores the tutorial, so inventory counts always decide; a
		// missing inventory item counts as zero.
		for(int i=0;i<_info.MaterialList.Count;i++)
		{
			var mate = _info.MaterialList[i];
			
			matinfo = MaterialData.GetData(mate.Id);
			
			if(matinfo == null)
				continue;
			
			int itemhaveCount = 0;
			
			var item = PlayerInventory.GetItemByID(mate.Id) as MaterialItem;
			
			if(item != null)
				itemhaveCount = item.Count;
			
			if(itemhaveCount < mate.Count)
			{
				return false;
			}
		}
		
		if (_info.CoreCount > 0) {
			if (actor is CHero) {
				matinfo = MaterialData.GetData("LeaderCore");
			}
			else {
				matinfo = MaterialData.GetData(actor.Status.ID + "Core");
			}
			
			// A core with no MaterialData entry makes the actor ineligible, whereas listed
			// materials without an entry are skipped.
			if (matinfo == null) {
				return false;
			}	
			
			int itemhaveCount = 0;
			
			var item = PlayerInventory.GetItemByID(matinfo.Id) as MaterialItem;
			
			if (item != null)
				itemhaveCount = item.Count;
			
			if (itemhaveCount < _info.CoreCount) {
				return false;
			}
			
		}
		
		// Example: a price of 500 with hot-time Value 10 gives RoundToInt(450) = 450, which is
		// then compared with current gold.
		int price = _info.Price;
		HotTimeData hotTimeData = ServerValueListData.GetHotTimeData("Evolve");
		if (hotTimeData != null)
			price = Mathf.RoundToInt(price - (price * (hotTimeData.Value / 100.0f)));
		if (price > PlayerHeros.Gold) {
			return false;
		}
		
		return true;
	}

	public void setMaterial() {		
		// In the monster-training tutorial owned counts are taken as equal to the required counts,
		// so nothing shows as short and _isOK stays unchanged.
		bool isTuto = TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_MonsterTrain);

		EvolveGradeInfo _info = null;
		if (_allyMoninfo != null) {
			_info = EvolveData.GetGradeinfo(_allyMoninfo.Class, _allyMoninfo.Grade);
		} 
		else if (_hero != null) {
			_info = EvolveData.GetGradeinfo(_hero.Status.CLASS, _hero.Status.GRADE);
		}
	
		GameObject go = null;
		Vector3 tmpV = Vector3.zero;


		MaterialInfo matinfo = null;
		
		for(int i=0;i<_info.MaterialList.Count;i++)
		{
			// Materials beyond the fifth get neither an icon nor a label.
			if (i < _needItemsLabel.Length) {
				var mate = _info.MaterialList[i];
				
				matinfo = MaterialData.GetData(mate.Id);
				
				// Materials with no MaterialData entry get no icon, and label i stays hidden.
				if(matinfo == null)
					continue;
				
				// Each icon is a half-scale copy of the inventory item prefab parented to the
				// grid.
				go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
				
				go = NGUITools.AddChild(_itemGrid.gameObject, go);
				
				tmpV = go.transform.localScale;
				tmpV.x = 0.5f;
				tmpV.y = 0.5f;
				go.transform.localScale = tmpV;
				
				InvenItemInfo itemInfo = go.GetComponent<InvenItemInfo>();
				itemInfo.SetData(matinfo, 1, gameObject, "icon");
				_itemList.Add(itemInfo);
				
				_needItemsLabel[i].gameObject.SetActive(true);
				
				int itemhaveCount = 0;
				
				if(isTuto){
					itemhaveCount = mate.Count;
				}
				else{
					var item = PlayerInventory.GetItemByID(mate.Id) as MaterialItem;
					
					if(item != null)
						itemhaveCount = item.Count;					
				}
				
				if(itemhaveCount < mate.Count)
				{
					_isOK = false;
					
					_needItemsLabel[i].color = Color.red;

				}
				else
					_needItemsLabel[i].color = Color.white;
				
				// Label text reads owned/required, for example "2/3" in red when one item short.
				_needItemsLabel[i].text = itemhaveCount.ToString() + "/" + mate.Count.ToString();
				
			}
		}
		
		if (_info.CoreCount > 0) {
			go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
			
			go = NGUITools.AddChild(_itemGrid.gameObject, go);
			
			tmpV = go.transform.localScale;
			tmpV.x = 0.5f;
			tmpV.y = 0.5f;
			go.transform.localScale = tmpV;
			
			InvenItemInfo itemInfo = go.GetComponent<InvenItemInfo>();
			
			if (_allyMoninfo != null) {
				matinfo = MaterialData.GetData(_allyMoninfo.Id + "Core");
				itemInfo.SetData(matinfo, 1, gameObject, "icon");
			}
			else if (_hero != null) {
				matinfo = MaterialData.GetData("LeaderCore");
				itemInfo.SetData(matinfo, 1, gameObject, "icon");
			}
			_itemList.Add(itemInfo);
			
			// The core label index follows the icon count; with 5 materials shown no label is left
			// in the 5-label array, so the core count is then not labelled.
			int coreLabel = _itemList.Count - 1;
			if (coreLabel < _needItemsLabel.Length)
				_needItemsLabel[coreLabel].gameObject.SetActive(true);
			
			int itemhaveCount = 0;
			
			if(isTuto){
				itemhaveCount = _info.CoreCount;
			}
			else{
				var item = PlayerInventory.GetItemByID(matinfo.Id) as MaterialItem;
				
				if (item != null)
					itemhaveCount = item.Count;
			}
			
			if (itemhaveCount < _info.CoreCount) {
				_isOK = false;
				if (coreLabel < _needItemsLabel.Length)
					_needItemsLabel[coreLabel].color = Color.red;
			}
			else if (coreLabel < _needItemsLabel.Length)
				_needItemsLabel[coreLabel].color = Color.white;
			
			if (coreLabel < _needItemsLabel.Length)
				_needItemsLabel[coreLabel].text = itemhaveCount.ToString() + "/" + _info.CoreCount.ToString();
		}

		
		// Lays out the newly added icons in the grid.
		_itemGrid.Reposition();
	}

	/// <summary>
	/// Starts true and is only set false, by setMaterial.
	/// </summary>
	public bool _isOK = true;
	
	public void CleanData()
	{		
	}
	
	////////////////////////////////
	// 몬스터 재공단 (static 인스턴스로....
	public static PopAllyMonEvolution g_Inst;
}
