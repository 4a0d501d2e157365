/*
 * Represents one party position: either the member in it, with name, class, grade, level, skill
 * and a crown for the player, or an empty or locked state. SetActorData fills the slot and moves
 * the actor's model to the scene marker named after _userIndex under "Unitparty". A short click
 * opens the ally picker with a camera animation when the slot is empty, when it holds the player
 * in the Worldmap scene, or when no PopAllyParty is open. Otherwise the click removes the member,
 * and On_DelMemberToParty updates PopParty, AllyList and FriendList.
 */
using UnityEngine;

public class Party_Panel : MonoBehaviour 
{
	public UIButton 		_btnNonChar;
	public UIButton 		_btnCanSelect;
	public GameObject 		_actorInfo;
	public UISprite			_attributeIcon;
	public UILabel			_labelName;
	public UILabel			_labelLevel;
	public UILabel			_labelType;
	
	public UISprite			_sprGrade;
    public UISprite         _sprCantSelect;
	public UISprite			_sprBG;
	public UISprite			_sprCrown;
    public UISprite         _sprFormationBG;
    public UILabel          _labelFormation;

	public BtnSkillSlot		_btnActiveSkill;
	public BtnSkillSlot		_btnLeaderSkill;

	[HideInInspector]
	public CActor 		_actor;
	[HideInInspector]
	public int    		_userIndex;

	[HideInInspector]
    public GameObject   _owner;

	// Use this for initialization
	void Start () 
    {
		_btnLeaderSkill.gameObject.SetActive(false);
	}
	
	void OnDestroy () 
    {
	}
	
	public void OnShortClick()
	{
		TELSAVAN.Log("Party_Panel OnShortClick");

        // 동료가 없을 시 강제 등록 처리 
        if (_actor == null) 
        {
            OnClickAddCharacter();
            return;
        }
		
        // 월드맵에서 자신 캐릭터는 강제 등록 처리
		if (Application.loadedLevelName == "Worldmap" && _actor == PlayerHeros.Player)
        {
			OnClickAddCharacter();
			return;
		}

		PopAllyParty popAllyParty = UI_Utill.GetComponentFromRoot<PopAllyParty>();
		if ( popAllyParty != null )  // 최초 메인화면 1회 진입 시 호출되며, 어드벤쳐 맵에서는 호출되지 않으니 박스 팝업을 띄우지 않도록 처리
		{
            CActor[] curMembers = PopParty.GetBattleMembers();
            if (_actor == PlayerHeros.Player) // first actor is player at new party
            {
                // In a dungeon party the player's own slot cannot be emptied, so the click is
                // ignored.
                if(PopParty.CurPartyType == PopParty.PartyType.Dungeon)
                {
                	return;
                }
            }

            WaitPrgs.show(false);
            // Removal calls the handler directly with code 0 and null data, so the wait indicator
            // shown above is hidden again at once.
            On_DelMemberToParty(0, null);
		}
        else
        {
            OnClickAddCharacter();
        }
	}

