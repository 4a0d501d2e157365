/*
 * Drives one NGUI slot that shows a hero, ally monster or enemy monster: its icon or face texture,
 * grade stars, attribute frame, level label and state overlays such as dimmed, checked, selected
 * and cost-disabled. Callers fill the slot through SetActor, SetAllyData, SetMonsterData,
 * SetEnemyData or one of the SetData overloads, which store the data and the owner object and
 * refresh the visuals. Those stored fields later decide what onClick and onLongClick do. When a
 * hero requested by id is not yet loaded, SetData queues the slot in a static per-id list so that
 * one server load fills every slot waiting on that id. In Crusade parties setCruStat shows an HP
 * bar and dims slots whose HP is zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InvenCharacter : MonoBehaviour {

	public UISprite 		_itemIcon;
	public UISprite 		_itemBg;
	public UISprite			_checkImg;
	public UILabel			_ComposeLabel;
	[HideInInspector]
	public int				_grade;
	
	public UISprite			_dimmedImg;
	public UISprite			_sprSelected;
	public UISprite			_cantEquiped;
	public UISprite			_sprGrade;
	public UILabel			_labelTop;
	public UILabel			_labelNew;
	public UISlider			_sldHP;
	
	public UITexture		_faceTxtr;

	[HideInInspector]
	public AllyMonster		_allyActor;
	[HideInInspector]
	public CActor			_actor;
	[HideInInspector]
	public MonsterAllyInfo	_monAllyInfo;
	[HideInInspector]
	public MonsterEnemyInfo	_monEnemyInfo;
 	
	[HideInInspector]
	public GameObject		_owner;
	[HideInInspector]
	public string			_subType;				

	/// <summary>
	/// When false, onClick ignores every click.
	/// </summary>
	public bool 			_sendMsg = true;			
	[HideInInspector]
	public JSONObject 		_statData = null;
	private CActor member;
	private int nI;
	/// <summary>
	/// Callback kept while the hero load started in SetData is pending; it is cleared after it
	/// runs, on success or failure.
	/// </summary>
	private Action<CActor> onRecvCallback;
	private string _char_id;
	/// <summary>
	/// Shared by all instances: maps a char id to the slots waiting on one pending
	/// CreateHeroFromServer call, so each id is requested only once at a time.
	/// </summary>
	private static Dictionary<string, List<InvenCharacter>> _waitingUserIcon = new Dictionary<string, List<InvenCharacter>>();
	
	void Start () {
	
	}
	
	/// <summary>
	/// Showing restores the icon, background and grade sprite and refreshes the HP bar. Hiding
	/// deactivates every child object, so a later Show(true) brings back only those three plus the
	/// HP bar.
	/// </summary>
	public void Show(bool active) {
		if (active) {
			_itemIcon.gameObject.SetActive (true);
			_itemBg.gameObject.SetActive (true);
			_sprGrade.gameObject.SetActive (true);
			
			setCruStat(true);
		} else {
			//진행상태 숨김
			setCruStat(false);
			
			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).gameObject.SetActive(false);
			}
		}

	}
	
	public void onLongClick() {
		
		// Enemy data takes priority: a slot holding an enemy opens the enemy popup with _statData
		// even if _actor or _monAllyInfo is also set.
		if(_monEnemyInfo != null){
			InstantEnemyMonInfo.pop (this, _subType, _statData);
			return;
		}
		
		if (_actor != null) {
			InstantCharInfo.pop(this, _subType);
		} else if (_monAllyInfo != null) {
			InstantCharInfo.pop(this, _subType);			
		}
		
	}
	
	public void onUnClick() {
		// Both popup kinds are hidden, so the caller need not know which one onLongClick opened.
		InstantCharInfo.hide ();
		InstantEnemyMonInfo.hide ();
	}

	//CheckColider 확인용.
	public void onClick() {		
		
		if (_sendMsg == false) return;
		// The dimmed check on the next line runs only in Crusade parties, so a dimmed slot (a dead
		// member) blocks clicks there but not in other party types.
		if(PopParty.CurPartyType == PopParty.PartyType.Crusade)
		if(isDimmed()) return;

		if(_subType == "icon") {			
		} else if(_subType == "friendSlot") {
			PartyFriendSlot p = _owner.GetComponent<PartyFriendSlot>();
			p.onClick();			
		}
		
		
		/////////////////////////////////
		else if( _owner && _owner.GetComponent<AllyList>() != null ) {			
			AllyList p = _owner.GetComponent<AllyList>();
			p.OnClickInven(this);
		} else if( _owner && _owner.GetComponent<CharList>() != null ) {
			CharList p = _owner.GetComponent<CharList>();
			p.OnClickInven(this);
		} else if( _owner && _owner.GetComponent<PopBook3>() != null ) {
			PopBook3 p = _owner.GetComponent<PopBook3>();
			p.OnClickMonster(this);
		} else if( _owner && _owner.GetComponent<PopCompSlot>() != null ) {
			PopCompSlot p = _owner.GetComponent<PopCompSlot>();
			p.OnClickInven(this);
		}
				
	}
	
	public void setCruStat(bool active) {
		// Without an actor (monster-only data) or without a slider there is no HP to show, so the
		// bar is hidden.
		if (_actor == null || _sldHP == null) {
			if (_sldHP != null)
				_sldHP.gameObject.SetActive(false);
			return;
		}
		
		//크루세이드일 경우 사용.
		if(PopParty.CurPartyType == PopParty.PartyType.Crusade) {
		
			_sldHP.gameObject.SetActive (active);
			
			if(active) {			
				// Cru_HP_Prgs becomes the slider value. At zero or below the slot is dimmed and
				// unchecked, so a dead member cannot stay picked and onClick ignores it. Any value
				// above zero clears the dimmed overlay.
				_sldHP.value = _actor.Cru_HP_Prgs;
				
				//죽었을 경우 dimmed 처리
				if(_sldHP.value <= 0) {
					setDimmed(true);
					setCheck(false);
				}
				else
					setDimmed(false);
			}
		}
		else {
			if (_sldHP != null) {
				_sldHP.gameObject.SetActive(false);
			}
		}
	}

	public void setNewMark(bool isNew) {
		if (_labelNew == null) return;
		
		_labelNew.gameObject.SetActive (isNew);
	}
	
	/// <summary>
	/// Turns off the level label, icon, face texture and HP bar. The grade is stored as 1 but its
	/// sprite is hidden anyway. The stored data fields are left as they are.
	/// </summary>
	public void setEmpty() {	
		setGrade (1);
		if (_labelTop != null) {	
			_labelTop.gameObject.SetActive (false);
		}
		if (_itemIcon != null){			
			_itemIcon.gameObject.SetActive (false);
		}
		
		if (_sprGrade != null) {
			_sprGrade.gameObject.SetActive (false);
		}
		
		if (_faceTxtr != null)  {
			_faceTxtr.gameObject.SetActive (false);
		}
		
		setCruStat(false);
		
	}
	
	public void setSelected(bool isSelected) {

		if (_sprSelected == null) return;
				
		if (isSelected) {

			_sprSelected.gameObject.SetActive (true);
			
		} else {
			
			_sprSelected.gameObject.SetActive (false);
		}	
	}
	
	public void setCompose(bool isCompose) {
				
		if (_ComposeLabel == null) return;

		if (isCompose) {

			NGUITools.SetActive(_ComposeLabel.gameObject, true);
			
		} else {
			
			NGUITools.SetActive(_ComposeLabel.gameObject, false);
			
		}	
	}
	
	public bool isCompose() {
		return NGUITools.GetActive(_ComposeLabel);
	}
	
	//최대 레벨이면 합성대상에서 다박아지.
	public bool isMaxLv() {
		// Needs _actor to be set. Returns true once LV has reached or passed MaxLV; for example,
		// LV 30 with MaxLV 30 gives true.
		if(_actor.Status.LV < _actor.Status.MaxLV)
			return false;
		else
			return true;
	}
	
	public void setDimmed(bool isDimmed) {
		NGUITools.SetActive(_dimmedImg.gameObject, isDimmed);
	}
	
	public bool isDimmed() {
		// Reads activeSelf, so the answer ignores whether a parent object is hidden.
		return _dimmedImg.gameObject.activeSelf;
	}
	
	public void setCheck(bool isCheck) {
		NGUITools.SetActive(_checkImg.gameObject, isCheck);
	}
	
	public bool isChecked() {
		return NGUITools.GetActive(_checkImg);
	}
	
	public void setTopString(string str, Color color) {
		if (_labelTop == null) return;
		setTopString(str);
		
		// The color is applied even when str is null or empty, because the early return inside
		// setTopString only skips the text.
		_labelTop.color = color;
	}
	
	public string getTopString() {
		return _labelTop.text;
	}
	
	public void setTopString(string str) {
		
		if (_labelTop == null) return;
		
		// Null or empty text returns early, so the previous text and its visibility stay. Hiding
		// the label is done elsewhere, by setEmpty or the Set* methods.
		if(string.IsNullOrEmpty(str))
			return;
		
		_labelTop.text = str;
		
		if (str.Length == 0)
			_labelTop.gameObject.SetActive (false);
		else
			_labelTop.gameObject.SetActive (true);	
	}
	

	/// <summary>
	/// Fills the slot from static ally info alone: grade stars, attribute frame and an icon from
	/// the iconMonster atlas. The face texture is hidden because only heroes use it.
	/// </summary>
	public void SetMonsterAllyInfo (MonsterAllyInfo monInfo , GameObject owner , string subType = "") {
		
		if (_labelTop != null) {
			_labelTop.gameObject.SetActive (false);
		}
		
		_monAllyInfo = monInfo;
		_owner = owner;
		_subType = subType;
		
		if (_faceTxtr)
			_faceTxtr.gameObject.SetActive (false);
		
		_itemIcon.gameObject.SetActive (true);
		
		setCruStat(true);
		
		
		setGrade (monInfo.Grade);
		seFrame (monInfo.Attr);
		UI_Utill.setTexture (_itemIcon, "iconMonster", monInfo.Icon, true);
	}
	
	/// <summary>
	/// Unlike the ally version, this leaves the grade sprite as it was and sets only the frame and
	/// the icon.
	/// </summary>
	public void SetMonsterEnemyInfo(MonsterEnemyInfo monInfo, GameObject owner, string subType = "") {
		
		if (_labelTop != null) {
			_labelTop.gameObject.SetActive (false);
		}
		
		_monEnemyInfo = monInfo;
		_owner = owner;
		_subType = subType;
		
		if (_faceTxtr)
			_faceTxtr.gameObject.SetActive (false);
		
		_itemIcon.gameObject.SetActive (true);		
		
		seFrame (monInfo.Attr);
		
		setCruStat(true);
		
		UI_Utill.setTexture (_itemIcon, "iconMonster", monInfo.Icon, true);
	}
	
	/// <summary>
	/// A null actor keeps the previously stored _allyActor, so calling again with null refreshes
	/// the same ally. With no ally at all, the method only hides the top label. Otherwise the
	/// static info is stored and the work passes to SetActor.
	/// </summary>
	public void SetAllyData(AllyMonster actor, GameObject owner, string subType = "") {
		
		if (_labelTop != null) {
			_labelTop.gameObject.SetActive (false);
		}
		
		if (actor != null) {
			_allyActor = actor;
		}
		
		if (_allyActor == null) {
			return;
		}
		
		_monAllyInfo = _allyActor.GetStaticInfo();
		
		SetActor (_allyActor.GetActor(), owner, subType);
		
		// SetActor has already written the level into the top label; the "book" subtype then
		// replaces that text with "CP ".
		if (subType == "book")
			setTopString ("CP ");
	}
		
	/// <summary>
	/// Heroes get a face texture through a callback and hide the item icon. Other actors get an
	/// icon from MonsterAllyData by status ID, plus the new mark when their CHARID is in the new
	/// monster list. Both paths set grade and frame, and a level above zero is shown in the top
	/// label.
	/// </summary>
	public void SetActor(CActor actor, GameObject owner, string subType = "") {
		
		setNewMark (false);
		_owner = owner;
		_actor = actor;
		_subType = subType;
			
		_itemIcon.gameObject.SetActive (true);
			
		if (_labelTop != null) {
			_labelTop.gameObject.SetActive (false);
		}
			
		setCruStat(true);
			
		if(actor is CHero) {
			CHero hero = actor as CHero;
			// The hero's active state is saved here and restored at the end, so filling the slot
			// leaves the hero object as it found it.
			bool orgActiveState = hero.gameObject.activeSelf;
			
			if (_faceTxtr)
				hero.GetFaceTexture((Texture2D tex) => {
					// The callback may run later, so the face is turned on only once the texture
					// arrives.
					_faceTxtr.gameObject.SetActive (true);
					_faceTxtr.mainTexture = tex;
			});
			
			// A hero with no attribute but with a leader skill takes that skill's attribute,
			// written back into its status, so seFrame has an attribute to pick a frame from.
			if(String.IsNullOrEmpty (actor.Status.ATTR) == true && !actor.Status.LeaderSkillId.IsNullOrEmpty()){
				LeaderSkillInfo info = LeaderSkillData.GetData(actor.Status.LeaderSkillId);
				actor.Status.ATTR = info.Attr;	
			}
						
			NGUITools.SetActive(_itemIcon.gameObject, false);
			
			setGrade (actor.Status.GRADE);
			seFrame (actor.Status.ATTR);

			hero.SetActive(orgActiveState);
		}
		else {
			if (_faceTxtr)
				_faceTxtr.gameObject.SetActive (false);
				
			MonsterAllyInfo info = MonsterAllyData.GetData (_actor.Status.ID);
			UI_Utill.setTexture (_itemIcon, "", info.Icon, true);
	
			setGrade (actor.Status.GRADE);
			seFrame (actor.Status.ATTR);	
		
			if (PlayerAllyMonList.NewMonsterIdList.Contains (_actor.Status.CHARID)) {
				setNewMark (true);
			}
		}
		
		if (actor.Status.LV > 0)
			setTopString (actor.Status.LV.ToString());
			
	}
	
	/// <summary>
	/// Tries the id as an ally monster first, then as an enemy. Returns whichever info was found,
	/// or empties the slot and returns null when the id is empty or matches neither.
	/// </summary>
	public object SetMonsterData(string monsterId, GameObject owner = null, string subType = "") {
		if (monsterId.IsNullOrEmpty()) {
			setEmpty();
			return null;
		}
		
		setCruStat(true);
		
		_monAllyInfo = MonsterAllyData.GetData(monsterId);  
		
		if( _monAllyInfo != null ) {
			SetMonsterAllyInfo( _monAllyInfo, owner, subType);
			return _monAllyInfo;
		} 
		
		_monEnemyInfo = MonsterEnemyData.GetData(monsterId);
		
		if( _monEnemyInfo != null ) {
			SetMonsterEnemyInfo( _monEnemyInfo, owner, subType);
			return _monEnemyInfo;
		}  		
		
		//못찾으면 그냥 빔
		setEmpty();
		return null;
	}
	
	public MonsterEnemyInfo SetEnemyData(string monsterId, GameObject owner = null, string subType = "") {
		if (monsterId.IsNullOrEmpty()) {
			setEmpty();
			return null;
		}
		
		setCruStat(true);
		
		_monEnemyInfo = MonsterEnemyData.GetData(monsterId);
		
		if( _monEnemyInfo != null ) {
			SetMonsterEnemyInfo( _monEnemyInfo, owner, subType);
			return _monEnemyInfo;
		}
		
		//못찾으면 그냥 빔
		setEmpty();
		return null;
	}

	public void setGrade(int lv) {
			
		_grade = lv;
		
		if (_sprGrade != null) {
			if (lv <= 0) {
				_sprGrade.gameObject.SetActive (false);
			} else {
				_sprGrade.gameObject.SetActive (true);
				// The star sprite is picked by name; for example, grade 3 gives "star03". A grade
				// of zero or below hides the sprite.
				_sprGrade.spriteName = "star0"+lv;
			}
		}		
	}
	
	public void seFrame(string attr) {
		// Maps the attribute to a frame sprite name and applies it both to this object's sprite in
		// invenAtlas and to the button's normalSprite, so the button's normal state shows the same
		// frame.
		string atlas_name = UI_Utill.getAttrTextureName (attr, "frame");
		UISprite sp = GetComponent<UISprite>();
		
		UI_Utill.setTexture (sp, "invenAtlas", atlas_name, true);
		
		UIButton ui = GetComponent<UIButton>();
		ui.normalSprite = atlas_name;
		
	}
	

	public int getGrade() {
		// Reads from _allyActor rather than _grade, so it works only for slots filled through
		// SetAllyData.
		return _allyActor.Grade;
	}
	
	public void setCostDisable(bool isCheck) {
		NGUITools.SetActive(_cantEquiped.gameObject, isCheck);
	}
	
	public bool isCostDisable() {
		return NGUITools.GetActive(_cantEquiped);
	}
	
	#region SET ICON DATA
	/// <summary>
    /// 상대방 부대정보
    /// </summary>
    /// <param name="userInfo"></param>
	/// <param name="owner"></param>
	/// <param name="subType"></param>
	public void SetData(UserDefault userInfo, GameObject owner, string subType
						,Action<CActor> onRecv = null) {
		// Shows another user's hero. A hero that is already created is reused. Otherwise one is
		// built from userInfo through PlayerFriends.AddFriend, shown, passed to onRecv and then
		// registered as a temporary player under "defaultTemporary".
		_owner = owner;
		
		_actor = PlayerHeros.FindCreated(userInfo.CharId);
		
		if (_actor != null) {
			SetActor (_actor, owner, subType);
			
			if(onRecv != null)
				onRecv(_actor);
		}
		else{
			_actor = PlayerFriends.AddFriend(userInfo, false);
			
			SetActor (_actor, owner, subType);
			
			if(onRecv != null)
				onRecv(_actor);

			TemporaryPlayerMgr.AddTmpPlayer(_actor, "defaultTemporary");
		}
	}
	
	/// <summary>
    /// 내부정보 모두 사용.
    /// </summary>
    /// <param name="char_id"></param>
    /// <param name="owner"></param>
    /// <param name="subType"></param>
    public void SetData(string char_id, GameObject owner, string subType
						,Action<CActor> onRecv = null) {
		
		// An empty id leaves the slot untouched, and onRecv is never called.
		if (String.IsNullOrEmpty(char_id)) return;
		
		 _char_id = char_id;
		 _owner = owner;
		 
		 // The player's own hero is matched first, then any hero already created; either one is
		 // shown at once and onRecv runs synchronously.
		 if (char_id == PlayerHeros.Player.Status.CHARID)
			_actor = PlayerHeros.Player;
		else
			_actor = PlayerHeros.FindCreated(char_id);
		
		if (_actor != null) {
			SetActor (_actor, owner, subType);
			
			if(onRecv != null)
				onRecv(_actor);
		}
		else {
			// The callback and subtype are stored on this slot because the shared load callback
			// reads them back from each waiting slot.
			onRecvCallback = onRecv;
			_subType = subType;
			if (!_waitingUserIcon.ContainsKey(char_id)) {
				_waitingUserIcon[char_id] = new List<InvenCharacter>();
				_waitingUserIcon[char_id].Add(this);
				PlayerHeros.CreateHeroFromServer(char_id, (CActor actor) => {
					// On success every icon queued under that id is set up from the loaded actor,
					// its onRecvCallback is called and cleared, and the entry is dropped.
					if (actor != null) {
						_actor = actor;
						
						List<InvenCharacter> waiting = _waitingUserIcon[char_id];
						_waitingUserIcon.Remove(char_id);
						for (int i = 0; i < waiting.Count; ++i) {
							waiting[i]._actor = actor;
							waiting[i].SetActor (actor, waiting[i]._owner, waiting[i]._subType);
						}
						// Every waiting slot is set up before any callback runs, and the loaded
						// hero object is deactivated in between, so callbacks see finished slots
						// and an inactive hero.
						_actor.SetActive(false);
						for (int i = 0; i < waiting.Count; ++i) {
							if (waiting[i].onRecvCallback != null)
								waiting[i].onRecvCallback(actor);
							
							waiting[i].onRecvCallback = null;
						}
					} else {
						// On failure each waiting callback receives null and the entry is removed;
						// the slots keep whatever they showed before.
						List<InvenCharacter> list = _waitingUserIcon[_char_id];
						for (int i = 0; i < list.Count; ++i) {
							if (list[i].onRecvCallback != null)
								list[i].onRecvCallback(null);
							
							list[i].onRecvCallback = null;
						}
						
						_waitingUserIcon.Remove(_char_id);
					}
				});
			} else {
				// Later icons for the same id join the list of the load already running.
				_waitingUserIcon[char_id].Add(this);
			}
		}		
	}
	#endregion
	
	
	#region REDDOT
	public void RemoveRedDot(string typeID) {
		// Red dots are attached to this slot's GameObject and keyed by typeID through RedDotMgr.
		RedDotMgr.RemoveRedDot(gameObject, typeID);
	}
	
	public RedDot AddRedDot(string typeID, bool active, bool upMark = false) {
		return RedDotMgr.AddRedDot(gameObject, typeID, active, upMark);
	}
	#endregion

}
