/*
 * Builds the scrolling list of friend slots from which the player picks one friend character for
 * the party. SetData calls SetSlot, which clears the old slots and waits for PlayerFriends to
 * refresh friend data. It then sorts the friends by level in MakeSortList and spawns the slots one
 * at a time in the SeSlots coroutine. A click on a slot arrives at SetSelected, which tracks a
 * single selected slot: it removes the previous friend from the party through PopParty before
 * adding the new one, and tapping the selected slot again removes it. A friend still on cooldown
 * is offered for crystals instead, and _unlockSlot holds that slot between the confirm box and the
 * server reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class FriendList : MonoBehaviour
{	
    public UIScrollView _scrollView;
    public  UIGrid      _scrollGridList;
    public  PartyFriendSlot _slotTemplate;
    string              _curSortType;
	/// <summary>
	/// Actor of the current selection. It outlives a rebuild of the list, so SeSlots can highlight
	/// again the new slot whose actor is the same object.
	/// </summary>
	CActor _selectedActor;

	/// <summary>
	/// Slots created by SeSlots; this component owns them and RemoveAll destroys them.
	/// </summary>
	List<PartyFriendSlot> _Friend_SlotList = new List<PartyFriendSlot>();
    List<CActor>          _sortActorList   = new List<CActor>();
    bool                  _sortDescending  = true;

    [HideInInspector]
    public PartyFriendSlot _selectedSlot;
    /// <summary>
    /// Slot whose cooldown the player chose to skip. SetSelected sets it, OnRecvUsingUsedChar reads
    /// it and then clears it whether or not the request succeeded.
    /// </summary>
    PartyFriendSlot _unlockSlot;
	
	public static JSONObject _adventures;
	
	/// <summary>
	/// Slot of the tutorial friend, found while SeSlots builds the list and later used by
	/// AddFriend.
	/// </summary>
	public PartyFriendSlot _tutoSlot;
	
	// Use this for initialization
	void Start () 
    {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0,1, null);
	}

    void OnDestroy() 
    {
    }

    public void RemoveAll()
    {
        for (int idx = 0; idx < _Friend_SlotList.Count; ++idx)
        {
            // Every slot object is destroyed before the list is cleared, so no reference to a
            // destroyed slot stays behind.
            NGUITools.Destroy(_Friend_SlotList[idx].gameObject);
        }
        _Friend_SlotList.Clear();
    }
 
    /// <summary>
    /// Levels compare descending when _sortDescending is true, so the highest level comes first.
    /// </summary>
    int SortFunc(PartyFriendSlot a, PartyFriendSlot b)
    {
        if(_sortDescending)
            return b.getLevel().CompareTo(a.getLevel());
        
        return a.getLevel().CompareTo(b.getLevel());
    }
 
    void SetSlot()
    {
        // Old slots go first, so the list is empty while friend data loads. The rebuild happens
        // only in the callback given to UpdateFriendCharInfo.
        RemoveAll();
		PlayerFriends.UpdateFriendCharInfo(()=> { 
			List<CActor> sortActorList = MakeSortList();
			StartCoroutine(SeSlots(sortActorList));
			}); 
    }

    List<CActor> MakeSortList()
    {
		//동료 리스트 정보로 활성화 할 동료 슬롯을 만든다
		List<CActor> sortActorList = new List<CActor>();
		
		// Friends are copied into a fresh list, so the sort below reorders the copy and not
		// PlayerFriends.FriendList.
		for (int i = 0; i < PlayerFriends.FriendList.Count; i++)
		{
			CActor actor = PlayerFriends.FriendList[i];
			sortActorList.Add(actor);
		}
		PlayerFriends.Sort(sortActorList, LocalizeManager.Translate("레벨순"));	
		return sortActorList;
    }
    
	IEnumerator SeSlots(List<CActor> sortActorList )
    {
        if (sortActorList.Count == 0)
			yield return null;

		WaitPrgs.show(true);
	    // The template is hidden and moved under this object, outside the grid, so only its clones
	    // are laid out. Each clone is switched on right after it is made.
	    _slotTemplate.gameObject.SetActive(false);
	    _slotTemplate.transform.parent = this.transform;
		for (int i = 0; i < sortActorList.Count; i++)
		{
			CActor actor = sortActorList[i];
			GameObject go = NGUITools.AddChild(_scrollGridList.gameObject, _slotTemplate.gameObject);
			go.SetActive(true);
			PartyFriendSlot slot = go.GetComponent<PartyFriendSlot>();
			slot.setData(actor, "myFriend");
		    
            // During the first-field tutorial, the slot of the friend with this name is remembered
            // for AddFriend.
            if(TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField) &&
                actor.Status.NAME == "Kain")
	        {
		        TELSAVAN.Log("Tutorial Friend = " + actor.Status.ID+" - "+
			        actor.Status.NAME + " - " +
                    TutorialManager.PrgsEvent);
		        _tutoSlot = slot;
            }

			// Reference comparison: after a rebuild, the slot holding the previously selected
			// actor is marked selected again.
			if (_selectedActor == actor)
			{
                _selectedSlot = slot;
                _selectedSlot.setSelect(true);
			}
            _Friend_SlotList.Add(slot);
		    // The grid is repositioned after each add and the coroutine waits 0.01 s, so slots
		    // appear one by one. For example, 20 friends take at least 0.2 s, and the wait
		    // indicator stays shown the whole time.
		    _scrollGridList.Reposition();
			yield return new WaitForSeconds(0.01f);
		}
        WaitPrgs.hide();

        // The event fires only after every slot exists and the wait indicator is hidden.
        EventManager.dispatchEvent("OnOpenFriendParty");

        PopAllyParty.InitFriendData = true;
        yield return null;
    }
    
    /// <summary>
    /// Confirm handler of the crystal box from SetSelected. It sends the character id of
    /// _unlockSlot, and OnRecvUsingUsedChar handles the reply.
    /// </summary>
    public void OnUsingUsedChar(object data)
    {
        // 서버 요청 먼저
        ClientNet.webServer.REQ_CrystalUse("Friend", _unlockSlot._actor.Status.CHARID, OnRecvUsingUsedChar);
    }

    public void OnRecvUsingUsedChar(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            // The server's crystal total replaces the local count.
            int totalCrystal = (int)data["crystal"].n;
            int usedCrystal = totalCrystal - PlayerHeros.Crystal;

            PlayerHeros.Crystal = totalCrystal;
            // Setting the cooldown to zero makes setData draw the slot undimmed with no timer.
            // SetSelected with isUsed false then adds the friend to the party the normal way.
            _unlockSlot._actor.Status.LastStageSec = 0;
            _unlockSlot.setData(_unlockSlot._actor, "myFriend");
            SetSelected(_unlockSlot, false);
        }
        // Cleared on both success and failure, so a later reply cannot act on a stale slot.
        _unlockSlot = null;
    }

    /// <summary>
    /// One crystal for each started 30 minutes of cooldown. For example, 1799 s is 29 min, so
    /// 29/30+1 = 1; 1800 s is 30 min, giving 2; 5400 s is 90 min, giving 4.
    /// </summary>
    public int reUsePrice(float fSec)
    {
        int nMin = (int)(fSec / 60.0f);
        int nStep = (nMin  / 30 )+ 1;
        return nStep;
    }

    public void SetSelected(PartyFriendSlot slot, bool isUsed)
	{
        // Outside the tutorial, a slot on cooldown only opens a confirm box showing the time left
        // and the price, and nothing is selected. During that tutorial the cooldown is ignored.
        if (isUsed && !TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField))
        {
            int price = reUsePrice(slot._actor.Status.LastStageSec);
            _unlockSlot = slot;
            // Time left for the message: 5400 s gives hour 1, minutes 30.
            int hour = slot._actor.Status.LastStageSec / 3600;
            int minutes = (slot._actor.Status.LastStageSec % 3600) / 60;
            string text = LocalizeManager.Translate("사용중인 동료 선택", slot._actor.Status.NAME, hour, minutes);
            popMsgBox box = popMsgBox.Pop(text, popMsgBox.MT_OK_CANCEL, OnUsingUsedChar);
            box.SetIconBtn(LocalizeManager.Translate("친구선택 활성화"), "X" + price.ToString(), "LobbyAtlas", "icon_cristal");
            return;
        }

        // A null slot only clears the selection and leaves the party untouched. Party_Panel calls
        // it this way after removing a member.
        if (slot == null)
        {
		    if (_selectedSlot != null)
		    {
                _selectedSlot.setSelect(false);
		    }
		        _selectedSlot = null;
                _selectedActor = null;
            return;
        }
		// The actor is recorded before the branch; the same-slot branch below resets it to null.
		_selectedActor = slot._actor;
        // Tapping the selected slot again deselects it and removes the friend. Party stats are
        // then recomputed from the non-null play members.
        if (_selectedSlot == slot)
        {
            _selectedSlot.setSelect(false);
            _selectedSlot = null;
            _selectedActor = null;

            PopParty.RemoveParty(slot._actor , ( bool isAdd,  int index) =>
            {
                PopParty _popParty = UI_Utill.GetComponentFromRoot<PopParty>();
                if (_popParty != null)
                {
                    List<CActor> memberList = PlayerHeros.PlayMember.Where(m => m != null).ToList<CActor>();
                    _popParty.UpdateTotalStat(memberList, slot._actor);
                }
            });
        }
        else    //나의 동료가 아닌 것 선택시
        {
		    // The previous friend is removed with an empty callback, then the new one is added.
		    // The highlight moves only inside the AddParty callback.
		    if (_selectedSlot != null)
		    {
                _selectedSlot.setSelect(false);
			    PopParty.RemoveParty(_selectedSlot._actor , ( bool isAdd,  int index)=>{ });
		    }	

		    PopParty.AddParty(slot._actor , ( bool isAdd,  int index) =>
		    {

                _selectedSlot = slot;
                _selectedSlot.setSelect(true);

                PopParty _popParty = UI_Utill.GetComponentFromRoot<PopParty>();
                if (_popParty != null)
                {
                    List<CActor> memberList = PlayerHeros.PlayMember.Where(m => m != null).ToList<CActor>();
                    _popParty.UpdateTotalStat(memberList, slot._actor);
                }
            });
        }
	}
    
	public void SetData()
	{
		SetSlot();
	}

    /// <summary>
    /// Acts only at the tutorial step "FriendFocus". It adds the tutorial friend and logs an error
    /// if SeSlots has not found that friend.
    /// </summary>
    public void AddFriend()
    {
        //튜토리얼 진행상황에 따라
        if(TutorialManager.PrgsEvent == "FriendFocus")
        {
            if (_tutoSlot == null)
            {
                TELSAVAN.LogError("tutoSlot is null");
                return;
            }

            PopParty.AddParty(_tutoSlot._actor, (bool isAdd, int index) =>
            {
                _tutoSlot.setSelect(true);
            
                PopParty _popParty = UI_Utill.GetComponentFromRoot<PopParty>();
                if(_popParty != null)
                {
                    List<CActor> memberList = PlayerHeros.PlayMember.Where(m => m != null).ToList<CActor>();
                    _popParty.UpdateTotalStat(memberList, _tutoSlot._actor);
                }
            });
        }
    }
}
