/*
 * One row of a stage list: setData parses a stage id with UI_Utill.getStageNums and shows the
 * difficulty, the two stage numbers, the dungeon name and a closed overlay. Through setIcon it
 * also shows the dungeon picture, the index digits and a cleared mark. Clicking the row calls
 * GoField, which checks the stage and moves the world map to it, first loading the Worldmap scene
 * additively when it is not open. GoHeroField does the same move for a group's hard stage without
 * the checks.
 */
using UnityEngine;

public class PlaceSlot : MonoBehaviour {
	public UILabel			_title;
	public UILabel			_desc;
	public UISprite			_sprDisable;

	public UISprite _sprDungeon;
	public UISprite _sprDungeonIndex0;
	public UISprite _sprDungeonIndex1;
	public UISprite _sprDungeonCleared;

	private string _stage;
	public void setData(string stage)
	{
		_stage = stage;

		int[]	stage_nums = UI_Utill.getStageNums(stage);
		GradeInfo gradeInfo				= WorldMapData.GetGradeInfo(stage);
		DungeonInfo dungeonInfo	= WorldMapData.GetDungeonInfo(stage);
		
		// Element 2 selects the difficulty word; if it matches none, the appended numbers follow
		// whatever text the label already held.
		if (stage_nums[2] == (int)StageType.NORMAL)
			_title.text			= LocalizeManager.Translate("일반");
		else if (stage_nums[2] == (int)StageType.HARD)
			_title.text			= LocalizeManager.Translate("영웅");
		else if (stage_nums[2] == (int)StageType.EXPERT)
			_title.text			= LocalizeManager.Translate("전설");

		_title.text			+= "  " + stage_nums[0] + " - " + stage_nums[1];
		_title.text 		+= "\n" + dungeonInfo.Name;

		_sprDisable.gameObject.SetActive(false);

		if (WorldmapScene.GetOpenType(stage) == "closed")
		{
			_sprDisable.gameObject.SetActive(true);
		}
		else
		{
			_sprDisable.gameObject.SetActive(false);
		}

		setIcon(stage);

	}

	public void setIcon(string stage)
	{
		int[] stageNums = UI_Utill.getStageNums(stage);
		
		if (stageNums[0] == (int)DungeonType.Plain) {
			UI_Utill.setTexture(_sprDungeon, null, "01_plain", true);
		} else if (stageNums[0] == (int)DungeonType.IceCave) {
			UI_Utill.setTexture(_sprDungeon, null, "02_icecave", true);
		} else if (stageNums[0] == (int)DungeonType.DeadMine) {
			UI_Utill.setTexture(_sprDungeon, null, "03_deadmine", true);
		} else if (stageNums[0] == (int)DungeonType.Desert) {
			UI_Utill.setTexture(_sprDungeon, null, "04_desert", true);
		} else if (stageNums[0] == (int)DungeonType.Etc) {
			UI_Utill.setTexture(_sprDungeon, null, "05_castle", true);
		}
		
		// World boss stages show two fixed digit sprites; other stages show the stage number in
		// the first sprite and clear the second.
		if (stageNums[1] == (int)StageInWorldType.Worldboss) {
			UI_Utill.setTexture(_sprDungeonIndex0, null, "number_dungeon_0", true);
			UI_Utill.setTexture(_sprDungeonIndex1, null, "number_dungeon_1", true);
		} else {
			UI_Utill.setTexture(_sprDungeonIndex0, null, "number_dungeon_" + stageNums[1], true);
			UI_Utill.setTexture(_sprDungeonIndex1, null, string.Empty, true);
		}
		
		if (PlayerHeros.IsStageClear(stage))
		{
			_sprDungeonCleared.gameObject.SetActive(true);
		}
		else
		{
			_sprDungeonCleared.gameObject.SetActive(false);
		}
	}

	public void on_Click()
	{
		GoField(_stage);
		
		LobbyMain lobbyMain = UI_Utill.GetComponentFromRoot<LobbyMain>(false);
		lobbyMain.ShowMainBtnPanel(false);
	}

