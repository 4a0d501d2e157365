/*
 * Lets the player choose between two week-dungeon maps shown side by side. SetWeekData writes the
 * shared ticket and timer statics on WeekDungeonDlg and parses special_map_info entries 0 and 1
 * into left and right maps. It fills each button through SetWeekBtn and grays out any side whose
 * Open flag is false. Clicking an enabled side creates the WeekDungeonPopup prefab, hands it the
 * parsed map and destroys this popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeekDungeonSelectPopup : MonoBehaviour
{
	
	public UIButton 		_btnLeft;
	public UISprite 		_leftImage;
	public UILabel	 		_lblLeftTitle;
	public UIGrid 			_lblLeftItemGrid;
	
	public UIButton 		_btnRight;
	public UISprite 		_rightImage;
	public UILabel	 		_lblRightTitle;
	public UIGrid 			_lblRightItemGrid;

	private WorldMapInfo 	_leftWeekData;
	private WorldMapInfo 	_rightWeekData;

	private JSONObject _jsonData;

	/// <summary>
	/// Parses a map the same way as WeekDungeonDlg.ReadWeekData. Each sub-field becomes a
	/// WeekDungeon with a single grade of Id 1 holding its monsters and drop ids, and a literal
	/// backslash-n in a name becomes a line break.
	/// </summary>
	public WorldMapInfo ReadWeekData(JSONObject aMapData)
	{
		WorldMapInfo weekData = new WorldMapInfo();
		aMapData.GetField(out weekData.Group, "Group", null);
		aMapData.GetField(out weekData.Name, "Name", null);
		JSONObject jSubField = aMapData["SubFields"];
		int n = jSubField.Count;
		for (int i=0; i<n; i++)
		{
			WeekDungeonDlg.WeekDungeon aDungeon = new WeekDungeonDlg.WeekDungeon();
			JSONObject jFind = jSubField[i];
			GradeInfo grade	= new GradeInfo();
			grade.Id =  1;	// 요일 던전은 무조선 1난이도
			jFind.GetField(out aDungeon.Bgm, "Bgm", null);
			jFind.GetField(out aDungeon.Img, "Img", null);
			jFind.GetField(out grade.Difficulty, "Difficulty", null);
			jFind.GetField(out grade.Energy, "Energy", null);
			jFind.GetField(out aDungeon.Name, "Name", null);
			aDungeon.Name = aDungeon.Name.Replace("\\n", "\n");
			jFind.GetField(out aDungeon.SceneName, "SceneName", null);
			jFind.GetField(out aDungeon.Id, "Id", null);
			jFind.GetField(out aDungeon.DropDesc, "DropDesc", null);
			JSONObject jMonster = jFind["Monsters"];
			int k = jMonster.Count;
			for (int m=0; m<k; m++)
			{
				E_Monster mData = new E_Monster();
				mData.Id = jMonster[m]["Id"].str;
				mData.Level = (int)jMonster[m]["Level"].n;
				mData.Grade = (int)jMonster[m]["Grade"].n;
				grade.Monsters.Add(mData);
			}
			JSONObject jWeapon = jFind["Weapon"];
			k = jWeapon.Count;
			for (int m=0; m<k; m++)
			{
				grade.Weapon.Add(jWeapon[m].str);
			} 
			JSONObject jArmor = jFind["Armor"];
			k = jArmor.Count;
			for (int m=0; m<k; m++)
			{
				grade.Armor.Add(jArmor[m].str);
			} 
			JSONObject jAccessory = jFind["Accessory"];
			k = jAccessory.Count;
			for (int m=0; m<k; m++)
			{
				grade.Accessory.Add(jAccessory[m].str);
			} 
			JSONObject jMaterial = jFind["Material"];
			k = jMaterial.Count;
			for (int m=0; m<k; m++)
			{
				grade.Material.Add(jMaterial[m].str);
			} 
			JSONObject jMonsterCore = jFind["MonsterCore"];
			k = jMonsterCore.Count;
			for (int m=0; m<k; m++)
			{
				grade.MonsterCore.Add(jMonsterCore[m].str);
			} 
			aDungeon.GradeData.Add(grade);
			aDungeon.Herb = false;
			aDungeon.Ore = false;
			weekData.SubFields.Add(aDungeon);
		}
		return weekData;
	}
	
	public void SetWeekData(JSONObject aData)
	{
		gameObject.SetActive(true);
		
		_jsonData = aData;

		// These statics must be set here because OnClickLeft and OnClickRight use the WorldMapInfo
		// overload of WeekDungeonDlg.SetWeekData, which only reads them for its timer and OnEnter.
		WeekDungeonDlg.daily_gold_stage = (int)aData["daily_gold_stage"].n;
		WeekDungeonDlg.max_daily_gold_stage = (int)aData["max_daily_gold_stage"].n;
		WeekDungeonDlg.daily_gold_prog_time = 0;
		if(aData.HasField("daily_gold_prog_time"))
		{
			WeekDungeonDlg.daily_gold_prog_time = (int)aData["daily_gold_prog_time"].n;
		}
		
		WeekDungeonDlg.m_nLeftTime = (int)aData["prog_time"].n;
		JSONObject jData0 = aData["special_map_info"];
		// Only the first two map entries are used, so special_map_info needs at least two.
		JSONObject jData1 = jData0[0];
		JSONObject jData2 = jData0[1];

		_leftWeekData = ReadWeekData(jData1);
		_rightWeekData = ReadWeekData(jData2);

		SetWeekBtn(_leftWeekData,_lblLeftTitle, _leftImage, _lblLeftItemGrid);
		SetWeekBtn(_rightWeekData,_lblRightTitle, _rightImage, _lblRightItemGrid);

		// A closed side keeps its content, but its button is disabled and every sprite and label
		// beneath it is grayed.
		bool isOpen =  jData1["Open"].b;
		if(!isOpen)
		{
			_btnLeft.isEnabled = false;			
			List<UISprite> sprites = UI_Utill.GetComponentsRecursively<UISprite>(_btnLeft.gameObject,false);			
			for(int i=0;i<sprites.Count; i++)
			{				
				sprites[i].GrayScale(true);
			}

			List<UILabel> labels = UI_Utill.GetComponentsRecursively<UILabel>(_btnLeft.gameObject,false);			
			for(int i=0;i<labels.Count; i++)
			{				
				labels[i].color = Color.gray;
			}
		}

		isOpen =  jData2["Open"].b;
		if(!isOpen)
		{
			_btnRight.isEnabled = false;			
			List<UISprite> sprites = UI_Utill.GetComponentsRecursively<UISprite>(_btnRight.gameObject,false);			
			for(int i=0;i<sprites.Count; i++)
			{				
				sprites[i].GrayScale(true);
			}
			
			List<UILabel> labels = UI_Utill.GetComponentsRecursively<UILabel>(_btnRight.gameObject,false);			
			for(int i=0;i<labels.Count; i++)
			{				
				labels[i].color = Color.gray;
			}
		}
	}

	/// <summary>
	/// Fills one button with the map's name and a drop preview. Every distinct item id across all
	/// sub-fields and grades becomes one icon with count 1 in the grid.
	/// </summary>
	public void SetWeekBtn ( WorldMapInfo wInfo, UILabel title,  UISprite img , UIGrid itemsGrid)
	{

		WeekDungeonDlg.WeekDungeon aDungeon = (WeekDungeonDlg.WeekDungeon)wInfo.SubFields[0];
		title.text = wInfo.Name;
		// Only a map whose name contains this fixed text gets the bg_witch_farm texture; other
		// maps keep the prefab's sprite.
		if(wInfo.Name.Contains("魔女的药草地"))
		{
			UI_Utill.setTexture(img, null, "bg_witch_farm" , true);
		}
		
		// lstIDs is shared by all five categories, so an id listed as both accessory and weapon is
		// shown once, as the accessory found first.
		List<string> lstIDs = new List<string>();

		for (int i=0; i<wInfo.SubFields.Count; i++)
		{
			
			// Categories are visited in the order accessory, weapon, armor, material, monster
			// core, which is also the icon order in the grid.
			for(int m=0; m < wInfo.SubFields[i].GradeData.Count; m++)
			{
				//장신구..
				for(int z=0; z< wInfo.SubFields[i].GradeData[m].Accessory.Count; z++)
				{
					string _id = wInfo.SubFields[i].GradeData[m].Accessory[z];

					if(lstIDs.IndexOf(_id)<0)
					{
						lstIDs.Add(_id);

						AccessoryInfo item = AccessoryData.GetData (_id);

						
						// Each new id adds a copy of the invenItem prefab under the grid and
						// passes this popup's gameObject to InvenItemInfo.SetData.
						GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
						
						_itemTemp = NGUITools.AddChild(itemsGrid.gameObject, _itemTemp);
						
						InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();
						
						itemUI.SetData(item, 1, gameObject, "icon");
					}
				}

				//무기
				for(int z=0; z < wInfo.SubFields[i].GradeData[m].Weapon.Count; z++)
				{
					string _id = wInfo.SubFields[i].GradeData[m].Weapon[z];
					
					if(lstIDs.IndexOf(_id)<0)
					{					
						lstIDs.Add(_id);
						WeaponInfo item = WeaponData.GetData (_id);
						
						
						GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
						
						_itemTemp = NGUITools.AddChild(itemsGrid.gameObject, _itemTemp);
						
						InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();
						
						itemUI.SetData(item, 1, gameObject, "icon");
					}
				}

				//방어구
				for(int z=0; z < wInfo.SubFields[i].GradeData[m].Armor.Count; z++)
				{
					string _id = wInfo.SubFields[i].GradeData[m].Armor[z];
					
					if(lstIDs.IndexOf(_id)<0)
					{
						lstIDs.Add(_id);
						ArmorInfo item = ArmorData.GetData (_id);
						
						
						GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
						
						_itemTemp = NGUITools.AddChild(itemsGrid.gameObject, _itemTemp);
						
						InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();
						
						itemUI.SetData(item, 1, gameObject, "icon");
					}
				}

				//각성석
				for(int z=0; z < wInfo.SubFields[i].GradeData[m].Material.Count; z++)
				{
					string _id = wInfo.SubFields[i].GradeData[m].Material[z];
					
					if(lstIDs.IndexOf(_id)<0)
					{
						lstIDs.Add(_id);
						MaterialInfo item = MaterialData.GetData (_id);
						
						
						GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
						
						_itemTemp = NGUITools.AddChild(itemsGrid.gameObject, _itemTemp);
						
						InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();
						
						itemUI.SetData(item, 1, gameObject, "icon");
					}
				}
				//원석
				for(int z=0; z < wInfo.SubFields[i].GradeData[m].MonsterCore.Count; z++)
				{
					// Monster core ids are looked up in MaterialData, the same table as materials.
					string _id = wInfo.SubFields[i].GradeData[m].MonsterCore[z];
					
					if(lstIDs.IndexOf(_id)<0)
					{
						lstIDs.Add(_id);
						MaterialInfo item = MaterialData.GetData (_id);
						
						
						GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
						
						_itemTemp = NGUITools.AddChild(itemsGrid.gameObject, _itemTemp);
						
						InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();
						
						itemUI.SetData(item, 1, gameObject, "icon");
					}
				}
			}
		}




	}	
	public void OnClickLeft()
	{
		// The new dialog gets the parsed map, so its WorldMapInfo overload runs and relies on the
		// statics set in SetWeekData above.
		GameObject go = NGUIScene.AddChild("Prefabs/UI/world/WeekDungeonPopup",false);
		WeekDungeonDlg popup = go.GetComponent<WeekDungeonDlg>();
		popup.SetWeekData(_leftWeekData);
		OnClickClose();
	}
	
	public void OnClickRight()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/UI/world/WeekDungeonPopup",false);
		WeekDungeonDlg popup = go.GetComponent<WeekDungeonDlg>();
		popup.SetWeekData(_rightWeekData);
		OnClickClose();
	}

	/// <summary>
	/// Destroys the whole popup, which the left and right handlers also do after opening the
	/// dungeon dialog.
	/// </summary>
	public void OnClickClose()
	{
		Destroy(gameObject);
	}
}
