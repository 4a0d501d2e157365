/*
 * Dialog for one dungeon grade: difficulty pips, monsters, drop items, energy cost and today's
 * attempt counts, plus actions for entering, resetting the daily limit and sweeping. SetData is
 * the entry point: it opens the dialog, stores the counts, lays out the sweep controls through
 * SetSweep, then fills the UI from the selected grade. The dungeon is identified by the static
 * DungeonScene ids, and the static _aData, _curCount and _maxCount are shared with PopSweepField,
 * which calls SetData again after a sweep. The sweep handlers check for a three-star clear and
 * remaining attempts before choosing between sweep tickets and crystals.
 */
using UnityEngine;
using System.Collections.Generic;

public class DungeonInfoDialog : MonoBehaviour
{
	/// <summary>
	/// Static so the sweep popup can read the current dungeon's grade data after this dialog starts
	/// a sweep.
	/// </summary>
	[HideInInspector]
	public static DungeonInfo _aData;
	/// <summary>
	/// Remaining and maximum attempts for today; SetData and a successful reset write them, and the
	/// sweep checks read _curCount.
	/// </summary>
	[HideInInspector]
	public static int _curCount;
	[HideInInspector]
	public static int _maxCount;

	public UITexture m_DungeonTexture;

	/// <summary>
	/// One object per difficulty pip; SetData activates the first Difficulty of them.
	/// </summary>
	public GameObject[] m_Grades = new GameObject[5]; 

	public UILabel m_Energy;
	public UILabel m_Title;

	public InvenCharacter[] m_Monsters = new InvenCharacter[5];
	public InvenItemInfo[] m_DropItemSlots = new InvenItemInfo[5];

	public UIWidget m_sweepRoot;
	public UILabel m_lblSweepCount;
	public UIButton m_btnOneSweep;
	public UIButton m_btnMultiSweep;
	/// <summary>
	/// Number of runs for the multi-sweep button, worked out by SetSweep and read by
	/// OnClick10Sweep.
	/// </summary>
	private int m_sweepCount;

	public UIButton m_btnInitLimit;
	public UILabel m_LimitCount;

	public UIButton m_btnEnter;

	/// <summary>
	/// Energy cost of the selected grade, written by SetData and shown negated in m_Energy.
	/// </summary>
	public static int NeedStamina = 0;