	public static void GoField(string stage)
	{
		// A null or empty stage skips both checks but still closes popups and moves the world map.
		if (stage != null && stage != string.Empty)
		{
			if (WorldmapScene.GetOpenType(stage) == "closed")
			{
				popMsgBox.Pop(LocalizeManager.Translate("해당던전은 아직 클리어하지 않은 던전입니다."));
				return;
			}

			int[] stage_nums = UI_Utill.getStageNums(stage);
			// The call takes stage_nums[1] by ref; the value it leaves there is shown in the
			// message as the leader level.
			if (WorldmapScene.CheckCanGoNextStageLevel(stage_nums[0], ref stage_nums[1]) == false)
			{
				string msgString = LocalizeManager.Translate("리더 레벨 {0}이상이어야 다음 스테이지로 진행 할 수 있습니다.", stage_nums[1]);
				popSmallNotice.Pop(msgString, 2.0f);
				return;
			}
		}

		UI_Utill.Destroy<PopPartyManager>();
		UI_Utill.Destroy<PopAllyMonEvolution>();

		// With the world map already open, the move happens at once and the remaining popups are
		// closed.
		if (WorldmapScene.instance != null)
		{
			WorldmapScene.instance.clearNotiCircle();
			WorldmapScene.instance.setNotiCircle(stage);
			WorldmapScene.instance.moveScene(stage);
			
			UI_Utill.Destroy<QuestPop>();
			UI_Utill.Destroy<PopBook3>();
			UI_Utill.Destroy<PopItemUpgrade>();
			UI_Utill.Destroy<PopItemReinforce>();
			UI_Utill.Destroy<PopPartyManager>();
			UI_Utill.Destroy<PopItemInfoAndList>();
			UI_Utill.Destroy<PopMyBag>();
		}
		else 
		{
			// Registered before the load so that this one-shot handler, which removes itself
			// first, moves the newly opened map to the stage.
			EventManager.addEventListener("OnOpenWorlMap", delegate(ZEvent e)
			                              {
				EventManager.removeEventListener(e);
				WorldmapScene.instance.clearNotiCircle();
				WorldmapScene.instance.setNotiCircle(stage);	
				WorldmapScene.instance.moveScene(stage);
			}
			                              );
			// Fades to black while loading additively; the callback records the player's lobby
			// position.
			AutoFade.LoadLevelAdditive("Worldmap", Color.black, delegate {
				PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
			}
			                           );
		}
	}

	public static void GoHeroField(int group)
	{
		UI_Utill.Destroy<PopPartyManager>();
		UI_Utill.Destroy<PopAllyMonEvolution>();

		// E.g. group 3 gives "3_" followed by the numeric Plain and HARD enum values, joined with
		// underscores.
		string stage = string.Format("{0}_{1}_{2}", group, (int)DungeonType.Plain, (int)StageType.HARD);
		
		if (WorldmapScene.instance != null)
		{
			WorldmapScene.instance.clearNotiCircle();
			// Unlike GoField, no notification circle is set for this stage.
			WorldmapScene.instance.moveScene(stage);
			
			UI_Utill.Destroy<QuestPop>();
			UI_Utill.Destroy<PopBook3>();
			UI_Utill.Destroy<PopItemUpgrade>();
			UI_Utill.Destroy<PopItemReinforce>();
			UI_Utill.Destroy<PopPartyManager>();
			UI_Utill.Destroy<PopItemInfoAndList>();
			UI_Utill.Destroy<PopMyBag>();
		}
		else 
		{
			EventManager.addEventListener("OnOpenWorlMap", delegate(ZEvent e)
			                              {
				EventManager.removeEventListener(e);
				WorldmapScene.instance.clearNotiCircle();
				WorldmapScene.instance.moveScene(stage);
			}
			                              );
			AutoFade.LoadLevelAdditive("Worldmap", Color.black, delegate {
				PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
			}
			                           );
		}
	}
}
