/*
 * Runs a dungeon sweep and shows its results. The static pop sends the ticket request, records
 * quest kills, then creates this popup and hands it the server response. SetDataCo animates the
 * EXP bar across any level gain, lists one slot per run and then an extra-reward slot, applies
 * stamina, item and quest updates, and asks the server for the stage's new limits so
 * DungeonInfoDialog can refresh. The static _stage and _count carry the request's stage key and
 * run count into the coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public class PopSweepField : MonoBehaviour {

	public InvenCharacter _charIcon;
	public UISlider _prgsEXP;
	public UILabel _labelGold;
	public UIGrid _scrollGrid;
	public UIScrollBar _scrollBar;
	public UIScrollView _scrollView;
	public SweepSlot _sweepSlotTemplate;
	public UIWidget _sweepCompletePad;

	private static string _stage;
	private static int _count;

	public static void pop(DungeonInfo aData, int map_group, int map_sub, int grade_num, int count, bool crystal)
	{
		ClientNet.webServer.REQ_StageTicket(map_group, map_sub, grade_num, count, crystal, (rcode, data) =>
		{
			// On a non-zero result code no popup is created and no quest progress is recorded.
			if (rcode != 0) return;

			_stage = map_group.ToString() + "_" + map_sub + "_" + grade_num;
			_count = count;

			GradeInfo gradeInfo = aData.GradeData[grade_num - 1];
			// Each monster of the grade counts once per run, so 3 monsters and 5 runs record 15
			// kills, applied together by the following update.
			for (int i = 0, nCount = gradeInfo.Monsters.Count;i < nCount;i++)
			{
				for (int j = 0; j < count; ++j)
				{
					QuestManager.addKillMonsterTemporary(gradeInfo.Monsters[i].Id);
				}
			}
			QuestManager.updateQuestWithTemporary();

			GameObject aPopObj = NGUIScene.AddChild("Prefabs/UI/world/PopSweepField");
			PopSweepField aPop = aPopObj.GetComponent<PopSweepField>();
			aPop.SetData(data);			
		});
	}

	// Use this for initialization
	void Start () {

		// Fades the popup in from alpha 0 to 1 over 0.7 seconds.
		UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0f, 1f);

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

	}
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

	}

	public void OnClickClose()
	{
		NGUITools.Destroy(gameObject);
	}
	public void SetData(JSONObject data)
	{
		StartCoroutine(SetDataCo(data));
	}

	/// <summary>
	/// After more than two slots the view scrolls to its far end so the newest slot stays in sight.
	/// </summary>
	public void DelayReposition(int nCount)
	{
		_scrollGrid.Reposition();
		if (nCount > 2)
		{
			_scrollBar.value = 1;
			_scrollView.UpdateScrollbars();
			_scrollView.SetDragAmount(0, 1, false);
		}
	}

	IEnumerator SetDataCo(JSONObject data)
	{
		
		WaitPrgs.show(false,false);
		
		_charIcon.SetActor(PlayerHeros.Player, this.gameObject);	
		
		int level = PlayerHeros.Player.Status.LV;
		// -1 marks values missing from the response.
		int gold = -1;
		int exp = -1;
		int stamina = -1;
		int friend_point = -1;
		
		int earn_exp = -1;
		int earn_gold = -1;
		
		LevelExpInfo aData = LevelExpData.GetData(PlayerHeros.Player.Status.LV);
		// Fraction of the current level: EXP minus the total at the level's start, divided by the
		// EXP the level needs; with Acc_Exp 1000, Req_Exp 400 and EXP 800 this is (800 - 600) /
		// 400 = 0.5.
		_prgsEXP.value = (float)(PlayerHeros.EXP - (aData.Acc_Exp - aData.Req_Exp)) / (float)aData.Req_Exp;
		_sweepSlotTemplate.gameObject.SetActive(false);
		_sweepSlotTemplate.transform.parent = transform;
		_sweepCompletePad.gameObject.SetActive(false);
		
		JSONObject charInfo = data["char_info"];
		if (charInfo.HasField("stamina_prog_time"))			
			PlayerHeros.NextStaminaTime	= (int)charInfo["stamina_prog_time"].n;
		
		if (charInfo.HasField("level"))			level = (int)charInfo["level"].n;
		if (charInfo.HasField("gold"))			gold = (int)charInfo["gold"].n;
		if (charInfo.HasField("exp"))			exp	= (int)charInfo["exp"].n;
		if (charInfo.HasField("stamina"))		stamina	= (int)charInfo["stamina"].n;
		if (charInfo.HasField("friend_point"))	friend_point = (int)charInfo["friend_point"].n;
		if (charInfo.HasField("earn_exp"))		earn_exp = (int)charInfo["earn_exp"].n;
		if (charInfo.HasField("earn_gold"))		earn_gold = (int)charInfo["earn_gold"].n;
		
		if (earn_gold > 0)
			_labelGold.text	= earn_gold.ToString();
		else
			_labelGold.text	= "0";
		
		yield return new WaitForSeconds(0.5f);
		
		gameObject.AddComponent<TELSAVANTweenNum>();
		// Each level gained fills the bar to 1 and restarts it at 0; only the final pass tweens to
		// the fraction of the new level, so a gain of 1 runs two passes.
		int lvGap = level - PlayerHeros.Player.Status.LV;
		float curValue = _prgsEXP.value;
		float toValue = 1f;
		while (true)
		{
			if (lvGap == 0)
			{
				LevelExpInfo levelData = LevelExpData.GetData(level);
				toValue	= (float)(exp - (levelData.Acc_Exp - levelData.Req_Exp)) / (float)levelData.Req_Exp;
			}
			else
			{
				toValue = 1f;
			}
			
			TELSAVANTweenNum tween = TELSAVANTweenNum.Begin(gameObject, 0.5f, curValue, toValue);
			tween.onValueChangedCall.Add((float value) => { 
				_prgsEXP.value = value;
			});
			
			while (_prgsEXP.value != toValue) yield return null;
			
			lvGap--;
			if (lvGap < 0)
				break;
			
			curValue = 0;
			
			yield return null;
		}
		// Local EXP is only updated once the animation is done.
		PlayerHeros.EXP = exp;
		
		UI_Utill.RecvReward(data);
		
		_charIcon.setTopString(level.ToString());
		
		
		//do stuff with data
		Vector3 pos = Vector3.zero;
		int index = -1;

		JSONObject dropInfo = null;
		
		JSONObject ticket_drop_item = data["ticket_drop_item"];

		for (int j = 0, nCount = ticket_drop_item.Count; j < nCount; ++j)
		{
			JSONObject oneField = ticket_drop_item[j]["item_data"];

			index++;
			GameObject child = NGUITools.AddChild(_scrollView.gameObject, _sweepSlotTemplate.gameObject);
			child.gameObject.SetActive(true);
			child.name = UI_Utill.GetIndexName(index);
			// Each run gets 120 units of height, shifted by 60 for every full row of six items
			// past the first; 8 items give (7 / 6) * 60 = 60.
			pos.y = -index * 120 + (oneField.Count - 1) / 6 * 60;
			child.transform.localPosition = pos;

			DelayReposition(index);

			bool isSetSlot = false;

			SweepSlot slot = child.GetComponent<SweepSlot>();
			slot._labelTitle.text = string.Format(LocalizeManager.Translate("{0}회차 소탕"), (j + 1).ToString());
			slot.SetData(oneField, () =>
			{
				isSetSlot = true;
			});

			// Waits for the slot to report it is filled, so runs appear one after another.
			while(true)
			{
				if (isSetSlot)
					break;
				yield return null;
			}
		}
		index++;
		_sweepCompletePad.gameObject.SetActive(true);
		_sweepCompletePad.name = UI_Utill.GetIndexName(index);
		// The completion pad goes right after the last run.
		pos.y = -index * 120;
		_sweepCompletePad.transform.localPosition = pos;

		DelayReposition(index);

		yield return new WaitForSeconds(1.01f);

		dropInfo = data["ticket_normal_drop"];
		
		// The hidden template itself is reused as the extra-reward slot.
		_sweepSlotTemplate.gameObject.SetActive(true);
		_sweepSlotTemplate._labelTitle.text = LocalizeManager.Translate("추가 보상");
		_sweepSlotTemplate.name = UI_Utill.GetIndexName(index);
		_sweepSlotTemplate.SetData(dropInfo, () =>
		{
		});
		pos.y = -index * 120;
		_sweepSlotTemplate.transform.localPosition = pos;
		index++;

		DelayReposition(index);
		
		GradeInfo aGradeData = DungeonInfoDialog._aData.GradeData[DungeonScene.ms_DungeonGradeID - 1];
		
		// Stamina drops by the grade's energy for each returned run, floored at 0; energy 6 and 10
		// runs remove 60.
		PlayerHeros.CurStamina -= aGradeData.Energy * ticket_drop_item.Count;
		if (PlayerHeros.CurStamina < 0)
			PlayerHeros.CurStamina = 0;
		
		WaitPrgs.hide();
		
		// show level up
		if (charInfo.HasField("level") && (PlayerHeros.Player.Status.LV < (int)charInfo["level"].n))			
		{
			PopLevelUp.pop(charInfo);
		}
		
		// One Clear_Dungeon item is removed per returned run.
		PlayerInventory.RemoveMaterialItemByID("Clear_Dungeon", ticket_drop_item.Count);

		QuestManager.updateSomeQuestFromSrv(data);

		// Grade 1 counts as a normal clear, grade 2 as both normal and magic; every grade also
		// counts toward the stage event.
		if (DungeonScene.ms_DungeonGradeID == 1)
		{
			QuestManager.updateQuestEvent("NormalStageClear", _count);
		}
		else if (DungeonScene.ms_DungeonGradeID == 2)
		{
			QuestManager.updateQuestEvent("NormalStageClear", _count);
			QuestManager.updateQuestEvent("MagicStageClear", _count);
		}
		QuestManager.updateQuestEvent("Stage", _count, _stage);

		// Fetches the stage's new daily limits and fills the open dungeon dialog again with them.
		ClientNet.webServer.REQ_StageCheck(DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID, (rcode, dataa) =>
		{
			if (rcode == 0)
			{
				int limit = (int)dataa["stage_info"]["limit"].n;
				int max_limit = (int)dataa["stage_info"]["max_limit"].n;
				DungeonInfoDialog ddd = UI_Utill.GetComponentFromRoot<DungeonInfoDialog>();
				ddd.SetData(DungeonInfoDialog._aData,limit,max_limit);
			}
		});

		#region 퀘스트 알리미 RedDot
		MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>());
		#endregion
	}
}
