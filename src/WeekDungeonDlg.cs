/*
 * Week-dungeon dialog with three tabs. The JSON SetWeekData stores ticket counts and wait time in
 * statics and parses special_map_info. It then calls the WorldMapInfo overload, which opens the
 * dialog and selects tab 0. While stages remain and a wait is pending, that overload also counts
 * the wait down on SecTimer. OnEnter checks the same statics before opening party selection.
 */
using UnityEngine;

public class WeekDungeonDlg : DungeonInfoDialog
{
	/// <summary>
	/// These statics are written here and by WeekDungeonSelectPopup and read by the timer and
	/// OnEnter, so they hold whichever data arrived last.
	/// </summary>
	public static int ms_WeekGroupId = 0;
	public static int ms_WeekGroupSubId;
	public class WeekDungeon : DungeonInfo
	{
		public string DropDesc;
	}
	private WorldMapInfo 	m_WeekData;
	public static WeekDungeon ms_WeekDungeon;
	public UILabel[] m_Tabs = new UILabel[3];
	public UILabel	m_TimeLeft;
	public UILabel	m_EarnDesc;
	private int m_nCurTab = -1;
	private Color m_DeSelctColor = new Color(28f/255f, 15f/255f, 6f/255f, 1f);
	public static int daily_gold_stage;
	public static int max_daily_gold_stage;
	public static int daily_gold_prog_time;
	/// <summary>
	/// Builds one WeekDungeon per SubFields entry, each with a single GradeInfo holding that
	/// entry's difficulty, energy, monsters and drop id lists.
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
			WeekDungeon aDungeon = new WeekDungeon();
			JSONObject jFind = jSubField[i];
			GradeInfo grade	= new GradeInfo();
			grade.Id = 1;	// 요일 던전은 무조선 1난이도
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
	public static int m_nLeftTime;
	public void SetWeekData(JSONObject aData)
	{
		gameObject.SetActive(true);
		gameObject.SetActive(true);
		daily_gold_stage = (int)aData["daily_gold_stage"].n;
		max_daily_gold_stage = (int)aData["max_daily_gold_stage"].n;
		daily_gold_prog_time = 0;
		if(aData.HasField("daily_gold_prog_time"))
		{
			daily_gold_prog_time = (int)aData["daily_gold_prog_time"].n;
		}

		m_nLeftTime = (int)aData["prog_time"].n;
		JSONObject jData = aData["special_map_info"];

		m_WeekData = ReadWeekData(jData);
		SetWeekData(m_WeekData);
	}
	public void SetWeekData(WorldMapInfo info)
	{
		gameObject.SetActive(true);
		m_WeekData = info;
		// The last sub-field is published as ms_WeekDungeon, and the loop reads indexes 0 to 2, so
		// info needs at least three sub-fields and m_Tabs three labels.
		ms_WeekDungeon = info.SubFields[m_WeekData.SubFields.Count-1] as WeekDungeon;
		for (int i=0; i<3; i++)
		{
			WeekDungeon aDungeon = (WeekDungeon)info.SubFields[i];
			m_Tabs[i].text = aDungeon.Name;
			if (!LevelLimitData.IsOpen(aDungeon.Name, false))
			{
				UIButton aBtn = UI_Utill.GetComponentToParent<UIButton>(m_Tabs[i].gameObject, false);
				
				UISprite sp = aBtn.GetComponent<UISprite>();
				sp.GrayScale(true);				
			}
		}
		Open();
		SetFieldData(0);
		m_Title.text = m_WeekData.Name;
		ms_WeekGroupId = m_WeekData.Group;
		
		if(daily_gold_stage > 0 && daily_gold_prog_time > 0)
		{
			PlayerHeros.instance.startSecTimer();
			// Each SecTimer event subtracts its payload. Once the value drops below zero it is
			// clamped to 0, the listener tagged with this dialog is removed and the label is
			// cleared. OnDestroy removes the listener if the dialog closes first.
			EventManager.addEventListener("SecTimer", (e)=>{
				daily_gold_prog_time -= (int)e._data;
				if(daily_gold_prog_time < 0)
				{
					daily_gold_prog_time = 0;
					EventManager.removeEventListenerByTag("SecTimer", this);
					m_TimeLeft.text = string.Empty;
				}
				else
				{
					m_TimeLeft.text = UI_Utill.SecToTimeStr(daily_gold_prog_time);
				}
			}, this);
		}
		else
		{
			m_TimeLeft.text = string.Empty;
		}
	}
	void OnDestroy()
	{
		EventManager.removeEventListenerByTag("SecTimer", this);
	}
	public void SetFieldData(int Index)
	{
		if (m_nCurTab != -1)
		{
			m_Tabs[m_nCurTab].transform.parent.GetComponent<UIButton>().isEnabled = true;
		}
		WeekDungeon aDungeon = (WeekDungeon)m_WeekData.SubFields[Index];
		
		ms_WeekGroupSubId = aDungeon.Id;

		// The grade id is forced to 1 only for base.SetData and then restored, matching the single
		// grade each week dungeon has.
		int prev = DungeonScene.ms_DungeonGradeID;
		DungeonScene.ms_DungeonGradeID = 1;
		base.SetData(aDungeon, daily_gold_stage, max_daily_gold_stage);
		DungeonScene.ms_DungeonGradeID = prev;
		m_EarnDesc.text = aDungeon.DropDesc;
		m_Tabs[Index].text = aDungeon.Name;

		m_nCurTab = Index;
		
		m_Title.text = m_WeekData.Name;

		// The selected tab's button is disabled so it cannot be clicked again; the next call
		// re-enables it at the top.
		m_Tabs[m_nCurTab].transform.parent.GetComponent<UIButton>().isEnabled = false;
		Color aColor = new Color();
		// Each tab index has its own title color; an index outside 0 to 2 leaves r, g and b at 0,
		// giving opaque black.
		switch (Index)
		{
			case 0:			aColor.r = 45f/255f;		aColor.g = 223f/255f;	aColor.b = 251f/255f;		break;
			case 1:			aColor.r = 255f/255f;		aColor.g = 207f/255f;	aColor.b = 45f/255f;		break;
			case 2:			aColor.r = 255f/255f;		aColor.g = 53f/255f;	aColor.b = 43f/255f;		break;
		}
		aColor.a = 255f/255f;
		m_Title.GetComponent<UIWidget>().color = aColor;
		for (int i=0; i<3; i++)
		{
			UISprite bg = m_Tabs[i].transform.parent.GetComponent<UISprite>();
			UIWidget back = m_Tabs[i].GetComponent<UIWidget>();
			if (i == Index)
			{
				bg.spriteName = "bg_gradeselect";
				back.color = aColor;
			}
			else
			{
				bg.spriteName = "bg_gradeselect02";
				back.color = m_DeSelctColor;
			}
		}
	}
	public void SelectTab()
	{
		// The index comes from the clicked button's GameObject name, so tab buttons must be named
		// 0, 1 and 2. Index 0 checks the level limit key WeekDungeon1.
		int Index = int.Parse(UIButton.current.gameObject.name);
		WeekDungeon aDungeon = (WeekDungeon)m_WeekData.SubFields[Index];

		if(LevelLimitData.IsOpen("WeekDungeon"+(Index+1), true)==false)
		{
			return;
		}
		
		SetFieldData(Index);
	}
	public override void OnEnter()
	{
		// Entry is refused when no daily stages remain or the countdown has not reached 0.
		// Otherwise the dialog is destroyed before the party popup opens with this dungeon's
		// stamina cost.
		if(daily_gold_stage==0)
		{
			popMsgBox.Pop(LocalizeManager.Translate("요일 던전 티켓 소진"),"MT_OK");
			return;
		}
		if (daily_gold_prog_time > 0) {
			popMsgBox.Pop(LocalizeManager.Translate("대기 시간이 지나야 합니다."),"MT_OK");
			return;
		}		
		RandomeTile.ms_isCleard = true;
		UI_Utill.Destroy<WeekDungeonDlg>();
		PopParty.needStamina = NeedStamina;
		PopParty.OpenPartyInfo(true);
		TELSAVAN.Log("PopParty.needStamina  = " +PopParty.needStamina);
	}
}