	void OnEnable()
	{

		// The back key closes this popup only while it is active; both disable and destroy remove
		// the handler.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, Close);

	}
	void OnDisable()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, Close);
	}
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, Close);
	}

	public virtual void Open()
	{
		// Asks the lobby panel, when one exists, to hide items before the dialog is shown.
		LobbyMain aLobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (aLobbyMain != null)
		{
			aLobbyMain.HideItem(510);
		}
		gameObject.SetActive(true);
	}

	public void Close()
	{
		// Restores the lobby's world-head-only hiding, then destroys the dialog instead of only
		// deactivating it.
		LobbyMain aLobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (aLobbyMain != null)
		{
			aLobbyMain.HideItem((int)LobbyMain.HideType.WORLD_HEAD_ONLY);
		}
		Destroy(gameObject);
	}

	public void OnClickInitLimit()
	{
		int minVipLv = 2;
		
		// Resetting needs VIP level 2; below that the OK button leads to the crystal shop.
		if (VIP_Manager.vip_lv < minVipLv)
		{
			var text_vip = LocalizeManager.Translate("VIP 2 레벨 이상부터, 던전을 초기화 할 수 있습니다.");
			var msgBox = popMsgBox.Pop(text_vip, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				PopShop.pop(false, "crystal");
			});
			msgBox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
		}
		else
		{
			// No resets left today, so only a message is shown.
			if (VIP_Manager.dungeon_reset_count == 0)
			{
				popMsgBox.Pop("오늘 초기화 모두 소진", popMsgBox.MT_NO_BTN, null);
				return;
			}
			
			// Stage key in the form group_sub_grade, for example 3_2_1, sent along with the
			// purchase.
			string aStage = DungeonScene.ms_DungeonGroupID.ToString() + "_" + DungeonScene.ms_DungeonSubID + "_" + DungeonScene.ms_DungeonGradeID;	

			// Resets already used today are the maximum minus those left, floored at 0; the next
			// product is one past that, so max 3 with 2 left gives ProductResetStage_2.
			int aResetCount = VIP_Manager.max_dungeon_reset_count - VIP_Manager.dungeon_reset_count;
			if (aResetCount < 0)
			{
				aResetCount = 0;
			}
			
			ProductPriceInfo aPrice = ProductData.GetProductBySubID("ProductResetStage_" + (aResetCount + 1));
			var aText = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, 일일 도전 횟수를 초기화 합니다.", aPrice.Price);
			aText += "\n\n";
			aText += LocalizeManager.Translate("오늘의 초기화 횟수 {0}/{1}", aResetCount, VIP_Manager.max_dungeon_reset_count);
			var msgBox = popMsgBox.Pop(aText, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				BuyingUtill.BuyProductNoPop(aPrice, aStage, (rcode, data) =>
				{
					if (rcode != 0)
					{
						return;
					}
					// The server answers with the new attempt count, which becomes both the
					// current and the maximum value, and the reset button is hidden.
					string aKey = data["drop_item"]["reset"][0]["id"].str;
					int aCount = (int)(data["drop_item"]["reset"][0]["count"].n);
					_maxCount = aCount;
					_curCount = aCount;
					m_btnInitLimit.gameObject.SetActive(false);
					m_LimitCount.text = LocalizeManager.Translate("오늘 횟수 : {0}/{1}", _maxCount, _maxCount);
				});
			});
		}
	}

	public virtual void OnEnter()
	{
		if (WorldmapScene.instance != null)
		{
			WorldmapScene.instance.OnEnter();
		}
	}

	public void OnClickSweep()
	{
		StageClearInfo info = PlayerHeros.GetStageClearInfo(DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID);
		// Sweeping is only allowed on stages cleared with a score of 3.
		if (info.Score != 3)
		{
			string aString = LocalizeManager.Translate("3성스코어 소탕권 사용 가능");
			var aPop = popMsgBox.Pop(aString, popMsgBox.MT_NO_BTN, null);
			return;
		}
		// Grades other than normal (id 1) also need attempts left today.
		if (DungeonScene.ms_DungeonGradeID != 1 && _curCount <= 0)
		{
			string text = LocalizeManager.Translate("영웅 던전 티켓 소진");
			text += "\n"; 
			text += LocalizeManager.Translate("VIP 2 레벨 이상부터, 던전을 초기화 할 수 있습니다.");	
			var msgBox = popMsgBox.Pop(text, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				PopShop.pop(false, "crystal");
			});
			msgBox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
			return;
		}

		// Without a Clear_Dungeon item one run is paid with crystals; otherwise one ticket sweep
		// is requested directly.
		MaterialItem aItem = PlayerInventory.GetItemByID("Clear_Dungeon") as MaterialItem;
		if(aItem==null)
		{
			SweepWithCrystal(1);
		}
		else
		{
			PopSweepField.pop(_aData, DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID, 1, false);
		}



	}

	void SweepWithCrystal(int nCount)
	{
		var info = PlayerHeros.GetStageClearInfo(DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID);
		// 3성 클리어
		if (info.Score != 3)
		{
			string aString = LocalizeManager.Translate("3성스코어 소탕권 사용 가능");
			var aPop = popMsgBox.Pop(aString, popMsgBox.MT_NO_BTN, null);
			return;
		}
		int req_vip = -1;
		// CheckLimit decides whether a paid sweep is allowed and fills req_vip with the level
		// required; when it is refused and req_vip stays at 0 or below, nothing is shown.
		if (VIP_Manager.CheckLimit("CrystalDungeonTicket", ref req_vip))
		{
			// One crystal per run, so a ten-run sweep costs 10.
			int aPrice = 1 * nCount;
			var text = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, 던전을 {1}회 소탕합니다.", aPrice, nCount);
			popMsgBox.Pop(text, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				PopSweepField.pop(_aData, DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID, nCount, true);
			});
		}
		else if (req_vip > 0)
		{
			// not yet vip level
			var text = LocalizeManager.Translate("VIP {0} 레벨 이상부터, 유료 소탕 가능합니다.", req_vip);
			var msgBox = popMsgBox.Pop(text, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				PopShop.pop(false, "crystal");
			});
			msgBox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
		}
	}

	public void OnClick10Sweep()
	{
		var info = PlayerHeros.GetStageClearInfo(DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID);
		// 3성 클리어
		if (info.Score != 3)
		{
			string aString = LocalizeManager.Translate("3성스코어 소탕권 사용 가능");
			var aPop = popMsgBox.Pop(aString, popMsgBox.MT_NO_BTN, null);
			return;
		}
		// The multi-run sweep needs VIP level 4.
		var req_vip_level = 4;
		if (VIP_Manager.vip_lv < req_vip_level)
		{
			string aString = LocalizeManager.Translate("VIP 레벨 제한", req_vip_level);
			var msgBox = popMsgBox.Pop(aString, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				PopShop.pop(false, "crystal");
			});

			msgBox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
			return;
		}
		if (DungeonScene.ms_DungeonGradeID != 1 && _curCount <= 0)
		{
			string text = LocalizeManager.Translate("영웅 던전 티켓 소진");
			text += "\n";
			text += LocalizeManager.Translate("VIP 2 레벨 이상부터, 던전을 초기화 할 수 있습니다.");
			var msgBox = popMsgBox.Pop(text, popMsgBox.MT_OK_CANCEL, (o) =>
			{
				PopShop.pop(false, "crystal");
			});
			msgBox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
			return;
		}

		MaterialItem aItem = PlayerInventory.GetItemByID("Clear_Dungeon") as MaterialItem;
		if (aItem == null)
		{
			// m_sweepCount comes from the last SetSweep call, so SetSweep has to run before this
			// button is usable.
			SweepWithCrystal(m_sweepCount);
		}
		else
		{
			// normal
			if (DungeonScene.ms_DungeonGradeID == 1)
			{
													PopSweepField.pop(_aData,
													  DungeonScene.ms_DungeonGroupID,
													  DungeonScene.ms_DungeonSubID,
													  DungeonScene.ms_DungeonGradeID,
													  m_sweepCount, false);
			}
			// hero, legend
			else
			{
				// Hero and legend ticket sweeps use all remaining attempts rather than
				// m_sweepCount.
				if (_curCount > 0)
				{
													PopSweepField.pop(_aData,
													  DungeonScene.ms_DungeonGroupID,
													  DungeonScene.ms_DungeonSubID,
													  DungeonScene.ms_DungeonGradeID,
													  _curCount, false);
				}
				else
				{
					popMsgBox.Pop(LocalizeManager.Translate("영웅 던전 티켓 소진"), "MT_OK", null);
				}
			}
		}
	}
	public void SetSweep()
	{
		// Dialog variants without the ticket label skip all sweep layout.
		if (m_lblSweepCount == null)
		{
			return;
		}
		string aStage = DungeonScene.ms_DungeonGroupID.ToString() + "_" + DungeonScene.ms_DungeonSubID + "_" + DungeonScene.ms_DungeonGradeID;
		// Sweeping is hidden until the stage has been cleared once.
		if (!PlayerHeros.IsStageClear(aStage))
		{
			m_sweepRoot.gameObject.SetActive(false);
			return;
		}

		m_sweepRoot.gameObject.SetActive(true);

		MaterialItem aItem = PlayerInventory.GetItemByID("Clear_Dungeon") as MaterialItem;
		int aCount = 0;
		if (aItem != null)
		{
			aCount = aItem.Count;
		}
		UILabel m_lblSweepCost = UI_Utill.GetComponentRecursively<UILabel>(m_btnMultiSweep.gameObject, false);
		UILabel m_lblSweepOneCost = UI_Utill.GetComponentRecursively<UILabel>(m_btnOneSweep.gameObject, false);
		// normal
		if (DungeonScene.ms_DungeonGradeID == 1)
		{

			// Normal grade runs as many tickets as are held, up to 10; with no tickets it falls
			// back to 10, for example 4 tickets give 4 and 0 give 10.
			m_sweepCount = aCount > 10 ? 10 : aCount;
			if (m_sweepCount == 0)
				m_sweepCount = 10;

			m_lblSweepCost.text = LocalizeManager.Translate("{0}회 소탕", m_sweepCount);
			
		}
		// hero, legend
		else
		{
			int curVipLevel = VIP_Manager.vip_lv;

			// Hero and legend take the smallest of tickets held, 10 and attempts left; for example
			// 7 tickets with 2 attempts give 2, 0 tickets with 2 attempts give 2, and 5 tickets
			// with 0 attempts give 3.
			m_sweepCount = aCount > 10 ? 10 : aCount;
			m_sweepCount = m_sweepCount > _curCount ? _curCount : m_sweepCount; // 10회는 현재 지역 도전 모드에 대한 횟수를 넘어서면 안됨

			if (m_sweepCount == 0) // 소탕권아이템개수가 0이면..
			{
				if (_curCount > 0)
					m_sweepCount = _curCount; // 지역 도전권이 있으면 도전권으로 플레이 하는 경우
				else
					m_sweepCount = 3; // 도전 횟수가 없으면 도전권 소진
			}
			m_lblSweepCost.text = LocalizeManager.Translate("{0}회 소탕", m_sweepCount);
		}
		if (aItem == null)
		{
			m_lblSweepCount.text = LocalizeManager.Format("{0}:{1}", LocalizeManager.Translate("소탕권"), "0");
		}
		else
		{
			m_lblSweepCount.text = LocalizeManager.Format("{0}:{1}", LocalizeManager.Translate("소탕권"), aItem.Count);
		}
	}

	public virtual void SetData(DungeonInfo aData, int curCount, int maxCount)
	{
		// Open runs first so the object is active before its widgets are filled.
		Open();
		_curCount = curCount;
		_maxCount = maxCount;

		// A maximum of 0 or less means no daily limit is shown and no reset is offered.
		if (maxCount <= 0)
		{
			m_LimitCount.text = string.Empty;
			if (m_btnInitLimit != null)
			{
				m_btnInitLimit.gameObject.SetActive(false);
			}
		}
		else
		{
			m_LimitCount.text = LocalizeManager.Translate("오늘 횟수 : {0}/{1}", curCount, maxCount);
			if (m_btnInitLimit != null)
			{
				// 던전 초기화 버튼 노출 조건 : 모두 소진시..
				if (_curCount == 0)
				{
					m_btnInitLimit.gameObject.SetActive(true);
				}
				else
				{
					m_btnInitLimit.gameObject.SetActive(false);
				}
			}
		}
		// SetSweep only needs the static stage ids and inventory, so it can run before _aData is
		// stored.
		SetSweep();

		_aData = aData;
		// Grade ids start at 1 while GradeData starts at 0.
		GradeInfo aData2 = _aData.GradeData[DungeonScene.ms_DungeonGradeID - 1];
		if (aData2 == null)
			return;
		for (int i = 0; i < 5; ++i)
		{
			m_Grades[i].SetActive(i < aData2.Difficulty);
		}
		m_Title.text = _aData.Name;
		// Stores the scene to load when the player enters this dungeon.
		WorldmapScene.m_SelectFieldScene = _aData.SceneName;

		int nMonsterCount = aData2.Monsters.Count;

		for (int i = 0; i < 5; ++i)
		{
			if (nMonsterCount <= i)
			{
				m_Monsters[i].gameObject.SetActive(false);

			}
			else
			{
				// The first listed monster is flagged as the boss in its stat data.
				JSONObject Status = new JSONObject();
				Status.AddField("Grade", aData2.Monsters[i].Grade);
				Status.AddField("Level", aData2.Monsters[i].Level);
				if (i == 0)
					Status.AddField("IsBoss", true);
				else
					Status.AddField("IsBoss", false);

				m_Monsters[i]._statData = Status;

				m_Monsters[i].SetEnemyData(aData2.Monsters[i].Id,null,string.Empty);
				m_Monsters[i].setGrade(aData2.Monsters[i].Grade);
				m_Monsters[i].setTopString(aData2.Monsters[i].Level.ToString());

			}
		}

		// 드랍 아이템 슬롯 초기화
		for (int i = 0; i < 5; ++i)
			m_DropItemSlots[i].gameObject.SetActive(false);

		// Each grade id list is paired with the item type passed to its drop slots.
		Dictionary<List<string>, string> dropItems = new Dictionary<List<string>, string>();
		dropItems.Add(aData2.MonsterCore, "Material");
		dropItems.Add(aData2.UniqueCore, "Material");
		dropItems.Add(aData2.Weapon, "Weapon");
		dropItems.Add(aData2.Armor, "Armor");
		dropItems.Add(aData2.Accessory, "Accessory");
		dropItems.Add(aData2.Material, "Material");

		// Counts filled slots across all the lists, so later lists only get the slots the earlier
		// ones left.
		int nCount = 0;
		foreach (var item in dropItems)
		{
			string aType = item.Value;
			List<string> aIds = item.Key;
			// Only five slots exist; drop ids beyond them are not shown.
			foreach (string id in aIds)
			{
				if (nCount >= m_DropItemSlots.Length)
					break;
				m_DropItemSlots[nCount].gameObject.SetActive(true);
				m_DropItemSlots[nCount].SetData(id, aType, 1, gameObject, "icon");
				m_DropItemSlots[nCount].setEquip_able(true);
				nCount++;
			}

		}

		Texture2D aTex = ResourceDB.GetTextureData(_aData.Img);
		m_DungeonTexture.mainTexture = aTex;
		NeedStamina = aData2.Energy;
		// Energy is shown as a negative number to mark it as a cost.
		m_Energy.text = (-NeedStamina).ToString();

		// The event goes out only after the dialog has been filled.
		EventManager.dispatchEvent("OnOpenDungeonInfoDialog", null);
	}
}
