/*
 * Builds and runs a quest list popup with three tabs: normal (tab 0), daily (tab 1) and VIP (tab
 * 2). setData is the single rebuild entry point: it destroys every existing slot, clones the
 * hidden slot template into the grid for each qualifying quest, re-lays out the grid, then fills
 * the right-hand detail pane through SetSelected. Selecting a slot lays out its goal lines and
 * reward icons top to bottom with a running y coordinate, and the items it creates are destroyed
 * on the next selection. Reward claims go to the server and, on success, call setData again so
 * claimed entries drop out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class QuestPop : MonoBehaviour
{
	public UIWidget _questDescWidget;
	public UISprite _sprNoQuest;
	public UIGrid _scrollGridList;
	public UILabel _popupTitle;
	public UILabel _labelTitle;
	public UILabel _labelDesc;
	public UIScrollView _scrollViewDetail;
	public UISprite _sprQuestDetailBg;
	public UISprite _sprTxtReward;
	public UISprite _sprRewardDetailTemplate;
	public QuestGoalSlot _labelStatusTemplete;
	public QuestSlot _questSlotTemplate;
	private QuestSlot _selectedSlot;
	public UIToggle questToggle;
	public UIToggle dailyToggle;
	public UIToggle vipQuestTab;

	/// <summary>
	/// Current tab: 0 normal, 1 daily, 2 VIP; -1 only until Awake picks a tab.
	/// </summary>
	private int _tabState = (-1);
	/// <summary>
	/// Slots currently in the grid, in creation order except on tab 0, where setData re-sorts it by
	/// SlotNum; GetQuestSlot indexes into this order.
	/// </summary>
	private List<QuestSlot> _QuestSlotList = new List<QuestSlot>();
	/// <summary>
	/// Goal and reward objects created for the detail pane of the current selection; SetSelected
	/// destroys them before drawing the next selection.
	/// </summary>
	private List<GameObject> _scrollItems = new List<GameObject> ();

	//일일 클리어 하면 기본으로 일일 탭 보여줄지
	public static bool isAutoDailyTab = false;


	public QuestSlot SelectSlot {
		get {
			return _selectedSlot;
		}
	}

	/// <summary>
	/// Subscriptions and state changed here are undone in OnDestroy: the back-key handler is
	/// unsubscribed and the joystick re-enabled, so the two methods must stay paired.
	/// </summary>
	void Awake()
	{
		AnalyticsManager.Get().SendView("QuestPop");

		BackKeyManager.Subscribe (BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

		PlayerControlManager.ActivateJoystick(false);

		UI_Tweener.TweenAlpha( gameObject, .7f, 0, 1.0f );

		// Both detail templates are detached from the popup, so they are not destroyed with it;
		// OnDestroy destroys them explicitly for that reason.
		_labelStatusTemplete.gameObject.transform.parent = null;
		_sprRewardDetailTemplate.gameObject.transform.parent = null;

		// The static flag is a one-shot request: it opens the daily tab once and is reset at once,
		// so the next popup opens on the normal tab.
		if (isAutoDailyTab) {
			dailyToggle.value = true;
			isAutoDailyTab = false;

			_tabState = 1;
		} else {
			_tabState = 0;
		}

		setData ();
	}

	void Start()
	{
	}

	void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);

		Destroy(_labelStatusTemplete.gameObject);
		Destroy(_sprRewardDetailTemplate.gameObject);
		BackKeyManager.Unsubscribe (BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}

	/// <summary>
	/// Detaching each slot before Destroy matters because Unity destroys objects only at the end of
	/// the frame; without it, the dying slots would still be grid children when setData calls
	/// Reposition in the same frame.
	/// </summary>
	private void removeAllSlot()
	{
		for (int i = 0; i < _QuestSlotList.Count; ++i)
		{
			QuestSlot questSlot = _QuestSlotList[i];
			if (questSlot != null)
			{
				questSlot.gameObject.transform.parent = null;
				GameObject.Destroy(questSlot.gameObject);
			}
		}
		
		_QuestSlotList.Clear();
	}

	/// <summary>
	/// Adds two kinds of stage-clear slots. The first loop adds "Stage" events whose stage is
	/// cleared but whose reward is not yet taken. The second walks every group, field and grade
	/// index from 1 to its maximum and adds the "Stage" event of each stage reported as "opened".
	/// The first slot added anywhere becomes the selection.
	/// </summary>
	private void SetStageClearQuestSlot()
	{	
		for (int i = 0; i < StageClearEventData.StageClearEventInfoList.Count; i++) 
		{
			StageClearEventInfo info = StageClearEventData.StageClearEventInfoList [i];

			if (info.Type != "Stage") continue;

			StageClearInfo data = PlayerHeros.GetStageClearInfo (info.Stage);
			if (data == null) continue;
			// Skipping rewarded stages is what removes a slot after OnClickReward sets Reward to
			// true and rebuilds.
			if (data.Reward) continue;

			GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);


			LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);

			obj.gameObject.SetActive(true);

			QuestSlot questSlot = obj.GetComponent<QuestSlot>();
			questSlot.setData(info);
			_QuestSlotList.Add(questSlot);
			
			// Count equals 1 only right after the first slot of the whole rebuild is added, so an
			// earlier builder's slot keeps the selection.
			if (_QuestSlotList.Count == 1)
			{
				SetSelected(questSlot);	
			}
		}
		for (int w = 1; w <= WorldmapScene.maxGroup; w++) {
			for(int f = 1; f <= WorldmapScene.maxField; f++)
			{
				for(int g = 1; g <= WorldmapScene.maxGrade; g++)
				{
					string type = WorldmapScene.GetOpenType(w, f, g);
					
					if (type == "opened")
					{
						StageClearEventInfo info = StageClearEventData.GetData(w, f, g, "Stage");
						if(info == null)
						{
							continue;
						}

						GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

						LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);
						
						obj.gameObject.SetActive(true);
						
						QuestSlot questSlot = obj.GetComponent<QuestSlot>();
						questSlot.setData(info);
						
						_QuestSlotList.Add(questSlot);
						
						if (_QuestSlotList.Count == 1)
						{
							SetSelected(questSlot);	
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a slot for every tutorial quest whose state is not "Complete"; on tab 0 it runs first,
	/// so its first slot wins the initial selection.
	/// </summary>
	private void SetTutorialQuestSlot()
	{	
		for (int i = 0; i < QuestManager.quest_list.Count; i++) 
		{	

			QuestInfoOngoing info = QuestManager.quest_list[i];

			if (info.type == "Tutorial" && info.state != "Complete") {

				GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

				LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);
				
				obj.gameObject.SetActive(true);
				
				QuestSlot questSlot = obj.GetComponent<QuestSlot>();
				questSlot.setData(info);
				
				_QuestSlotList.Add(questSlot);
				
				if (_QuestSlotList.Count == 1)
				{
					SetSelected(questSlot);	
				}
			}
		}
	}

	/// <summary>
	/// Quests that are neither daily, VIP nor tutorial and not yet "Complete" are added in two
	/// passes: first those whose goals are met (isComplete true), then those still in progress, so
	/// claimable quests appear earlier in creation order. Acceptable but unstarted quests follow.
	/// </summary>
	private void SetNormalQuestSlot()
	{	
		_questDescWidget.gameObject.SetActive (true);
		_sprNoQuest.gameObject.SetActive (false);
			
		for (int i = 0; i < QuestManager.quest_list.Count; i++)
		{
			QuestInfoOngoing info = QuestManager.quest_list[i];
			
			if ((info.type != "Daily")
			    && (info.type != "VIP" )
			    && (info.type != "Tutorial")
			    && (info.state != "Complete")
			    && info.isComplete()) {

				GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

				LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);

				obj.gameObject.SetActive(true);
				
				QuestSlot questSlot = obj.GetComponent<QuestSlot>();
				questSlot.setData(info);
				
				_QuestSlotList.Add(questSlot);
				
				if (_QuestSlotList.Count == 1)
				{
					SetSelected(questSlot);	
				}
			}
		}
		
		for (int i = 0; i < QuestManager.quest_list.Count; i++)
		{
			QuestInfoOngoing info = QuestManager.quest_list[i];
			
			if (info.type != "Daily" 
			    && (info.type != "VIP" )
			    && (info.type != "Tutorial")
			    && info.state != "Complete" 
				&& !info.isComplete()) {
				
				GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

				LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);

				obj.gameObject.SetActive(true);
				
				QuestSlot questSlot = obj.GetComponent<QuestSlot>();
				questSlot.setData(info);
				
				_QuestSlotList.Add(questSlot);
				
				if (_QuestSlotList.Count == 1)
				{
					SetSelected(questSlot);	
				}
			}
		}
		
		
		// Only the second argument, the type filter, is set here; tutorial results are skipped
		// below because SetTutorialQuestSlot handles them.
		List<QuestInfo> questList = QuestManager.GetAcceptableQuestInfos(string.Empty, "Normal Facebook Tutorial", string.Empty);
		
		for (int i = 0; i < questList.Count; i++)
		{
			QuestInfo quest = questList[i];

			//의미 페이스북 일 경우에는 서버에 서야 추가 
			if(quest.Type == "Facebook")
			{
				// Facebook quests are started on the server first, and their slot is created only
				// inside the callback, after setData has finished. That is why the callback
				// repositions the grid itself, and why setData's empty-list check cannot see these
				// slots.
				QuestManager.StartQuest(quest.Id , delegate(int rcode, JSONObject data) {
					
					GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

					LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);

					obj.gameObject.SetActive(true);
					
					QuestSlot questSlot = obj.GetComponent<QuestSlot>();
					
					// The callback reads the ongoing record from QuestManager by id rather than
					// using the acceptable-quest data, and fills the slot with setData instead of
					// setAcceptableQuestData.
					QuestInfoOngoing info = QuestManager.getQuest (quest.Id);
					
					questSlot.setData(info);
					
					_QuestSlotList.Add(questSlot);
					
					if (_QuestSlotList.Count == 1)
					{
						SetSelected(questSlot);
					}
					
					_scrollGridList.Reposition();
				});
			}

			else if (quest.Type != "Tutorial")
			{
				GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

				LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);

				obj.gameObject.SetActive(true);
				
				QuestSlot questSlot = obj.GetComponent<QuestSlot>();
				// Unstarted quests go through setAcceptableQuestData, so the slot holds a
				// QuestInfo and SetSelected takes its second branch for them.
				questSlot.setAcceptableQuestData(quest);
				_QuestSlotList.Add(questSlot);
				
				if (_QuestSlotList.Count == 1)
				{
					SetSelected(questSlot);	
				}
			}
		}
	}
	
	/// <summary>
	/// Lists daily quests whose state is not "Complete". The early return tests the whole quest
	/// list, not just daily quests, so a list holding only other types still reaches the loop and
	/// may add no slot.
	/// </summary>
	private void SetDailyQuestSlot()
	{
		if(QuestManager.quest_list.Count == 0)
		{
			_labelTitle.text = string.Empty;
			_labelDesc.text = string.Empty;
			
			_sprQuestDetailBg.gameObject.SetActive(false);
			_sprTxtReward.gameObject.SetActive(false);
			
			return;
		}
		else {
			_sprQuestDetailBg.gameObject.SetActive(true);
			_sprTxtReward.gameObject.SetActive(true);
		}
		
		int count = 0;

		for (int i = 0; i < QuestManager.quest_list.Count; i++)
		{
			QuestInfoOngoing info = QuestManager.quest_list[i];
			
			if (info.type == "Daily"
			    && info.state != "Complete") {
				
				if (info.isComplete())
				{
					count ++;
				}
				
				GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);

				LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);
				obj.SetActive(true);
				
				QuestSlot questSlot = obj.GetComponent<QuestSlot>();
				questSlot.setData(info);
				_QuestSlotList.Add(questSlot);
				
				if (_QuestSlotList.Count == 1)
				{
					SetSelected(questSlot);	
				}
			}
		}
		
		_scrollGridList.Reposition();
		
		// The title is rewritten after building, though setData has already set the same text.
		_popupTitle.text = LocalizeManager.Translate("퀘스트목록");	
	}
	
	/// <summary>
	/// Like the daily builder, but enable comes from the VIP buff check in setData. When it is
	/// false, every VIP slot is still listed, but its button is disabled with a fixed dark tint and
	/// nothing is selected, so the detail pane keeps whatever it showed before.
	/// </summary>
	private void SetVIPQuestSlot(bool enable)
	{
		if(QuestManager.quest_list.Count == 0)
		{
			_labelTitle.text = string.Empty;
			_labelDesc.text = string.Empty;
			
			_sprQuestDetailBg.gameObject.SetActive(false);
			_sprTxtReward.gameObject.SetActive(false);
			
			return;
		}
		else {
			_sprQuestDetailBg.gameObject.SetActive(true);
			_sprTxtReward.gameObject.SetActive(true);
		}

		// Clearing the selection here makes the null test below pick the first enabled slot,
		// instead of the count test the other builders use.
		_selectedSlot = null;

		int count = 0;
		
		for (int i = 0; i < QuestManager.quest_list.Count; i++)
		{
			QuestInfoOngoing info = QuestManager.quest_list[i];
			
			if (info.type == "VIP" && info.state != "Complete") {
				
				if (info.isComplete())
				{
					count ++;
				}
				
				GameObject obj = NGUITools.AddChild(_scrollGridList.gameObject, _questSlotTemplate.gameObject);
				
				LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);
				obj.SetActive(true);
				
				QuestSlot questSlot = obj.GetComponent<QuestSlot>();
				questSlot.setData(info);
				_QuestSlotList.Add(questSlot);
				
				if(!enable)
				{
					UIButton but = obj.GetComponent<UIButton>();
					
					UI_Utill.ButtonEnable(but, false, new Color(0.296875f, 0.2890625f, 0.25390625f) ,new Color(0.296875f, 0.2890625f, 0.25390625f));
				}
				else if (_selectedSlot == null)
				{
					SetSelected(questSlot);	
				}
			}
		}
		
		_scrollGridList.Reposition();
		
		_popupTitle.text = LocalizeManager.Translate("퀘스트목록");
	}

	/// <summary>
	/// Claims a reward for either kind of slot. Ongoing quests go through QuestManager; stage-clear
	/// slots send a direct stage reward request. Each callback acts only when rcode is 0, and
	/// otherwise leaves the popup unchanged.
	/// </summary>
	public void OnClickReward(QuestSlot slot)
	{
		if (slot._questIGoingInfo != null) {

			QuestManager.RecvReward(slot._questIGoingInfo.id, delegate(int rcode, JSONObject data) {

				if(rcode == 0)
				{
					//일일클리어 보상을 받았으면 
					if(slot._questIGoingInfo.type == "Daily" && QuestManager.IsClearDailyQuest())
					{
						//일일클리어 조건 업데이트
						QuestInfoOngoing _dailyClear = QuestManager.getQuest("T_4");
						if (_dailyClear != null && _dailyClear.state != "Complete") {
							
							QuestManager.updateQuestEvent("TodayClear", 1);
						}
					}

					// The static quest definition is looked up by id for the reward popup, and the
					// list is rebuilt so the claimed quest no longer qualifies.
					QuestInfo currentQuest = QuestData.GetData (slot._questIGoingInfo.id);

		
					popItemGetList.popQuest(currentQuest, null);

					setData ();
				}
			});
		}
		else if(slot._stageClearInfo != null){
			ClientNet.webServer.REQ_StageReward (slot._stageClearInfo.Stage, "Stage", delegate(int rcode, JSONObject data) {
				
				if(rcode == 0)
				{
					popItemGetList.pop(data, LocalizeManager.Translate("보상을 받았습니다."));
					UI_Utill.RecvReward(data);
					
					if(data.HasField("char_info"))
					{
						JSONObject charInfo = data.GetField("char_info");
						if(charInfo.HasField("level"))
						{	
							// The level from the server is compared with the player's current LV.
							// For example, server level 12 minus local 11 gives 1, which is above
							// 0, so the level-up popup opens; a difference of 0 or less opens
							// nothing.
							int calcLevel = (int)charInfo.GetField("level").n - PlayerHeros.Player.Status.LV;
							if (calcLevel > 0)
								PopLevelUp.pop(charInfo);
						}
					}
					
					// The local clear record is marked rewarded before rebuilding, so
					// SetStageClearQuestSlot's first loop skips this stage without waiting for
					// fresh server data.
					StageClearInfo info = PlayerHeros.GetStageClearInfo (slot._stageClearInfo.Stage);
					info.Reward = true;
					
					setData();
					
					// Red dots are refreshed both on this popup and on the lobby, found from the
					// UI root, so the lobby badge matches the claim.
					MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(this);
					MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
				}
				
			});
		}

	}
	
	/// <summary>
	/// Moves the highlight and rebuilds the detail pane for one of three slot kinds: an ongoing
	/// quest, an acceptable quest, or a stage-clear event. Choosing the slot already selected
	/// returns early and keeps the pane as it is.
	/// </summary>
	public void SetSelected(QuestSlot slot)
	{
		if (_selectedSlot == slot)
			return;

		if (_selectedSlot != null)
			_selectedSlot.setSelect(false);

		_selectedSlot = slot;
		_selectedSlot.setSelect(true);

		for (int i = 0; i<_scrollItems.Count; ++i)
		{
			Destroy(_scrollItems[i]);
		}
		Vector3 pos;
		// Layout cursor: it starts 10 units below the top of the goal background and only moves
		// downward as items are placed.
		float y = -10f;
        if (_selectedSlot._questIGoingInfo != null)
        {
            QuestInfoOngoing info = _selectedSlot._questIGoingInfo;
            _labelTitle.text = info.data.Name;
            _labelDesc.text = info.data.ListDesc;

            _sprQuestDetailBg.gameObject.SetActive(true);
            _sprTxtReward.gameObject.SetActive(true);

			
            // Each goal line is placed under the previous one by subtracting its label height. For
            // example, two 30-high labels move y from -10 to -40 to -70, so the background below
            // gets a height of 70.
            for (int i = 0; i < info.quest.Count; ++i)
            {
                QuestGoalOngoing qgOne = info.quest[i];
                QuestGoalSlot qgSlot = Instantiate(_labelStatusTemplete) as QuestGoalSlot;
                UILabel label = qgSlot.setData(qgOne, _selectedSlot._questInfo, _selectedSlot._questIGoingInfo.isComplete());
                qgSlot.name = i.ToString();
				pos = Vector3.zero;
                pos.y = y;
                addToScroll(_sprQuestDetailBg.gameObject, qgSlot.gameObject, pos);
                y -= label.localSize.y;
            }
            _sprQuestDetailBg.height = (int)(-y);
			// From here y is measured in the scroll view's space: the bottom edge of the goal
			// background, where the reward header goes.
			y = _sprQuestDetailBg.transform.localPosition.y - _sprQuestDetailBg.height;

			pos = _sprTxtReward.transform.localPosition;
			pos.y = y;
			// The reward header is a fixed scene object that is moved, not cloned, so it stays out
			// of _scrollItems and is never destroyed.
			addToScroll(_scrollViewDetail.gameObject, _sprTxtReward.gameObject, pos, false);
			y -= (_sprTxtReward.localSize.y + 10f);

            for (int i = 0; i < info.reward.Count; ++i)
            {
                QuestRewardOngoing qrOne = info.reward[i];
                UISprite rewardTemplate = Instantiate(_sprRewardDetailTemplate) as UISprite;
                UISprite sprRewardIcon = UI_Utill.findGameObjectRecursively(rewardTemplate.gameObject, "sprStar").GetComponent<UISprite>();
                UILabel labelreward = UI_Utill.findGameObjectRecursively(rewardTemplate.gameObject, "labelText").GetComponent<UILabel>();
                if (qrOne.reward_type == "Gold")
                {
                    labelreward.text = "" + qrOne.count;
                }
                else if (MaterialItem.isMaterialType(qrOne.reward_type))
                {
                    MaterialInfo outdata = MaterialData.GetData(qrOne.id);
                    if (outdata != null)
                    {
						
						string tname = string.Empty;
						string aname = string.Empty;
						InvenItemInfo.getIcon(outdata, out tname, out aname);
                        UI_Utill.setTexture(sprRewardIcon, tname, aname, true);
                    }

                    if(qrOne.id.Contains("Core"))
                    {
                        labelreward.text = "" + qrOne.count + " " + LocalizeManager.Translate("조각");
                    }
                    else {
                        labelreward.text = "" + qrOne.count;
                    }
                }
                else if (qrOne.reward_type == "Exp")
                {
                    UI_Utill.setTexture(sprRewardIcon, "invenAtlas", "icon_expup", true);
                    labelreward.text = "" + qrOne.count;
                }
                else if (qrOne.reward_type == "VIPExp")
                {
                    labelreward.text = "" + qrOne.count;
                }
                else if (qrOne.reward_type == "Crystal")
                {
                    UI_Utill.setTexture(sprRewardIcon, "LobbyAtlas", "icon_cristal", true);
                    labelreward.text = "" + qrOne.count;
                }
                else
                {
                    labelreward.text = qrOne.id + qrOne.count;
                }

                // Three cells per row: x = (i % 3) * (width + 2) - 49. For example, with width 50,
                // cells 0, 1 and 2 land at -49, 3 and 55, and cell 3 wraps back to -49.
                int slotPosX = (i % 3);
				slotPosX *= (rewardTemplate.width + 2);
				slotPosX -= 49;
                pos = Vector3.zero;
                pos.x = slotPosX;
                pos.y = y;
                addToScroll(_scrollViewDetail.gameObject, rewardTemplate.gameObject, pos);

                // The row moves down only after a third cell, so a partial last row leaves y at
                // its own top.
                if( i % 3 == 2 )
                {
                    y -=  rewardTemplate.localSize.y;
                }
            }


        }
        else if (_selectedSlot._questInfo != null)
        {
            // Acceptable quests have no progress, so their goal lines use the one-argument setData
            // and show no completion state. Unlike the ongoing branch, this branch does not
            // reactivate the background and reward header.
            QuestInfo info = _selectedSlot._questInfo;
            _labelTitle.text = info.Name;
            _labelDesc.text = info.ListDesc;

            for (int i = 0; i < info.Quest.Count; ++i)
            {
                QuestGoal goalData = info.Quest[i];
               
                QuestGoalSlot qgSlot = Instantiate(_labelStatusTemplete) as QuestGoalSlot;
                UILabel label = qgSlot.setData(goalData);
                qgSlot.name = i.ToString();
                pos = Vector3.zero;
                pos.y = y;
                
                addToScroll(_sprQuestDetailBg.gameObject, qgSlot.gameObject, pos);
                y -= label.localSize.y;
            }

			_sprQuestDetailBg.height = (int)(-y);
			y = _sprQuestDetailBg.transform.localPosition.y - _sprQuestDetailBg.height;
			
			pos = _sprTxtReward.transform.localPosition;
			pos.y = y;
			addToScroll(_scrollViewDetail.gameObject, _sprTxtReward.gameObject, pos, false);
			y -= (_sprTxtReward.localSize.y + 10f);

            for (int i = 0; i < info.Reward.Count; ++i)
            {
                QuestReward qrOne = info.Reward[i];
                UISprite rewardTemplate = Instantiate(_sprRewardDetailTemplate) as UISprite;
                UISprite sprRewardIcon = UI_Utill.findGameObjectRecursively(rewardTemplate.gameObject, "sprStar").GetComponent<UISprite>();
                UILabel labelreward = UI_Utill.findGameObjectRecursively(rewardTemplate.gameObject, "labelText").GetComponent<UILabel>();
                if (qrOne.RewardType == "Gold")
                {
                    labelreward.text = "" + qrOne.Count;
                }
                else if (MaterialItem.isMaterialType(qrOne.RewardType))
                {
                    MaterialInfo outdata = MaterialData.GetData(qrOne.Id);
                    if (outdata != null)
                    {
						string tname = string.Empty;
						string aname = string.Empty;
						InvenItemInfo.getIcon(outdata, out tname, out aname);
						UI_Utill.setTexture(sprRewardIcon, tname, aname, true);

                    }

                    if(qrOne.Id.Contains("Core"))
                    {
                        labelreward.text = "" + qrOne.Count + " " + LocalizeManager.Translate("조각");
                    }
                    else {
                        labelreward.text = "" + qrOne.Count;
                    }
                }
                else if (qrOne.RewardType == "Exp")
                {
                    UI_Utill.setTexture(sprRewardIcon, "invenAtlas", "icon_expup", true);
                    labelreward.text = "" + qrOne.Count;
                }
                else if (qrOne.RewardType == "VIPExp")
                {
                    labelreward.text = "" + qrOne.Count;
                }
                else if (qrOne.RewardType == "Crystal")
                {
                    UI_Utill.setTexture(sprRewardIcon, "LobbyAtlas", "icon_cristal", true);
                    labelreward.text = "" + qrOne.Count;
                }
                else
                {
                    labelreward.text = qrOne.Id + qrOne.Count;
                }

                int slotPosX = (i % 3);
				slotPosX *= (rewardTemplate.width + 2);
				slotPosX -= 49;
                pos = Vector3.zero;
                pos.x = slotPosX;
                pos.y = y;
                addToScroll(_scrollViewDetail.gameObject, rewardTemplate.gameObject, pos);

                if( i % 3 == 2 )
                {
                    y -=  rewardTemplate.localSize.y;
                }
            }

        }
        else if (_selectedSlot._stageClearInfo != null)
        {
            // A stage-clear event has a single goal line built from the event itself, titled with
            // a fixed translated string.
            StageClearEventInfo clearInfo = _selectedSlot._stageClearInfo;
            _labelTitle.text = LocalizeManager.Translate("던전 클리어");
            _labelDesc.text = clearInfo.Desc;



            QuestGoalSlot qgSlot = Instantiate(_labelStatusTemplete) as QuestGoalSlot;
            UILabel label = qgSlot.setData(clearInfo);
            pos = Vector3.zero;
            pos.y = y;

            addToScroll(_sprQuestDetailBg.gameObject, qgSlot.gameObject, pos);
            y -= label.localSize.y;

			// The same height rule as above applies: one line of height h gives a background
			// height of 10 + h.
			_sprQuestDetailBg.height = (int)(-y); 
			y = _sprQuestDetailBg.transform.localPosition.y - _sprQuestDetailBg.height;

			pos = _sprTxtReward.transform.localPosition;
			pos.y = y;
			addToScroll(_scrollViewDetail.gameObject, _sprTxtReward.gameObject, pos, false);
			y -= (_sprTxtReward.localSize.y + 10f);

            for (int i = 0; i < clearInfo.Reward.Count; ++i)
            {
                StageClearReward qrOne = clearInfo.Reward[i];
                UISprite rewardTemplate = Instantiate(_sprRewardDetailTemplate) as UISprite;
                UISprite sprRewardIcon = UI_Utill.findGameObjectRecursively(rewardTemplate.gameObject, "sprStar").GetComponent<UISprite>();
                UILabel labelreward = UI_Utill.findGameObjectRecursively(rewardTemplate.gameObject, "labelText").GetComponent<UILabel>();
                if (qrOne.RewardType == "Gold")
                {
                    labelreward.text = "" + qrOne.Count;
                }
                else if (MaterialItem.isMaterialType(qrOne.RewardType))
                {
                    MaterialInfo outdata = MaterialData.GetData(qrOne.Id);
                    if (outdata != null)
                    {
						string tname = string.Empty;
						string aname = string.Empty;
						InvenItemInfo.getIcon(outdata, out tname, out aname);
						UI_Utill.setTexture(sprRewardIcon, tname, aname, true);
                    }

                    if(qrOne.Id.Contains("Core"))
                    {
                        labelreward.text = "" + qrOne.Count + " " + LocalizeManager.Translate("조각");
                    }
                    else {
                        labelreward.text = "" + qrOne.Count;
                    }
                }
                else if (qrOne.RewardType == "Exp")
                {
                    UI_Utill.setTexture(sprRewardIcon, "invenAtlas", "icon_expup", true);
                    labelreward.text = "" + qrOne.Count;
                }
                else if (qrOne.RewardType == "VIPExp")
                {
                    labelreward.text = "" + qrOne.Count;
                }
                else if (qrOne.RewardType == "Crystal")
                {
                    UI_Utill.setTexture(sprRewardIcon, "LobbyAtlas", "icon_cristal", true);
                    labelreward.text = "" + qrOne.Count;
                }
                else
                {
                    labelreward.text = qrOne.Id + qrOne.Count;
                }

                int slotPosX = (i % 3);
                slotPosX *= (rewardTemplate.width + 2);
                slotPosX -= 49;
                pos = Vector3.zero;
                pos.x = slotPosX;
                pos.y = y;
                addToScroll(_scrollViewDetail.gameObject, rewardTemplate.gameObject, pos);

                if (i % 3 == 2)
                {
                    y -= rewardTemplate.localSize.y;
                }
            }
        }
	}

	/// <summary>
	/// Reparents go under parent at local position pos, with identity rotation and unit scale, so
	/// the clone does not inherit the template's transform. It also takes the parent's layer so it
	/// draws with the rest of the pane. Pass false for objects that must survive the next
	/// SetSelected.
	/// </summary>
	public void addToScroll(GameObject parent, GameObject go, Vector3 pos, bool addDeleteList = true)
	{
		if ( addDeleteList) {
			_scrollItems.Add(go);
		}
		
		Transform tr = go.transform;
		tr.parent = parent.transform;
		tr.localPosition = pos;
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;
		
		go.layer = parent.layer;
	}

	/// <summary>
	/// The tab sound always plays, but the list is rebuilt only when the tab actually changes.
	/// </summary>
	public void OnClickNormal()
	{
		AudioLive.PlayClip ("U_tab");

		if ( _tabState != 0 )
		{
			_tabState = 0;
			
			setData();
		}
		
	}
	
	public void OnClickDaily()
	{
		AudioLive.PlayClip ("U_tab");

		if ( _tabState != 1 )
		{
			_tabState = 1;
			
			setData();
		}
	}
	
	/// <summary>
	/// Without the VIP buff, a message box opens but the tab still switches. setData then lists the
	/// VIP quests with disabled buttons.
	/// </summary>
	public void OnClickVIP()
	{
		//VIP 퀘스트 오픈 조건
		if(BuffManager.GetUsingVipBuff("VipQuestOpenBuff") == null)
		{
			popMsgBox.Pop(LocalizeManager.Translate("VIP 퀘스트 오픈 제한"), "MT_OK", null, null,null);

		}

		AudioLive.PlayClip ("U_tab");

		if ( _tabState != 2 )
		{
			_tabState = 2;
			
			setData();
		}
	}

	public void OnClickGiveup()
	{
	}
	
	/// <summary>
	/// Destroying the popup object triggers OnDestroy, which re-enables the joystick and removes
	/// the back-key handler.
	/// </summary>
	public void OnClickClose()
	{
		NGUITools.Destroy(this.gameObject);
	}

	/// <summary>
	/// Call order matters: visibility reset, template parking, slot removal, the tab's builders,
	/// grid reposition, empty-state check, then red dot refresh. The empty-state check sees only
	/// slots created synchronously.
	/// </summary>
	public void setData()
	{
		_questDescWidget.gameObject.SetActive (true);
		_sprNoQuest.gameObject.SetActive (false);
		
		//empty prefab template
		_questSlotTemplate.gameObject.SetActive(false);
		// The template is deactivated and kept under the popup root rather than the grid, so
		// clones start inactive and the template is never laid out as a slot.
		_questSlotTemplate.gameObject.transform.parent = transform;

		LocalizeManager.PrefabTranslate (_questSlotTemplate.gameObject);

		_popupTitle.text = LocalizeManager.Translate("퀘스트목록");		
		
		removeAllSlot();


		
		if(_tabState == 0)
		{
			// OrderNum is reset before the three tab-0 builders run, and the list is then sorted
			// by each slot's SlotNum. The selection was made on the first slot created, before
			// this sort.
			QuestSlot.OrderNum = 0;

			SetTutorialQuestSlot();
			SetStageClearQuestSlot();
			SetNormalQuestSlot();

			_QuestSlotList = _QuestSlotList.OrderBy(slot => slot.SlotNum).ToList();
		}

		else if(_tabState == 1)
		{
			SetDailyQuestSlot();
		}
		else if(_tabState == 2)
		{
			//VIP 퀘스트 오픈 조건
			SetVIPQuestSlot(!(BuffManager.GetUsingVipBuff("VipQuestOpenBuff") == null));
		}

		_scrollGridList.Reposition();
		
		// With no slots, the detail widget is swapped for the no-quest sprite.
		if(_QuestSlotList.Count == 0)
		{
			_questDescWidget.gameObject.SetActive (false);
			_sprNoQuest.gameObject.SetActive (true);
		}
		else {
			_questDescWidget.gameObject.SetActive (true);
			_sprNoQuest.gameObject.SetActive (false);
		}
		
		// Badges under the popup are removed and then recomputed from the rebuilt slots.
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot (gameObject);
		MonoSingleton<RedDotMgr>.instance.UpdateRedDot (gameObject);
	}

	public QuestSlot GetQuestSlot(int index)
	{
		// Returns null when index is at or past the slot count, using the sorted order on tab 0.
		if(_QuestSlotList.Count <= index)
		{
			return null;
		}

		return _QuestSlotList[index];
	}

	/// <summary>
	/// Matches by quest id. A slot's acceptable-quest id is checked before its ongoing-quest id,
	/// and the first match in list order is returned.
	/// </summary>
	public QuestSlot GetQuestSlot(string id)
	{
		foreach(QuestSlot item in _QuestSlotList)
		{
			string key = string.Empty;
			if( item._questInfo != null )
			{
				key = item._questInfo.Id;
			}
			else if( item._questIGoingInfo != null)
			{
				key = item._questIGoingInfo.id;
			}
			
			if(key == id)
			{
				return item;
			}
		}
		
		return null;
	}
}
