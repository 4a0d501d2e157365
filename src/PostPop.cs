/*
 * Drives a mail popup with three views picked by setData: "post" lists
 * NotificationManager.notification as PostSlot rows, "notice" lists
 * NotificationManager.notice_list as PostSlot rows, and "write" lists PlayerFriends.FriendList as
 * PostFriendSlot rows for sending a letter. Each call to setData first destroys the current rows
 * through removeSlot, rebuilds them under _scrollGridList and selects the first row, which fills
 * the detail, notice or send panel. Button handlers send web requests, and their callbacks return
 * early if no slot is selected, then drop the handled mail through removeSlot. _selectedSlot and
 * _selectedFriendSlot hold the selection that every handler reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class PostPop : MonoBehaviour
{
	public UIGrid _scrollGridList;						// 리스트.
	public UILabel _popupTitle;							// 팝업 제목

	public UILabel _title;								// 우편제목
	public UILabel _msg;								// 우편 메시지
	public UserIcon _userIcon;							// 유저 아이콘
	public UILabel _rewardTitle;						// 보상물품 명.
	public InvenItemInfo _rewardItem;					// 보상물품 정보.
	public InvenCharacter _rewardMonster;				// 보상물품 정보.
	public UISprite _sprNoMail;                         // 우편확인 상태.

	public UILabel _noticeTitle;						// 우편제목
	public UILabel _noticeMsg;							// 우편 메시지

	public UILabel _inputMsg;							// 입력된 메시지.
	public UIInput _input;								// 입력창.
	public UILabel _sendTitle;							// 보낼대상 타이틀.

	public UISprite _sprReward;							// 보상물품 표시.
	public UIPanel _mailDetailPanel;					// 우편 상세보기 패널.
	public UIPanel _mailSendPanel;						// 우편 쓰기 패널.
	public UIPanel _mailNoticePanel;					// 공지사항 패널.


	public GameObject _checkBtns;						// 일반/공지사항/쓰기 버튼.

	public UIButton _btnReward;							// 보상 받기 버튼.
	public UIButton _btnDelete;							// 우편삭제 버튼.
	public UIButton _btnWrite;							// 우편쓰기 버튼.
	public UIButton _btnDelAll;							// 모두 삭제 버튼.
	public UIButton _btnSend;							// 보내기 버튼.

	/// <summary>
	/// Rows built for the "post" or "notice" view, in the order of their source list; index 0
	/// becomes the fallback selection when the selected row is removed.
	/// </summary>
	List<PostSlot> _PostSlotList = new List<PostSlot>();
	List<PostFriendSlot> _PostFriendSlotList = new List<PostFriendSlot>();
	/// <summary>
	/// Only "post" and "notice" are stored here, so OnWriteCancel returns from the write view to
	/// the last list view.
	/// </summary>
	string _prevType;

	/// <summary>
	/// Null after a full clear or when the last row is removed; the request callbacks return early
	/// on null.
	/// </summary>
	PostSlot _selectedSlot;
	PostFriendSlot _selectedFriendSlot;

	/// <summary>
	/// The back-key subscription is paired with the Unsubscribe in OnDestroy; the joystick stays
	/// off until the popup is destroyed.
	/// </summary>
	void Start()
	{
		AnalyticsManager.Get().SendView("PostPop", string.Empty);

		BackKeyManager.Subscribe (BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

		PlayerControlManager.ActivateJoystick(false);
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f, null);
	}

	/// <summary>
	/// Clearing notice_list here means the next OnClickNoticeMail sees an empty list and fetches GM
	/// notices again.
	/// </summary>
	void OnDestroy()
	{
		PlayerHeros._newNotification = 0;
		MonoSingleton<RedDotMgr>.instance.UpdateRedDot(null);
		NotificationManager.notice_list.Clear();
		PlayerControlManager.ActivateJoystick(true);
		TemporaryPlayerMgr.ClearTmpChildPlayer(null);

		BackKeyManager.Unsubscribe (BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}

	void Update()
	{
        
	}

	/// <summary>
	/// NGUI symbol markup is stripped first; an empty result leaves the previous _inputMsg text in
	/// place, and that text is what OnWriteSend sends.
	/// </summary>
	void OnSubmitText()
	{
		string input = NGUIText.StripSymbols(_input.value);
		if (string.IsNullOrEmpty(input) == false)
		{
			_inputMsg.text = input;
			TELSAVAN.Log("input submit : "+_inputMsg.text );
		}
	}

    /// <summary>
    /// With the default "delAll", every post and friend row is destroyed, both lists and
    /// _selectedSlot are cleared and the title count shows 0. With a notification id, only the
    /// first post row with that id is removed, dropped from NotificationManager.notification, and
    /// the method returns after updating the count. If no row matches, execution falls through to
    /// the friend loop and the title is set to 0.
    /// </summary>
    public void removeSlot(string notiID = "delAll")
    {
        for (int i = 0; i < _PostSlotList.Count; i++)
        {
            PostSlot slot = _PostSlotList[i];
            if (slot != null)
            {
                if (notiID == "delAll")
                {
                    // Destroy only takes effect at the end of the frame, so unparenting first
                    // takes the row out of the grid's children at once.
                    slot.gameObject.transform.parent = null;
                    GameObject.Destroy(slot.gameObject);
                }
                else
                {
                    if (notiID.Length > 0 && slot._noti.notification_id == notiID)
                    {
                        // Removing during the loop is followed by a return, so the index is not
                        // used again.
                        _PostSlotList.Remove(slot);
                        slot.gameObject.transform.parent = null;
                        GameObject.Destroy(slot.gameObject);
                        _scrollGridList.Reposition();
                        // A removed selection moves to row 0; with no rows left, the no-mail
                        // sprite shows and both panels hide.
                        if (slot == _selectedSlot)
                        {
                            if (_PostSlotList.Count > 0)
                            {
                                SetSelected(_PostSlotList[0]);
                            }
                            else
                            {
                                _selectedSlot = null;
                                _sprNoMail.gameObject.SetActive(true);
                                _mailDetailPanel.gameObject.SetActive(false);
                                _mailNoticePanel.gameObject.SetActive(false);
                            }
                        }
                        NotificationManager.notification.Remove(slot._noti);
                        // The count is read after the Remove, e.g. 5 mails become "(4 / 100)"
                        // after the translated label.
                        _popupTitle.text = LocalizeManager.Format("{0} ({1} / 100)", LocalizeManager.Translate("우  편"), NotificationManager.notification.Count);
                        return;
                    }
                }
            }
        }

        for (int i = 0; i < _PostFriendSlotList.Count; i++)
        {
            PostFriendSlot slot = _PostFriendSlotList[i];
            if (slot != null)
            {
                slot.gameObject.transform.parent = null;
                GameObject.Destroy(slot.gameObject);
            }
        }

        if (notiID == "delAll")
        {
            _PostSlotList.Clear();
            _PostFriendSlotList.Clear();
            _selectedSlot = null;
        }

        _popupTitle.text = LocalizeManager.Format("{0} ({1} / 100)", LocalizeManager.Translate("우  편"), "0");
    }

	/// <summary>
	/// Reselecting the current row does nothing. Otherwise the old row is unhighlighted and the new
	/// one highlighted, which can mark it read in PostSlot.setSelect. Notice rows fill only the
	/// notice panel; mail rows fill the detail panel and set both buttons' labels and enabled
	/// states from the mail type and reward.
	/// </summary>
	public void SetSelected (PostSlot slot)
	{
		if (_selectedSlot == slot)
		{
			return;
		}
		
		if (_selectedSlot != null)
		{
			_selectedSlot.setSelect(false);
		}
		
		_selectedSlot = slot;
		_selectedSlot.setSelect(true);

		if (slot._gm_noti != null)
		{
			_noticeTitle.text = slot._gm_noti.subject;
			_noticeMsg.text = slot._gm_noti.msg;
		}
		else
		{
			NotiInfo _noti = slot._noti;
			_title.text = PostSlot.makePostTile(_noti);
			_msg.text = _noti.message;

			// A sender with no character id gets the default icon texture instead.
			if (_noti.sender_char_id.Length > 0)
				_userIcon.SetData(_noti.sender_char_id, gameObject, null);
			else
				UI_Utill.setTexture(_userIcon._defaultImg, "iconMonster", "Bat", true);

			_userIcon.SetData(_noti.sender_char_id, gameObject, null);

			// For a friend request, the reward button becomes accept (REQ_FriendOK in
			// OnClickReward) and delete becomes decline, both enabled.
			if(_noti.type == "Friend")
			{
				// 친구요청
				_btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("수 락");
				_btnDelete.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("거 절");

				_btnReward.isEnabled = true;
				_btnDelete.isEnabled = true;
				_sprReward.gameObject.SetActive(false);
			}
			else
			{
				_btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("받 기");
				_btnDelete.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("삭 제");

				// A mail with a reward has its delete button disabled and grayed; the reward
				// button stays disabled once unreward is true, which OnRecvReward sets after a
				// claim.
				if (_noti.reward != null)
				{
					_btnDelete.isEnabled = false;
					_btnDelete.GetComponent<UISprite>().GrayScale(true);
					string msg = string.Empty;
					_sprReward.gameObject.SetActive(true);
					// The label branch is checked in order: an item object wins over any type,
					// then Monster, material types, ids Crystal, Gold, Friend, Potion, Stamina,
					// then Costume and RouletteCoin types. For example, reward_id "Gold" with
					// count 500 gives the translated gold label followed by " X 500".
					if (_noti.reward.item != null)
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.item, gameObject, "icon");
						msg = _noti.reward.item.GetStaticInfo().Name;
					}
					else if (_noti.reward.reward_type == "Monster")
					{
						_rewardItem.gameObject.SetActive(false);
						_rewardMonster.gameObject.SetActive(true);
						_rewardMonster.SetMonsterData(_noti.reward.reward_id, null, string.Empty);
						MonsterAllyInfo data = MonsterAllyData.GetData(_noti.reward.reward_id);
						msg = data.Name;
					}
					else if (MaterialItem.isMaterialType(_noti.reward.reward_type))
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, "Material", _noti.reward.count, gameObject, "icon");
						MaterialInfo item = MaterialData.GetData(_noti.reward.reward_id);
						// With no MaterialData entry, msg stays empty and the reward title is
						// blank.
						if (item != null)
							msg = item.Name + " X " + _noti.reward.count;
					}
					else if (_noti.reward.reward_id == "Crystal")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_id, _noti.reward.count, gameObject, "icon");
						msg = LocalizeManager.Translate("크리스탈") + " X " + _noti.reward.count;
					}
					else if (_noti.reward.reward_id == "Gold")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_id, _noti.reward.count, gameObject, "icon");
						msg = LocalizeManager.Translate("골드") + " X " + _noti.reward.count;
					}
					else if (_noti.reward.reward_id == "Friend")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_id, _noti.reward.count, gameObject, "icon");
						msg = LocalizeManager.Translate("_Friendship") + " X " + _noti.reward.count;
					}
					else if (_noti.reward.reward_id == "Potion")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_id, _noti.reward.count, gameObject, "icon");
						msg = LocalizeManager.Translate("_Potion") + " X " + _noti.reward.count;
					}
					else if (_noti.reward.reward_id == "Stamina")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_id, _noti.reward.count, gameObject, "icon");
						msg = LocalizeManager.Translate("_Stamina") + " X " + _noti.reward.count;
					}
					else if (_noti.reward.reward_type == "Costume")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_type, _noti.reward.count, gameObject, "icon");
						CostumeInfo costume = CostumeData.GetData(_noti.reward.reward_id);
						if(costume != null)
							msg = costume.Name + " " + SelectCostumeInfo.GetReaminTime (_noti.reward.expire_hour);
					}
					else if (_noti.reward.reward_type == "RouletteCoin")
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_type, _noti.reward.count, gameObject, "icon");
						msg = LocalizeManager.Translate("_RouletteCoin") + " X " + _noti.reward.count;
					}
					else
					{
						_rewardMonster.gameObject.SetActive(false);
						_rewardItem.gameObject.SetActive(true);
						_rewardItem.SetData(_noti.reward.reward_id, _noti.reward.reward_type, _noti.reward.count, gameObject, "icon");
						// Any other reward shows only the count, as " X 3".
						msg = " X " + _noti.reward.count;
					}

					_rewardTitle.text = msg;
					if (_selectedSlot._noti.unreward)
					{
						_btnReward.isEnabled = false;
					}
					else
					{
						_btnReward.isEnabled = true;
					}
				}
				else
				{
					// Mail without a reward can be deleted but not claimed, and all reward visuals
					// are hidden.
					_btnDelete.GetComponent<UISprite>().GrayScale(false);
					_btnDelete.isEnabled = true;
					_btnReward.isEnabled = false;
					_sprReward.gameObject.SetActive(false);
					_rewardItem.gameObject.SetActive(false);
					_rewardMonster.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Same dedupe and highlight swap as SetSelected; the send title wraps the friend's name in
	/// NGUI color tags, closed by [-].
	/// </summary>
	public void SetFriendSelected(PostFriendSlot slot)
	{
		if (_selectedFriendSlot == slot)
		{
			return;
		}
		
		if (_selectedFriendSlot != null)
		{
			_selectedFriendSlot.setSelect(false);
		}
		
		_selectedFriendSlot = slot;
		_selectedFriendSlot.setSelect(true);

		string name = slot._actor.name;
		string titleMsg = "[FFB133]" + name + "[-][75D5E1]" +  LocalizeManager.Translate(" 님") + "[-]";
		_sendTitle.text = titleMsg;
	}

	/// <summary>
	/// Sends only with a selected friend and a non-empty message, addressed to the friend's CHARID
	/// as a "Letter".
	/// </summary>
	public void OnWriteSend()
	{
        TELSAVAN.Log("OnWriteSend");

		if (_selectedFriendSlot == null)
        {
			return;
		}

		if (_inputMsg.text.Length == 0)
        {
			popMsgBox.Pop(LocalizeManager.Translate("메일을 작성하세요."), popMsgBox.MT_NO_BTN, null, null, null);
			return;
		}
        ClientNet.webServer.REQ_NotificationWrite(_selectedFriendSlot._actor.Status.CHARID, _inputMsg.text, "Letter", OnRecvWrite);
	}
	public void OnRecvWrite(int rcode, JSONObject data)
	{
		if (_selectedFriendSlot == null) { return; }	// 처리중일때 창이 닫힌경우.

		// A non-zero rcode shows nothing and keeps the typed text.
		if (rcode == 0)
		{
			_inputMsg.text = string.Empty;
			popMsgBox.Pop(LocalizeManager.Translate("메일을 보냈습니다."), popMsgBox.MT_NO_BTN, null, null, null);
		}
	}

	public void OnWriteCancel()
	{
        TELSAVAN.Log("OnWriteCancel");
		setData(_prevType);
	}

	/// <summary>
	/// Destroying the popup runs OnDestroy, which restores the joystick and clears notice state.
	/// </summary>
	public void OnClickClose()
	{
        TELSAVAN.Log("OnClickClose");

		NGUITools.Destroy(gameObject);
	}

    public void OnClickWrite()
    {
        TELSAVAN.Log("OnClickWrite");

		setData("write");
    }

    /// <summary>
    /// Does nothing with no rows; otherwise requests claiming all rewards at once.
    /// </summary>
    public void OnClickDelAll()
    {
        TELSAVAN.Log("OnClickDelAll");
		if (_PostSlotList.Count == 0)
			return;

		ClientNet.webServer.REQ_NotificationRewardAll(OnRecvRewardAll);
    }
	/// <summary>
	/// On success the rewards and quests are applied and notifications are refetched; OnPostRecv
	/// then rebuilds the "post" view with the new list.
	/// </summary>
	private void OnRecvRewardAll(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			UI_Utill.RecvReward(data);
			_btnReward.isEnabled = false;

			QuestManager.updateQuestWithTemporary(null);
			NotificationManager.UpdateFromSrv(OnPostRecv);
			popMsgBox.Pop(LocalizeManager.Translate("물품을 수령했습니다."), "MT_OK", null, null, null);
		}
	}
	
	public void OnPostRecv(int rcode, JSONObject data)
	{
		if(rcode == 0 )
		{
			setData("post");
		}
	}

	/// <summary>
	/// Both branches send the same delete request, so declining a friend request goes through
	/// DelNoti too.
	/// </summary>
	public void OnClickDel()
	{
        TELSAVAN.Log("OnClickDel");

		if (_selectedSlot == null){
			return;
		}

		if (_selectedSlot._noti.type == "Friend")
		{
			NotificationManager.DelNoti(_selectedSlot._noti.notification_id, OnRecvDel);
		}
		else
		{
			NotificationManager.DelNoti(_selectedSlot._noti.notification_id, OnRecvDel);
		}
    }
    private void OnRecvDel(int rcode, JSONObject data)
    {
		// The id to remove is read from the selection at the time the response arrives.
		if (_selectedSlot == null){
			return;
		}
		
		if (rcode == 0)
		{
			removeSlot(_selectedSlot._noti.notification_id);
		}
    }

	public void OnClickReward()
	{
        TELSAVAN.Log("OnClickReward");
		if (_selectedSlot == null){
			return;
		}

		if (_selectedSlot._noti.type == "Friend")
		{
			ClientNet.webServer.REQ_FriendOK(_selectedSlot._noti.notification_id, OnRecvFriendOK);
		}
		else
		{
			ClientNet.webServer.REQ_NotificationReward(_selectedSlot._noti.notification_id, OnRecvReward);
		}
    }
	/// <summary>
	/// On success the new friend is built from data["info"] and added before the request mail is
	/// removed.
	/// </summary>
	private void OnRecvFriendOK(int rcode, JSONObject data)
	{
		if (_selectedSlot == null){
			return;
		}

		if (rcode == 0)
        {
            UserDefault newFriend = PlayerHeros.JsonToUserDefault(data["info"]);
            PlayerFriends.AddFriend(newFriend, true);

            // 우편함 카운트가 어긋나지 않도록 알림 목록에서도 제거.
            NotificationManager.RemoveNotification(_selectedSlot._noti.notification_id);
            removeSlot(_selectedSlot._noti.notification_id);
        }
	}
	private void OnRecvReward(int rcode, JSONObject data)
	{
		if (_selectedSlot == null){
			return;
		}

		if (rcode == 0)
		{
			// Setting unreward keeps the reward button disabled if this mail is selected again;
			// the row's own reward icon is hidden too.
			_selectedSlot._noti.unreward = true;
			_btnReward.isEnabled = false;
			_selectedSlot._rewardItem.gameObject.SetActive(false);

			GameObject obj = NGUIScene.AddChild("Prefabs/UI/etc/popItemGetList");
			popItemGetList list = obj.GetComponent<popItemGetList>();
			list.SetReward(data, LocalizeManager.Translate("물품을 수령했습니다."));
			UI_Utill.RecvReward(data);

            // 우편함 카운트가 어긋나지 않도록 알림 목록에서도 제거.
            NotificationManager.RemoveNotification(_selectedSlot._noti.notification_id);
            removeSlot(_selectedSlot._noti.notification_id);
        }
    }
    /// <summary>
    /// Any call first clears every row through removeSlot(). "post" and "notice" enable or gray out
    /// the write and delete-all buttons and show the no-mail sprite for an empty list; "write"
    /// hides the category buttons and lists friends. The popup's red dot is removed after any view.
    /// </summary>
    public void setData(string type, CActor setActor = null)
	{
		removeSlot();
		if (type == "post")
		{
			_prevType = type;
			_checkBtns.gameObject.SetActive(true);
			_mailSendPanel.gameObject.SetActive(false);
			UI_Utill.ButtonEnable(_btnWrite, true, new Color(255.0f/256.0f,224.0f/256.0f,186.0f/256.0f), Color.black);
			UI_Utill.ButtonEnable(_btnDelAll, true, new Color(255.0f/256.0f,224.0f/256.0f,186.0f/256.0f), Color.black);
			if (NotificationManager.notification.Count == 0)
			{
				_sprNoMail.gameObject.SetActive(true);
				_mailDetailPanel.gameObject.SetActive(false);
				_mailNoticePanel.gameObject.SetActive(false);
			} else {
				_sprNoMail.gameObject.SetActive(false);
				_mailDetailPanel.gameObject.SetActive(true);
				_mailNoticePanel.gameObject.SetActive(false);

				for (int i = 0; i < NotificationManager.notification.Count; i++)
				{
					setPostSlot(i);
				}
			}

			_popupTitle.text = LocalizeManager.Format("{0} ({1} / 100)", LocalizeManager.Translate("우  편"), NotificationManager.notification.Count);
		}
		else if (type == "notice")
		{
			_prevType = type;
			_checkBtns.gameObject.SetActive(true);
			_mailSendPanel.gameObject.SetActive(false);
			UI_Utill.ButtonEnable(_btnWrite, false, new Color(76.0f/256.0f,74.0f/256.0f,65.0f/256.0f),new Color(152.0f/256.0f,151.0f/256.0f,138.0f/256.0f) );
			UI_Utill.ButtonEnable(_btnDelAll, false, new Color(76.0f/256.0f,74.0f/256.0f,65.0f/256.0f),new Color(152.0f/256.0f,151.0f/256.0f,138.0f/256.0f) );

			if (NotificationManager.notice_list.Count == 0)
			{
				_sprNoMail.gameObject.SetActive(true);
				_mailDetailPanel.gameObject.SetActive(false);
				_mailNoticePanel.gameObject.SetActive(false);
			} else {
				_sprNoMail.gameObject.SetActive(false);
				_mailDetailPanel.gameObject.SetActive(false);
				_mailNoticePanel.gameObject.SetActive(true);

				for (int i = 0; i < NotificationManager.notice_list.Count; i++)
				{
					setNoticeSlot(i);
				}
			}

			// The notice view still shows the mail count, not the notice count.
			_popupTitle.text = LocalizeManager.Format("{0} ({1} / 100)", LocalizeManager.Translate("우  편"), NotificationManager.notification.Count);
		}
		else if (type == "write")
		{
			_checkBtns.gameObject.SetActive(false);
			_mailDetailPanel.gameObject.SetActive(false);
			_mailNoticePanel.gameObject.SetActive(false);
			_mailSendPanel.gameObject.SetActive(true);
			UI_Utill.ButtonEnable(_btnWrite, false, new Color(76.0f/256.0f,74.0f/256.0f,65.0f/256.0f),new Color(152.0f/256.0f,151.0f/256.0f,138.0f/256.0f) );
			UI_Utill.ButtonEnable(_btnDelAll, false, new Color(76.0f/256.0f,74.0f/256.0f,65.0f/256.0f),new Color(152.0f/256.0f,151.0f/256.0f,138.0f/256.0f) );
			_sprNoMail.gameObject.SetActive(false);

			// Selection ends on the row matching setActor, else on the first row: with friends A,
			// B, C and setActor B, A is selected at count 1, then B replaces it.
			for (int i = 0; i < PlayerFriends.FriendList.Count; i++)
			{
				CActor actor = PlayerFriends.FriendList[i];
				GameObject obj = (GameObject)Resources.Load("Prefabs/UI/lobby/Post/PostFriendSlot", typeof(GameObject));
				obj = NGUITools.AddChild(_scrollGridList.gameObject, obj);
				
				PostFriendSlot slot = obj.GetComponent<PostFriendSlot>();
				slot.setData(actor);
				_PostFriendSlotList.Add(slot);

				if (setActor == actor || _PostFriendSlotList.Count == 1)
				{
					SetFriendSelected(slot);
				}
			}

			// With no friends, sending is disabled.
			if (_PostFriendSlotList.Count == 0)
			{
				_btnSend.isEnabled = false;
			}
			else
			{
				_btnSend.isEnabled = true;
			}

			_scrollGridList.Reposition();
		}

        MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
    }

    public void OnClickNormalMail()
    {
        setData("post");
    }
    
    public void OnClickNoticeMail()
    {
        // GM notices are fetched only when the cache is empty, then the view is built in the
        // callback.
        if(NotificationManager.notice_list.Count == 0)
        {
            NotificationManager.UpdateGmNotice(() =>
            {
                setData("notice");
            });
        }else
        {
            setData("notice");
        }
    }

    /// <summary>
    /// The first row added is auto-selected, and the grid is repositioned once the row count
    /// reaches the notification count, e.g. on the third call for three mails.
    /// </summary>
    private void setPostSlot(int index)
    {
        NotiInfo noti = NotificationManager.notification[index];
        GameObject obj = (GameObject)Resources.Load("Prefabs/UI/lobby/Post/PostSlot", typeof(GameObject));
        obj = NGUITools.AddChild(_scrollGridList.gameObject, obj);
        
        PostSlot slot = obj.GetComponent<PostSlot>();
        slot.setData(noti);
        _PostSlotList.Add(slot);
        
        if (_PostSlotList.Count == 1)
        {
            SetSelected(slot);
        }

        if (NotificationManager.notification.Count == _PostSlotList.Count)
        {
            _scrollGridList.Reposition();
        }
    }

    /// <summary>
    /// Same build as setPostSlot but from notice_list, which makes the slot set _gm_noti instead of
    /// _noti.
    /// </summary>
    private void setNoticeSlot(int index)
    {
        GMNotiInfo noti = NotificationManager.notice_list[index];
        GameObject obj = (GameObject)Resources.Load("Prefabs/UI/lobby/Post/PostSlot", typeof(GameObject));
        obj = NGUITools.AddChild(_scrollGridList.gameObject, obj);
        
        PostSlot slot = obj.GetComponent<PostSlot>();
        slot.setData(noti);
        _PostSlotList.Add(slot);
        
        if (_PostSlotList.Count == 1)
        {
            SetSelected(slot);
        }

        if (NotificationManager.notice_list.Count == _PostSlotList.Count)
        {
            _scrollGridList.Reposition();
        }
    }
}
