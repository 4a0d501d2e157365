/*
 * Reacts to a popup list of difficulty modes. When the selected value changes, it swaps the arrow
 * sprite from the world map atlas, recolors the mode labels under this object and passes the
 * selection on to the world map scene. Modes are recognized by comparing the raw selection text
 * against translated mode names, so the list entries must match those translations exactly.
 */
using System.Collections.Generic;
using UnityEngine;

public class DifficultyDropDown : Panel
{
	// default values
	public UIPopupList _sortList;
	public UISprite _sprState;
	public UILabel _label;
	
	private string _curSortType;
	public int Grade
	{
		get; set;
	}
	protected override void Awake()
	{
		base.Awake();
	}
	public void OnSortChange()
	{
		// Repeated notifications carrying the same value return here, so the sprite swap and scene
		// call run only on a real change.
		if (_curSortType == _sortList.value) return;
		_curSortType = _sortList.value;
		if (_curSortType == LocalizeManager.Translate("일반모드"))
		{
			UI_Utill.setTexture(_sprState, "WorldMap_Atlas", "mode_arrow_nomal");
		}
		else if ( _curSortType == LocalizeManager.Translate("영웅모드"))
		{
			UI_Utill.setTexture(_sprState, "WorldMap_Atlas", "mode_arrow_hero");
		}
		else if ( _curSortType == LocalizeManager.Translate("전설모드"))
		{
			UI_Utill.setTexture(_sprState, "WorldMap_Atlas", "mode_arrow_legend");
		}
		changeColor();
		WorldmapScene.instance.SetDifficulty(_curSortType,false);
	}
	private void changeColor()
	{
		// Only labels whose text equals a translated mode name are recolored; every other label
		// keeps its color.
		List<UILabel> labelList = UI_Utill.GetComponentsRecursively<UILabel>(gameObject, false);
		for (int i = 0; i < labelList.Count; i++)
		{
			UILabel aLabel = labelList[i];
			if (aLabel.text == LocalizeManager.Translate("일반모드"))
			{
				aLabel.color = UI_Utill.HexToColor("00ffff");
			}
			else if (aLabel.text == LocalizeManager.Translate("영웅모드"))
			{
				aLabel.color = UI_Utill.HexToColor("ffcc00");
			}
			else if (aLabel.text == LocalizeManager.Translate("전설모드"))
			{
				aLabel.color = UI_Utill.HexToColor("cc0000");
			}
			aLabel.MakePixelPerfect();
		}
	}
	public void OnSortClick()
	{
		changeColor();
		AudioLive.PlayClip("UI_Dropbar");
	}

	/// <summary>
	/// Maps a mode name to 1, 2 or 3; any value that is not the normal or hero name falls through
	/// to 3.
	/// </summary>
	private int GetGradeIndex(string value)
	{
		if(value==LocalizeManager.Translate("일반모드"))
		{
			return 1;
		}
		else if(value==LocalizeManager.Translate("영웅모드"))
		{
			return 2;
		}
		else
		{
			return 3;
		}
	}
}