	private void popAlly()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/UI/Party/PopAllyParty");
		PopAllyParty PopUp = go.GetComponent<PopAllyParty>();
		PopUp.SetData();
	}	
	
	private void On_DelMemberToParty(int rcode, JSONObject data)
	{
        WaitPrgs.hide();
		if(rcode == 0)
		{  
			TELSAVAN.Log("몬스터삭제 OK");
            // The slot switches to the empty state: info and lock button hidden, add button shown.
            NGUITools.SetActive(_actorInfo.gameObject, false);
			NGUITools.SetActive(_btnCanSelect.gameObject, false);
			NGUITools.SetActive(_btnNonChar.gameObject, true);

			PopParty popParty = UI_Utill.GetComponentFromRoot<PopParty>();
            popParty.RemoveParty(_actor);
            popParty.UpdateLeaderSkillStat();

            AllyList allyList = UI_Utill.GetComponentFromRoot<AllyList>();
            if (allyList != null)
            {
                allyList.UpdateEquipedMark(false);
            }
            
            // When the removed member is a CHero, the FriendList selection is also cleared with a
            // null slot, so no friend stays highlighted.
            if (_actor is CHero)
            {
                FriendList friendList = UI_Utill.GetComponentFromRoot<FriendList>();
                if (friendList != null)
                {
                    friendList.SetSelected(null, false);
                }
            }
		}
        else
        {
            popMsgBox.Pop(LocalizeManager.Translate("파티에서 몬스터삭제를 실패했습니다."), "MT_OK", null, null);
        }
	}

    public void SetFormation(bool isFront)
    {
        if (isFront)
        {
            // NGUI color markup wraps the localized label; the front and back rows also get
            // different background sprites.
            _labelFormation.text = "[fffae7]" + LocalizeManager.Translate("전방") + "[-]";
            UI_Utill.setTexture(_sprFormationBG, string.Empty, "front_pink", true);
        }
        else
        {
            _labelFormation.text = "[763611]" + LocalizeManager.Translate("후방") + "[-]";
            UI_Utill.setTexture(_sprFormationBG, string.Empty, "back_blue", true);
        }
    }

	public void OnLongClick()
	{	
		TELSAVAN.Log("Party_Panel OnLongClick");
	}
	
	public void OnClickAddCharacter()
	{
		TELSAVAN.Log("Party_Panel OnClickAddCharacter");
		// The picker opens only when no PopAllyParty exists yet, so a second one is never stacked.
		PopAllyParty popAllyParty = UI_Utill.GetComponentFromRoot<PopAllyParty>();
		//AllyList 최초 팝업 예외처리
		if ( popAllyParty == null )
			PopParty.CameraAni(PopParty.CAM_ANI_TYPE.CAT_ALL, popAlly);
	}
	
	public void SetLock(string msg)
	{
		NGUITools.SetActive(_btnCanSelect.gameObject, true);
		NGUITools.SetActive(_btnNonChar.gameObject, false);
		NGUITools.SetActive(_actorInfo.gameObject, false);
		// The lock text goes to the child named "lblLockCondition" under the lock button.
		UILabel label = UI_Utill.findGameObjectRecursively(_btnCanSelect.gameObject, "lblLockCondition").GetComponent<UILabel>();
		label.text = msg;
	}
	
	public void SetNoChar(bool noChar)
	{
		NGUITools.SetActive(_btnNonChar.gameObject, noChar);
		NGUITools.SetActive(_actorInfo.gameObject, !noChar);
	}

	public void SetFriendBtn()
	{
        _btnNonChar.normalSprite = "btn_big+2";
	}
	
	public void SetActorData(CActor actor, GameObject owner)
    {
        if (owner != null)
            _owner = owner;

		// A null actor hides the previous member's model and shows the empty state.
		if (actor == null)
        {
            if(_actor != null)
                _actor.SetActive(false);

			_actor = null;
			SetNoChar(true);
			return;
		}

		_actor = actor;
		_actor.SetActive(true);
		_actor.ShowNickname(false);

		SetNoChar(false);
		NGUITools.SetActive(_btnNonChar.gameObject, false);
		
		_labelName.text = _actor.Status.NAME;
        UI_Utill.setTexture(_attributeIcon, string.Empty, UI_Utill.getClassIcon(_actor.Status.CLASS), true);
		
		// 캐릭터 정보 부분 표시 완료

        //team party 위치 이동
		GameObject kSceneRoot = GameObject.Find("Unitparty");
		if (kSceneRoot == null)
			TELSAVAN.LogError("kSceneRoot is null");
		
		
		// The marker is found by name: _userIndex 0 looks up "party_01", index 2 looks up
		// "party_03".
		Transform posObj = UI_Utill.findGameObjectRecursively(kSceneRoot, "party_0" + (_userIndex + 1)).transform;
        if (_actor.gameObject.activeSelf == false)
            _actor.gameObject.SetActive(true);

		_actor.gameObject.transform.rotation = posObj.rotation;
		// The model takes the marker's rotation at once and then moves to its position over 0.3 s.
		UI_Tweener.TweenPos(_actor.gameObject, 0.3f, posObj.position, null, UITweener.Method.EaseInOut);
		
		_sprGrade.gameObject.SetActive(true);
		// The grade picks a sprite by name, so grade 3 uses "star03".
		UI_Utill.setTexture(_sprGrade, null , "star0" + actor.Status.GRADE, true);

		_btnActiveSkill.SetSkill(actor.GetActionSkill(), string.Empty, actor);
		
		_labelType.text 	= UI_Utill.translateClass(_actor.Status.CLASS);
		_labelLevel.text    = "Lv." + actor.Status.LV;

		// Only the player gets the crown. Other members get the normal background, and the
		// player's background is left as it is.
		if( actor == PlayerHeros.Player )
		{
			_sprCrown.gameObject.SetActive(true);
		}
		else
		{
			_sprCrown.gameObject.SetActive(false);
            UI_Utill.setTexture(_sprBG, null, "bg_info_normal", true);
		}
	}
	
	/// <summary>
	/// true hides the add button, lock button and info alike. false shows the info when a member is
	/// set and the add button when none is.
	/// </summary>
	public void CantSelect(bool active)
	{
		if(active == true)
		{
			_btnNonChar.gameObject.SetActive(!active);
            _btnCanSelect.gameObject.SetActive(!active);
			
			_actorInfo.SetActive(!active);
		}
		else if(_actor)
		{
			_btnNonChar.gameObject.SetActive(false);
            _btnCanSelect.gameObject.SetActive(false);
			
			_actorInfo.SetActive(true);
		}
		else
		{
			_btnNonChar.gameObject.SetActive(true);
            _btnCanSelect.gameObject.SetActive(false);
            
			_actorInfo.SetActive(false);
		}
	}
}
