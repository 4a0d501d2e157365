/*
 * Writes the progress text for one quest goal onto the UILabel on the same GameObject, and sends a
 * click on that line to the place where the goal can be worked on. Each of the three setData
 * overloads stores its source object in its own field. OnClick checks those fields in a fixed
 * order: the ongoing goal first, then the stage event, then the static goal. The route therefore
 * depends on which field is set, not on which overload ran last. Labels read "name (done/needed)
 * ", and the optional OK button is hidden when the goal is complete or its destination is not yet
 * reachable.
 */
using System;
using UnityEngine;

public class QuestGoalSlot : MonoBehaviour
{
	/// <summary>
	/// Optional button; every hide step checks it for null first.
	/// </summary>
	public UIButton _btnOK;
	/// <summary>
	/// Set by the ongoing-goal overload and checked first in OnClick.
	/// </summary>
	private QuestGoalOngoing _questGoalOnGoing;
	private QuestGoal _questGoal = null;
	private QuestInfo _questInfo;
	private StageClearEventInfo _stageInfo;
	/// <summary>
	/// Returns the label it filled so the caller can use it. It branches on the quest's Type first,
	/// then on the goal's clear_type. For example, a Monster goal with count 3 and clear_count 10
	/// becomes "Name (3/10) ".
	/// </summary>
	public UILabel setData(QuestGoalOngoing questGoal, QuestInfo data, bool isComplete)
	{
		// Set by branches whose destination is locked; it is combined with isComplete in the final
		// hide step.
		bool bDisableButton = false;
		this._questGoalOnGoing = questGoal;
		this._questInfo = data;
		UILabel label = base.GetComponent<UILabel>();
		// Tutorial quests show only the description with no counter, and their button is always
		// hidden.
		if (data.Type == "Tutorial")
		{
			label.text = questGoal.data.Desc;
			bDisableButton = true;
		}
		else if (MaterialItem.isMaterialType(this._questGoalOnGoing.clear_type))
		{
			// For material goals, progress comes from the inventory stack count, not the goal's
			// count field. Owning 4 of 5 shows "Name (4/5) ", and owning none shows "(0/5)".
			MaterialInfo materialInfo = MaterialData.GetData(this._questGoalOnGoing.clear_id);
			MaterialItem materialItem = PlayerInventory.GetItemByID(this._questGoalOnGoing.clear_id, false) as MaterialItem;
			if (materialItem == null)
			{
				label.text = materialInfo.Name + " (0/" + this._questGoalOnGoing.clear_count + ") ";
			}
			else
			{
				label.text = string.Concat(new object[]
				{
					materialInfo.Name,
					" (",
					materialItem.Count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else if (this._questGoalOnGoing.clear_type == "Monster")
		{
			MonsterEnemyInfo monsterInfo = MonsterEnemyData.GetData(this._questGoalOnGoing.clear_id);
			// Unknown monster data logs the id, clears the text and returns early, skipping the
			// final hide step, so the button keeps its current state.
			if (monsterInfo == null)
			{
				TELSAVAN.LogError("MonsterEnemyData.GetData " + this._questGoalOnGoing.clear_id);
				label.text = string.Empty;
				return label;
			}
			label.text = string.Concat(new object[]
			{
				monsterInfo.Name,
				" (",
				this._questGoalOnGoing.count,
				"/",
				this._questGoalOnGoing.clear_count,
				") "
			});
		}
		else if (this._questGoalOnGoing.clear_type == "Stage")
		{
			label.text = string.Concat(new object[]
			{
				this._questGoalOnGoing.data.Desc,
				" (",
				this._questGoalOnGoing.count,
				"/",
				this._questGoalOnGoing.clear_count,
				") "
			});
			// clear_id is used directly as the stage key; a stage that cannot be reached yet hides
			// the button.
			if (!WorldmapScene.isCanGo(this._questGoalOnGoing.clear_id))
			{
				bDisableButton = true;
			}
		}
		else if (this._questGoalOnGoing.clear_type == "DailySatgeClear")
		{
			// For counter-style types, a clear_count of 0 or less leaves the label text unchanged.
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else if (this._questGoalOnGoing.clear_type == "LabyrinthSatgeClear")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else if (this._questGoalOnGoing.clear_type == "NormalStageClear")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
			// The first three entries are joined with underscores into a stage key such as "1_2_3"
			// for isCanGo; the array must hold at least three entries or the indexing throws.
			int[] openField = WorldmapScene.GetOpenField(1);
			if (!WorldmapScene.isCanGo(openField[0] + "_" + openField[1] + "_" + openField[2]))
			{
				bDisableButton = true;
			}
		}
		else if (this._questGoalOnGoing.clear_type == "MagicStageClear")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
			// Same key building as the NormalStageClear branch, using argument 2.
			int[] openField = WorldmapScene.GetOpenField(2);
			if (!WorldmapScene.isCanGo(openField[0] + "_" + openField[1] + "_" + openField[2]))
			{
				bDisableButton = true;
			}
		}
		else if (this._questGoalOnGoing.clear_type == "Gacha")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else if (this._questGoalOnGoing.clear_type == "FarmHarvest")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else if (this._questGoalOnGoing.clear_type == "ItemUp")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else if (this._questGoalOnGoing.clear_type == "Arena")
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
		}
		else
		{
			if (this._questGoalOnGoing.clear_count > 0)
			{
				label.text = string.Concat(new object[]
				{
					this._questGoalOnGoing.data.Desc,
					" (",
					this._questGoalOnGoing.count,
					"/",
					this._questGoalOnGoing.clear_count,
					") "
				});
			}
			if (bDisableButton || isComplete)
			{
				if (this._btnOK != null)
				{
					this._btnOK.gameObject.SetActive(false);
				}
			}
		}
		// Runs for every branch except the early Monster return, so completion alone is enough to
		// hide the button.
		if (bDisableButton || isComplete)
		{
			if (this._btnOK != null)
			{
				this._btnOK.gameObject.SetActive(false);
			}
		}
		return label;
	}
	/// <summary>
	/// Shows a goal that has no recorded progress yet, so the counter always starts at 0. The
	/// material branch fetches the inventory item, but both of its outcomes still print 0. Only the
	/// generic branch hides the button; material and Monster goals keep it.
	/// </summary>
	public UILabel setData(QuestGoal questGoal)
	{
		this._questGoal = questGoal;
		UILabel label = base.GetComponent<UILabel>();
		if (MaterialItem.isMaterialType(this._questGoal.ClearType))
		{
			MaterialInfo data = MaterialData.GetData(this._questGoal.Id);
            MaterialItem materialItem = PlayerInventory.GetItemByID(this._questGoal.Id, false) as MaterialItem;
			if (materialItem == null)
			{
				label.text = data.Name + " (0/" + this._questGoal.Count + ") ";
			}
			else
			{
				label.text = data.Name + " (0/" + this._questGoal.Count + ") ";
			}
		}
		else if (this._questGoal.ClearType == "Monster")
		{
			MonsterEnemyInfo monsterInfo = MonsterEnemyData.GetData(this._questGoal.Id);
			// An unknown monster leaves the label untouched and logs nothing.
			if (monsterInfo != null)
			{
				label.text = monsterInfo.Name + " (0/" + this._questGoal.Count + ") ";
			}
		}
		else
		{
			if (this._questGoal.Count > 0)
			{
				label.text = questGoal.Desc + " (0/" + this._questGoal.Count + ") ";
			}
			if (this._btnOK != null)
			{
				this._btnOK.gameObject.SetActive(false);
			}
		}
		return label;
	}
	/// <summary>
	/// Stage events show their plain description with no counter, and the button is left as it is.
	/// </summary>
	public UILabel setData(StageClearEventInfo questGoal)
	{
		this._stageInfo = questGoal;
		UILabel label = base.GetComponent<UILabel>();
		label.text = this._stageInfo.Desc;
		return label;
	}
	/// <summary>
	/// Routes by the first field that is set and matches: ongoing-goal types first, then the stage
	/// event, then the static goal. If none matches, nothing happens.
	/// </summary>
	public void OnClick()
	{
		if (this._questGoalOnGoing != null && (MaterialItem.isMaterialType(this._questGoalOnGoing.clear_type) || this._questGoalOnGoing.clear_type == "Monster"))
		{
			// Materials and monsters open a lookup of where that id can be obtained.
			UI_Utill.popPlaceDetect(this._questGoalOnGoing.clear_type, this._questGoalOnGoing.clear_id);
		}
		else if (this._questGoalOnGoing != null && (MaterialItem.isMaterialType(this._questGoalOnGoing.clear_type) || this._questGoalOnGoing.clear_type == "Stage"))
		{
			// Only "Stage" can arrive here, because material types are caught above. It travels to
			// the quest's own Stage value, not to clear_id.
			PlaceSlot.GoField(this._questInfo.Stage);
		}
		else if (this._questGoalOnGoing != null && (this._questGoalOnGoing.clear_type == "DailyStageClear" || this._questGoalOnGoing.clear_type == "DailySatgeClear"))
		{
			// Both spellings of the type are accepted. If the level gate is closed, the click does
			// nothing.
			if (!LevelLimitData.IsOpen("WeekDungeon1", true))
			{
				return;
			}
			// The world map is loaded additively behind a black fade.
			AutoFade.LoadLevelAdditive("Worldmap", Color.black, null);
		}
		else if (this._questGoalOnGoing != null && (this._questGoalOnGoing.clear_type == "LabyrinthStageClear" || this._questGoalOnGoing.clear_type == "LabyrinthSatgeClear"))
		{
			// The quest popup is destroyed before the lobby moves to the NPC.
			UI_Utill.Destroy<QuestPop>();
			LobbyScene.GoNpc("Nike");
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "NormalStageClear")
		{
			// An empty stage string is passed to GoField.
			PlaceSlot.GoField(string.Empty);
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "MagicStageClear")
		{
			int[] lastStageNums = global::PlayerHeros.getLastStageNums(2, -1);
			// The first entry of the last-stage numbers for category 2 picks the hero field.
			PlaceSlot.GoHeroField(lastStageNums[0]);
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "Gacha")
		{
			UI_Utill.Destroy<QuestPop>();
			LobbyScene.GoNpc("Toby");
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "FarmHarvest")
		{
			UI_Utill.Destroy<QuestPop>();
			LobbyScene.GoNpc("Ortar");
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "ItemUp")
		{
			UI_Utill.Destroy<QuestPop>();
			// Opens the bag popup prefab after closing the quest popup.
			GameObject gameObject = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopMyBag", false);
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "ArenaClear")
		{
			UI_Utill.Destroy<QuestPop>();
			LobbyScene.GoNpc("Hougenwuei");
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "CrusadeClear")
		{
			UI_Utill.Destroy<QuestPop>();
			LobbyScene.GoNpc("Nike");
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "RaidClear")
		{
			UI_Utill.Destroy<QuestPop>();
			GuildPop.pop(string.Empty);
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "Support")
		{
			UI_Utill.Destroy<QuestPop>();
			GuildPop.pop(string.Empty);
		}
		else if (this._questGoalOnGoing != null && this._questGoalOnGoing.clear_type == "Facebook")
		{
			// Adds the lobby options prefab and calls Init on it.
			GameObject optionObj = NGUIScene.AddChild("Prefabs/UI/Option/GameOptionLobby", false);
			GameOptionLobby option = optionObj.GetComponent<GameOptionLobby>();
			option.Init();
		}
		else if (this._stageInfo != null)
		{
			// Reached only when no ongoing goal matched; stage-event slots travel to their stage.
			PlaceSlot.GoField(this._stageInfo.Stage);
		}
		else if (this._questGoal != null)
		{
			// Fallback for static goals: opens the lookup using ClearType and Id.
			UI_Utill.popPlaceDetect(this._questGoal.ClearType, this._questGoal.Id);
		}
	}
}
