/*
 * Builds a dungeon field from map JSON and tracks what is placed on it. Init finds the battle
 * field and calls ReadJson, which picks the field object, saves or reuses the JSON, fills
 * m_MapInfo with item and battle tables, spawns the boss, places item objects on random dummies
 * and spawns one monster per battle entry. Spawned monsters and items go into two static lists
 * that the other methods search by GameObject for minimap marks, battle lookups, trigger events
 * and item hits. OnHitItem and GetBattleData record earned keys in m_EarnData, which FinishStage
 * sends with the score; LoadSavedData must run before Init to restore a saved map.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class RandomeTile : MonoBehaviour
{
    /// <summary>
    /// Per-map tables parsed by ReadJson: item drops by kind, field battles matched by Key, and the
    /// boss battle with its scale.
    /// </summary>
    private MapInfo			m_MapInfo = new MapInfo();
    /// <summary>
    /// Field object chosen by ReadJson; GetStartPosition and every dummy lookup search its children
    /// by name, so it must be set before they run.
    /// </summary>
    private GameObject		m_DungeonField = null;	
	/// <summary>
	/// Parent container for every spawned monster; it is created once and reused, and FinishStage
	/// deactivates it to hide all monsters at once.
	/// </summary>
	private GameObject		m_FieldMon = null;		//<! Field Monster 출현소환
    /// <summary>
    /// Item placement points; SettleObject removes each one as it is used, so no point gets two
    /// objects.
    /// </summary>
    private List<Transform>	m_ItemDummy = new List<Transform>();
    /// <summary>
    /// Monster spawn points sorted by name; SettleMonster uses the j-th point for the j-th battle
    /// entry.
    /// </summary>
    private List<Transform>	m_MobPosDummy = new List<Transform>();
	/// <summary>
	/// Children of Function_Object; Init fires their triggers when the map is already cleared.
	/// </summary>
	private List<Transform>	m_TriggerObject= new List<Transform>();	

    /// <summary>
    /// Token read from the JSON field "random_str" and passed back unchanged in the FinishStage
    /// request.
    /// </summary>
    private string random_str;
    /// <summary>
    /// Set by SetOnMiniMap; RemoveFieldMonster and OnHitItem call removeMark on it, so SetOnMiniMap
    /// must run before either.
    /// </summary>
    private MiniMapRenderer _miniMap;

	/// <summary>
	/// Map JSON shared between LoadSavedData and ReadJson; while it is null, ReadJson activates the
	/// field and stops there.
	/// </summary>
	public static JSONObject	ms_MapDataJson = null;
	public static string		ms_SceneName = string.Empty;
	/// <summary>
	/// Read from player prefs in LoadSavedData; when set, Init fires every monster and
	/// Function_Object trigger so the map opens in its finished state.
	/// </summary>
	public static bool			ms_isCleard = false;	
	/// <summary>
	/// Name of the child under the field that ReadJson selects for any dungeon type other than
	/// "Daily".
	/// </summary>
	public static string		ms_SceneTag = string.Empty;
    	

    /// <summary>
	/// 
	/// 현재 사용되고 있는 변수리스트
	/// 
	/// </summary>	
	private static List<MonsterPosInfo> ms_DungeonMonsterList = new List<MonsterPosInfo>();
	/// <summary>
	/// Both this list and the monster list above are static, so their entries outlive this
	/// component; ClearMap destroys their objects and empties them, and without that a later map
	/// starts with stale entries.
	/// </summary>
	private static List<ObjectPosInfo> ms_DropItemList = new List<ObjectPosInfo>();
	
	//////////////////////////////////
	// <!-- Property

	public static List<MonsterPosInfo> DungeonMonsterList
	{
		get {return ms_DungeonMonsterList;}
	}

	public static List<ObjectPosInfo> DropItemList
	{
		get {return ms_DropItemList;}
	}

	/// <summary>
	/// Marks each field monster: the boss mark is turned 180 degrees, monsters guarding a trigger
	/// get a blinking mark, the rest a plain one. Herbs, ores and boxes are marked by type and
	/// wells get none. Keys, levers, portals and buttons each get their own mark and other trigger
	/// types none. The renderer is kept for later mark removal.
	/// </summary>
	public void SetOnMiniMap( MiniMapRenderer miniMap )
	{		
		_miniMap = miniMap;

		foreach( MonsterPosInfo mosterInfo in ms_DungeonMonsterList )
		{			
			if( mosterInfo.boss )
			{
				GameObject goMark = miniMap.addMark( mosterInfo.go.GetComponent<CMonster>(), "MiniMap/markBoss" );	
				goMark.transform.rotation =  Quaternion.Euler( 0, -180, 0 );//네모로 미니맵 사용시 쓰는 코드
			}
			else
			{
				if( mosterInfo.trigger != null )
				{
					miniMap.addMark( mosterInfo.go.GetComponent<CMonster>(), "MiniMap/markEnemyTwinkle" );
				}
				else
				{
					miniMap.addMark( mosterInfo.go.GetComponent<CMonster>(), "MiniMap/markEnemy" );					
				}
			}
		}
		
		for( int i = 0; i < ms_DropItemList.Count; ++i )
		{				
			if( ms_DropItemList[i].type == OBJECT_TYPE.OT_HERB )
			{
				miniMap.addMark( ms_DropItemList[i].go, "MiniMap/markHerb" );					
			}
			else if( ms_DropItemList[i].type == OBJECT_TYPE.OT_ORE )
			{
				miniMap.addMark( ms_DropItemList[i].go, "MiniMap/markMineral" );					
			}
			else if( ms_DropItemList[i].type == OBJECT_TYPE.OT_BOX )
			{				
				miniMap.addMark( ms_DropItemList[i].go, "MiniMap/markItem" );					
			}
		}

		// Scene-wide search, so trigger objects outside this field are marked as well.
		TriggerObject[] objects = UnityEngine.GameObject.FindObjectsOfType<TriggerObject>();
		foreach( TriggerObject triggerObj in objects )
		{
			if( triggerObj.m_TriggerType == StaticTriggerType.KEY ) 
			{
				miniMap.addMark( triggerObj.gameObject, "MiniMap/markKey" );				
			}

			if( triggerObj.m_TriggerType == StaticTriggerType.LEVER )
			{	
				miniMap.addMark( triggerObj.gameObject, "MiniMap/markLever" );
			}

            else if (triggerObj.m_TriggerType == StaticTriggerType.PORTAL)
            {
                miniMap.addMark(triggerObj.gameObject, "MiniMap/markPortal");
            }
            else if (triggerObj.m_TriggerType == StaticTriggerType.BUTTON)
            {
                miniMap.addMark(triggerObj.gameObject, "MiniMap/markButton");
            }

        }
	}

	/// <summary>
	/// Starts roaming for every field monster, the boss included.
	/// </summary>
	public void MonsterStartStroll()
	{
		foreach( MonsterPosInfo mosterInfo in ms_DungeonMonsterList )
		{
			mosterInfo.go.GetComponent<CMonster>().StrollAndFind();
		}
	}

	/// <summary>
	/// Hides every field monster during a fight; OutBattle reverses this by reactivating them,
	/// restoring names and restarting the stroll.
	/// </summary>
	public void InBattle()
	{
		foreach( MonsterPosInfo mosterInfo in ms_DungeonMonsterList )
		{
			mosterInfo.go.GetComponent<CMonster>().ShowNickname( false );
			mosterInfo.go.SetActive(false);
		}
	}

	/// <summary>
	/// True only when the monster's list entry carries a trigger that has not fired yet; null,
	/// unknown monsters and monsters without a trigger give false.
	/// </summary>
	public bool IsTriggerEvent( CMonster monster )
	{

		if( monster == null )
		{
			return false;
		}

		for( int i = ms_DungeonMonsterList.Count, j = 0; j < i; ++j )
		{
			if( ms_DungeonMonsterList[j].go.GetComponent<CMonster>() == monster )
			{
				TriggerObject triggerObj = ms_DungeonMonsterList[j].trigger;
				if( triggerObj != null && !triggerObj.IsDone )
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Removes the minimap mark first, so SetOnMiniMap must have run. The bound i is read once,
	/// which holds only because the loop breaks right after RemoveAt shortens the list.
	/// </summary>
	public void RemoveFieldMonster(CMonster battleMonster)
	{
		if( battleMonster == null )
		{
			return;
		}

		_miniMap.removeMark( battleMonster );

		for( int i = ms_DungeonMonsterList.Count, j = 0; j < i; ++j )
		{
			if( ms_DungeonMonsterList[j].go.GetComponent<CMonster>() == battleMonster )
			{
				ms_DungeonMonsterList.RemoveAt(j);
				Destroy(battleMonster.gameObject);
				break;
			}
		}
	}

	/// <summary>
	/// Fires a monster's trigger once: IsDone is set before the event starts, so later calls and
	/// IsTriggerEvent treat it as spent. Only the first matching entry is checked.
	/// </summary>
	public void StartMonsterTriggerEvent( CMonster battleMonster, float waitTime)
	{
		if( battleMonster == null )
		{
			return;
		}

		for( int i = ms_DungeonMonsterList.Count, j = 0; j < i; ++j )
		{
			if( ms_DungeonMonsterList[j].go.GetComponent<CMonster>() == battleMonster )
			{
				TriggerObject triggerObj = ms_DungeonMonsterList[j].trigger;
				if( triggerObj != null && !triggerObj.IsDone )
				{
					triggerObj.IsDone = true;
					PlayerControlManager.StartTriggerEvent( triggerObj, waitTime );
				}
				break;
			}
		}
	}

    /// <summary>
    /// Set in Init from the path Battle/Battle; null until Init has run.
    /// </summary>
    public GameObject GetBattleField()
    {
        return battleField;
    }

	/// <summary>
	/// First monster whose status is flagged boss, or null when there is none, for example after
	/// boss creation failed in ReadJson.
	/// </summary>
	public CMonster GetBoss()
	{
		for( int i = ms_DungeonMonsterList.Count, j = 0; j < i; ++j )
		{
			CMonster monster = ms_DungeonMonsterList[j].go.GetComponent<CMonster>();
			if(monster.Status.IsBOSS) { return monster; }
		}
		return null;
	}

	public void OutBattle()
	{
		foreach( MonsterPosInfo mosterInfo in ms_DungeonMonsterList )
		{
			mosterInfo.go.SetActive(true);
			CMonster monster =mosterInfo.go.GetComponent<CMonster>();
			monster.ShowNickname( true );
			monster.StrollAndFind();
		}
	}
	public string GetMapName()
	{
		return m_MapInfo.Name;
	}

	/// <summary>
	/// Searches the chosen field, so the result is only meaningful after ReadJson has set
	/// m_DungeonField.
	/// </summary>
	public Transform GetStartPosition()
	{
		return m_DungeonField.transform.Find( "Start_Position" );	
	}

	public BossData GetBossData()
	{
		return m_MapInfo.boss_data;
	}

	/// <summary>
	/// 
	///		1. json 그리고 scene을 Load하는 코드는 쌍을 이룬다
	///	
	/// </summary>
	#region Load( Scene, Json )


	public void LoadSavedData()
	{
        // Marks this load as a restore, so ReadJson reads the JSON without writing it back over
        // mapSave.bin.
        m_CrashRetry = true;

        ms_isCleard = ExtendPlayerPrefs.GetBool("IsCleard", true);
	
		// In the effect tool scene no file is read and ms_MapDataJson keeps whatever it held.
		if(	GameSetting.IsEffectToolScene == false)
		{
			using(StreamReader InStreamReader = new StreamReader(Application.persistentDataPath + "/mapSave.bin"))
			{
				string strData = InStreamReader.ReadToEnd();
				ms_MapDataJson = new JSONObject(strData, -2, false, false);
				InStreamReader.Close();
			}
		}

	}
    /// <summary>
    /// False until LoadSavedData runs; ReadJson writes the save file only while it is false.
    /// </summary>
    bool m_CrashRetry;
    #endregion

    /// <summary>
    /// A boss hit returns boss_battle_data and records nothing. Otherwise the key comes from the
    /// entry with the same GameObject; with no match it stays 0 and the search looks for a battle
    /// with Key 0. Each successful non-boss call appends the key to the earned list, so two calls
    /// for one fight record it twice. Null gives null.
    /// </summary>
    public BattleData GetBattleData(CMonster hitMonster)
	{
		if( hitMonster != null )
		{
            if (hitMonster.Status.IsBOSS)
            {
                return m_MapInfo.boss_battle_data;
            }

			int			nSettingKey	= 0;
			foreach( MonsterPosInfo mosterInfo in ms_DungeonMonsterList )
			{
				if( mosterInfo.go == hitMonster.gameObject )
				{
					nSettingKey = mosterInfo.key;
					break;
				}
			}
			foreach( BattleData battleData in m_MapInfo.battle_data )
			{
				if( battleData.Key == nSettingKey )
				{
					m_EarnData.field_battle_data.Add( nSettingKey );
                    return battleData;
				}
			}
		}	
		
		return null;
	}

    /// <summary>
    /// Counts dead heroes in party slots 0 to 4, skipping empty slots: none dead gives 3, one gives
    /// 2, two or more give 1, so three deaths score 1.
    /// </summary>
    public static int GetScore()
    {
        int deadCount = 0;
        for (int i = 0; i < 5; ++i)
        {
            CActor actor = PlayerHeros.GetMember(i);
            if (actor && actor.Status.IsDie)
            {
                deadCount++;
            }
        }

        if (deadCount == 0) { return 3; }
        if (deadCount == 1) { return 2; }
        return 1;
    }

	/// <summary>
	/// Hides the monster container and names, builds
	/// {"data":{"field_battle_data":[...],"field_item_data":[...]}} from the earned keys and sends
	/// it with character id, random_str and score; the callback goes to the request untouched.
	/// m_FieldMon must already exist, which ReadJson ensures once it gets past the JSON check.
	/// </summary>
	public void FinishStage( System.Action<int, JSONObject> callback)	
	{
		m_FieldMon.SetActive(false);

		for( int i = ms_DungeonMonsterList.Count, j = 0; j < i; ++j )
		{
			CMonster monster = ms_DungeonMonsterList[j].go.GetComponent<CMonster>();
			monster.ShowNickname( false );
		}							

        JSONObject jsonBattle = new JSONObject(JSONObject.Type.ARRAY);
        foreach (int field_battle in m_EarnData.field_battle_data)
        {
            jsonBattle.Add(field_battle);
        }

        JSONObject jsonItem = new JSONObject(JSONObject.Type.ARRAY);
        foreach (int field_item in m_EarnData.field_item_data)
        {
            jsonItem.Add(field_item);
        }

        JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
        jsonData.AddField("field_battle_data", jsonBattle);
        jsonData.AddField("field_item_data", jsonItem);

        JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
        jsonObject.AddField("data", jsonData);

        string charId = string.Empty;
        // The character id comes from party slot 4 only when that slot holds a CHero; otherwise an
        // empty id is sent.
        CActor last = PlayerHeros.GetMember(4);
        if (last != null && last is CHero)
        {
            charId = last.Status.CHARID;
        }

        int score = RandomeTile.GetScore();
        ClientNet.webServer.REQ_StageEnd(charId, jsonObject.ToString(), random_str, score, callback);		
	}				

	/// <summary>
	/// Destroys every tracked monster and item object, then empties both static lists so the next
	/// map starts clean.
	/// </summary>
	public void ClearMap()
	{
		for( int i = 0; i< ms_DungeonMonsterList.Count; ++i)
		{
			Destroy(ms_DungeonMonsterList[i].go);
		}

		for( int i = 0; i< ms_DropItemList.Count; ++i)
		{
			Destroy(ms_DropItemList[i].go);
		}	

		ms_DungeonMonsterList.Clear();
		ms_DropItemList.Clear();			
	}

    GameObject battleField;
    /// <summary>
    /// ReadJson must fill the monster list and m_TriggerObject before the cleared-map pass fires
    /// their triggers. Flame traps are shown last whether or not the map is cleared.
    /// </summary>
    public void Init()
    {
        battleField = GameObject.Find("Battle/Battle");
        ReadJson();

        if (ms_isCleard)
        {
            foreach (MonsterPosInfo minfo in ms_DungeonMonsterList)
            {
                if (minfo.trigger != null)
                {
                    minfo.trigger.OnTrigger(true);
                }
            }

            //실제 배치 되어있는 트리거 오브젝트도 연동 시켜줌
            foreach(Transform obj in m_TriggerObject)
            {
                TriggerObject to = obj.gameObject.GetComponent<TriggerObject>();
                // Function_Object children without a TriggerObject are skipped.
                if (to)
                {
                    to.OnTrigger(true);
                }
            }
        }

        StartFlameTrap();
    }



	/// <summary>
	/// 
	/// \param OnHitItem(GameObject kObj)
	/// 
	/// </summary>
    #region OnHit( GameObject )

    public class FieldItemDropData
    {
        public int         Key;
        public string      Id;
        public int         Count;
		/// <summary>
		/// Stays Normal unless the JSON entry has a grade field.
		/// </summary>
		public string	   grade = "Normal";
	}
	public class BattleDropItemBase
	{
		public string	type;
		public string	id;
		/// <summary>
		/// Only the plain-item branches of ReadJson read count, so monster and equipment drops keep
		/// 1.
		/// </summary>
		public int		Count = 1;
		public string	grade = "Normal";
	}

	public class MonsterDrop : BattleDropItemBase
	{
	}
	public class SkillDrop : BattleDropItemBase
	{
		public int		skill_lv;
	}
	public class EqDrop : BattleDropItemBase
	{
		public int		eq_lv;
		public string	sub_type;
	}

    /// <summary>
    /// One field fight: monster_center names the monster spawned on the field, monster_list holds
    /// the enemies fought, and ReadJson hands DropData and monster_gold to one of them.
    /// </summary>
    public class BattleData
	{
        public int               Key;
        public string            monster_center;
		public List<MonsterData> monster_list		= new List<MonsterData>();
        public int               monster_exp;
        public int               monster_gold;
		public BattleDropItemBase	DropData;
    }

    private class MapInfo
    {
        public string Name;
        public List<FieldItemDropData> herb_data = new List<FieldItemDropData>();
        public List<FieldItemDropData> ore_data = new List<FieldItemDropData>();
        public List<FieldItemDropData> box_data = new List<FieldItemDropData>();
        public List<FieldItemDropData> well_data = new List<FieldItemDropData>();
        public List<BattleData> battle_data = new List<BattleData>();
        /// <summary>
        /// Created empty, so boss lookups return an object even when the JSON has no boss battle.
        /// </summary>
        public BattleData boss_battle_data = new BattleData();
        public BossData boss_data = new BossData();
    }

    /// <summary>
    /// Keys earned during the run: battle keys from GetBattleData, item keys from OnHitItem;
    /// FinishStage sends both lists.
    /// </summary>
    [System.Serializable]
    private class DROP_EARN
    {
        public List<int> field_battle_data = new List<int>();
        public List<int> field_item_data = new List<int>();
    }

    public struct BossData
    {
        public float BossScale;
        public float ATK;
        public float HP;
    }

    /// <summary>
    /// As a struct, an entry read from the list is a copy; changing its fields does not change the
    /// list.
    /// </summary>
    public struct MonsterPosInfo
    {
        public bool boss;
        public TriggerObject trigger;
        public GameObject go;
        public int key;
    }
	
	public enum OBJECT_TYPE
	{
		OT_HERB,
		OT_ORE,
		OT_BOX,
		OT_WELL,
	}
	
	/// <summary>
	/// dropKey links the placed object to the entry with that Key in the MapInfo table for its
	/// type.
	/// </summary>
	public struct ObjectPosInfo
	{
		public OBJECT_TYPE type;
		public GameObject go;
		public int dropKey;
	}

    private DROP_EARN m_EarnData = new DROP_EARN();

    /// <summary>
    /// Finds the placed object, removes it from the list and takes its key; an unknown object keeps
    /// key 0. The table is chosen by object name and searched for the key; no match returns null.
    /// The key is recorded as earned except for a Mimic entry or a well, so hitting a Mimic box
    /// returns its entry but adds nothing.
    /// </summary>
    public FieldItemDropData OnHitItem(GameObject kObj)
    {
        int                         dropKey         = 0;
        for (int i = 0; i < ms_DropItemList.Count; ++i)
        {
            if (ms_DropItemList[i].go == kObj)
            {
                dropKey = ms_DropItemList[i].dropKey;
                ms_DropItemList.RemoveAt(i);

                break;
            }
        }

		_miniMap.removeMark( kObj );

        FieldItemDropData           itemDropData    = null;
        List<FieldItemDropData>     dataList        = null;
        // SettleObject renames boxes to "box", so they fall through to box_data, and wells to
        // "Well"; Plant and Ore rely on the instance names from ResourceDB.
        if( kObj.name == "Plant" )
        {
            dataList = m_MapInfo.herb_data;
        }
        else if( kObj.name == "Ore" )
        {
            dataList = m_MapInfo.ore_data;
        }
        else if (kObj.name == "Well")
        {
            dataList = m_MapInfo.well_data;
        }
        else
        {
            dataList = m_MapInfo.box_data;
        }

        // Linear search; the first entry with the key wins.
        for (int i = dataList.Count, j = 0; j < i; ++j)
        {
            if (dataList[j].Key == dropKey)
            {
                itemDropData = dataList[j];

                break;
            }
        }

        if( itemDropData == null )
        {
            return null;
        }

        if (itemDropData.Id != "Mimic" && kObj.name != "Well")
        {
            m_EarnData.field_item_data.Add(dropKey);
        }
        return itemDropData;
    }

    #endregion

    #region Private

    private void ReadJson()
    {
        // The first child of Field not named F_Camera becomes the dungeon field.
        GameObject kField = GameObject.Find( "Field" );
        foreach (Transform tr in kField.transform)
        {
            if(tr.gameObject.name != "F_Camera")
            {
                m_DungeonField = tr.gameObject;
                break;
            }
        }
        
        // For every type but Daily the field is narrowed to the child named by ms_SceneTag, so
        // that child must exist.
        if (WorldmapScene.ms_strDungeonType != "Daily")
        {
            m_DungeonField = m_DungeonField.transform.Find(ms_SceneTag).gameObject;
        }
        m_DungeonField.SetActive(true);		

        // Without JSON the field stays active but empty: no tables, dummies, boss or items.
        if( ms_MapDataJson == null )
        {
            return;
        }

        // A fresh load stores the JSON so LoadSavedData can rebuild the same map later; a restore
        // skips the write.
        if (!m_CrashRetry)
        {
            using (StreamWriter OutStreamWriter = new StreamWriter(Application.persistentDataPath + "/mapSave.bin", false))
            {
                OutStreamWriter.Write(ms_MapDataJson.ToString());
                OutStreamWriter.Close();
            }
        }

        ms_MapDataJson.GetField(ref m_MapInfo.Name, "name");
        ms_MapDataJson.GetField(ref random_str, "random_str");

        string strType = string.Empty;
        JSONObject data_field_object = ms_MapDataJson.GetField("field_item_data");
        // Entries without an id are skipped. The rest are sorted into herb, ore or well tables by
        // type, and any other type goes to the box table.
        for( int i = data_field_object.Count, j = 0; j < i; ++j )
        {
            JSONObject data = data_field_object[j];
            {
                if( data.HasField( "id" ) == false )
                {
                    continue;
                }

                FieldItemDropData fieldData = new FieldItemDropData();
                data.GetField( ref fieldData.Key, "key" );
                data.GetField( ref strType, "type" );
                data.GetField( ref fieldData.Id, "id" );
                data.GetField( ref fieldData.Count, "count" );

				if( data.HasField( "grade" ) == true )
				{
					data.GetField( ref fieldData.grade, "grade" );
				}

				if( strType == "Herb" )
				{
					m_MapInfo.herb_data.Add( fieldData );
				}
				else if( strType == "Ore" )
				{
					m_MapInfo.ore_data.Add( fieldData );
				}	
				else if( strType == "Ore" )
				{
					m_MapInfo.ore_data.Add( fieldData );
				}	
				else if( strType == "Well" )
				{
					m_MapInfo.well_data.Add( fieldData );
				}
				else
				{
                    m_MapInfo.box_data.Add(fieldData);
				}
            }
        }

        JSONObject data_battle = ms_MapDataJson.GetField( "field_battle_data" );
        if( data_battle )
        {
            for( int i = data_battle.Count, j = 0; j < i; ++j )
            {
                JSONObject data = data_battle[j];
                BattleData battleData = new BattleData();
                data.GetField( ref battleData.Key, "key" );
                data.GetField( ref battleData.monster_center, "monster_center" );
                data.GetField( ref battleData.monster_gold, "monster_gold" );
                
                // Missing or empty lists add no enemies; see SetMonsterData.
                JSONObject mlist = data.GetField( "monster_list" );
                SetMonsterData( battleData.monster_list, mlist );
                                
                JSONObject itemInfo = data.GetField( "item_data" );
                if( itemInfo)
                {
                    string szType = string.Empty;
                    itemInfo.GetField(ref szType, "type");
                    if (szType == "Monster")
                    {
                        MonsterDrop drop = new MonsterDrop();
                        itemInfo.GetField(ref drop.id, "id" );
                        battleData.DropData = drop;                        
                    }
                    else if( szType == "Accessory" || szType == "Armor" || szType == "Weapon" )
                    {
                    	EqDrop drop = new EqDrop();
                    	itemInfo.GetField( ref drop.id, "id" );
                    	battleData.DropData = drop;
                    }
                    else
                    {
						BattleDropItemBase drop = new BattleDropItemBase();
                        itemInfo.GetField(ref drop.id, "id" );
                        itemInfo.GetField(ref drop.Count, "count");
                        battleData.DropData = drop;
                    }
					if( itemInfo.HasField( "grade" ) == true )
					{
						itemInfo.GetField(ref battleData.DropData.grade, "grade" );
					}
					if( battleData.DropData != null )
					{
						battleData.DropData.type = szType;
					}
				}

                m_MapInfo.battle_data.Add( battleData );

                // One monster of the fight is picked through Utils.RandomCount to carry the item
                // drop and gold; only that monster is given them here.
                int nIndex = Utils.RandomCount(battleData.monster_list.Count);
                battleData.monster_list[nIndex].DropData = battleData.DropData;
                battleData.monster_list[nIndex].DropGold = battleData.monster_gold;
            }
        }

        // The boss block reads its key from "Key" and its monster from "boss", unlike field
        // battles; boss_scale is indexed directly, so it must be present.
        data_battle = ms_MapDataJson.GetField( "boss_battle_data" );
        if( data_battle )
        {
            data_battle.GetField( ref m_MapInfo.boss_battle_data.Key, "Key" );
            data_battle.GetField( ref m_MapInfo.boss_battle_data.monster_center, "boss" );
            data_battle.GetField( ref m_MapInfo.boss_battle_data.monster_gold, "monster_gold" );

            m_MapInfo.boss_data.BossScale = (float)data_battle["boss_scale"].n;

            JSONObject mlist = data_battle.GetField("monster_list");
            SetMonsterData( m_MapInfo.boss_battle_data.monster_list, mlist );

			// Every enemy whose id equals the boss id is flagged boss and given the scale; two
			// such entries would both be flagged.
			for( int i = 0; i < m_MapInfo.boss_battle_data.monster_list.Count; ++i )
			{
				if( m_MapInfo.boss_battle_data.monster_list[i].Id == m_MapInfo.boss_battle_data.monster_center )
				{
					m_MapInfo.boss_battle_data.monster_list[i].IsBoss		= true;
					m_MapInfo.boss_battle_data.monster_list[i].BossScale	= m_MapInfo.boss_data.BossScale;
				}
			}

            JSONObject itemInfo = data_battle.GetField("item_data");
            if (itemInfo)
            {
                string szType = string.Empty;
                itemInfo.GetField(ref szType, "type");
                if (szType == "Monster")
                {
                    MonsterDrop drop = new MonsterDrop();
                    itemInfo.GetField(ref drop.id, "id" );
					m_MapInfo.boss_battle_data.DropData = drop;
				}
                else if (szType == "Accessory" || szType == "Armor" || szType == "Weapon")
                {
                    EqDrop drop = new EqDrop();
                    itemInfo.GetField(ref drop.id, "id");
				    // Here only the equipment branch reads grade; field battles read it after the
				    // branch for every type.
				    itemInfo.GetField( ref drop.grade, "grade");
					m_MapInfo.boss_battle_data.DropData = drop;
				}
                else
                {
                    BattleDropItemBase drop = new BattleDropItemBase();
                    itemInfo.GetField(ref drop.id, "id" );
                    itemInfo.GetField(ref drop.Count, "count");
                    m_MapInfo.boss_battle_data.DropData = drop;
                }
				if( m_MapInfo.boss_battle_data.DropData != null )
				{
					m_MapInfo.boss_battle_data.DropData.type = szType;
				}
            }

            // Same single-monster choice as for field battles, here for the boss fight's drop and
            // gold.
            int nIndex = Utils.RandomCount(m_MapInfo.boss_battle_data.monster_list.Count);
            m_MapInfo.boss_battle_data.monster_list[nIndex].DropData = m_MapInfo.boss_battle_data.DropData;
            m_MapInfo.boss_battle_data.monster_list[nIndex].DropGold = m_MapInfo.boss_battle_data.monster_gold;
        }

        //Initialization
        m_ItemDummy.Clear();
        // Item_Dummy and Monster_Dummy must exist under the field; Function_Object below is
        // optional.
        Transform kDummy = m_DungeonField.transform.Find( "Item_Dummy" );
        int nSize = kDummy.childCount;
        for( int i = 0; i < nSize; ++i )
        {
            m_ItemDummy.Add( kDummy.GetChild(i) );
        }

        m_MobPosDummy.Clear();
        kDummy = m_DungeonField.transform.Find("Monster_Dummy");
        nSize = kDummy.childCount;
        for( int i = 0; i < nSize; ++i )
        {
            m_MobPosDummy.Add( kDummy.GetChild(i) );
        }
        // Names are compared as strings, so "Mob_10" sorts before "Mob_2"; battle entry j spawns
        // at the j-th name in this order.
        m_MobPosDummy.Sort(delegate(Transform t1, Transform t2)
        {
            return string.Compare(t1.gameObject.name, t2.gameObject.name);
        });

		m_TriggerObject.Clear();
		kDummy = m_DungeonField.transform.Find("Function_Object");
		if(kDummy != null)
		{
			nSize = kDummy.childCount;
			for( int i = 0; i < nSize; ++i )
			{
				m_TriggerObject.Add( kDummy.GetChild(i) );
			}
		}

        if ( m_FieldMon == null )
        {
            m_FieldMon = new GameObject( "FieldMon" );
        }

		//보스몬스터 생성하는 부분
        CMonster IMonster = ActorManager.CreateEnemyMonster(m_MapInfo.boss_battle_data.monster_center);
        // The boss is spawned before the field monsters, so it sits first in
        // ms_DungeonMonsterList; a failed creation is only logged and no boss entry is added.
        if(IMonster == null)
        {
            TELSAVAN.LogError("BossMonster is null =  " + m_MapInfo.boss_battle_data.monster_center);
        }
        else
        {
            CMonster SetMonster = IMonster;
            SetMonster.Status.IsBOSS = true;
            SetMonster.StartSpawn(m_DungeonField.transform.Find("Boss_Dummy").position);
			// Multiplies the prefab's own scale, so 1.5 on a scale of 2 gives 3.
			SetMonster.transform.localScale *= m_MapInfo.boss_data.BossScale;

			SetMonster.transform.parent = m_FieldMon.transform;
            SetMonster.ShowNickname(true);
            MonsterPosInfo info;
            info.trigger = null;
            info.key = m_MapInfo.boss_battle_data.Key;
            info.boss = true;
            info.go = SetMonster.gameObject;
            ms_DungeonMonsterList.Add(info);
        }

		// Objects are placed before monsters; SettleMonster drops the monster dummy list when it
		// finishes.
		SettleObject();
		SettleMonster();
	}

	/// <summary>
	/// All fields except option must exist; evade and cri stay floats, the rest are cast to int.
	/// IsBoss and BossScale are reset here, and the boss code then overrides them. A null list adds
	/// nothing.
	/// </summary>
	private void SetMonsterData( List<MonsterData> monsterList, JSONObject mlist )
	{
		if( mlist )
		{
			for( int i = 0; i < mlist.Count; ++i )
			{
				MonsterData moster = new MonsterData();
				moster.Id		= mlist[i]["id"].str;
				moster.Level	= (int)mlist[i]["level"].n;
				moster.Grade	= (int)mlist[i]["grade"].n;
				moster.Attack	= (int)mlist[i]["attack"].n;
				moster.Defence	= (int)mlist[i]["defence"].n;
				moster.HP		= (int)mlist[i]["hp"].n;
				moster.Evade	=      mlist[i]["evade"].f;
				moster.Cri		=      mlist[i]["cri"].f;
				moster.CriDmg	= (int)mlist[i]["cri_dmg"].n;
				moster.Option	= string.Empty;
				if( mlist[i].HasField("option" ) )
				{
					moster.Option = mlist[i]["option"].str;
				}
				moster.IsBoss = false;
				moster.BossScale = 1.0f;
				monsterList.Add( moster );
            }
		}
	}

	/// <summary>
	/// Spawns one monster per battle entry at the dummy of the same index, so there must be at
	/// least as many dummies as entries. The trigger comes from that dummy's TriggerObject. A
	/// failed creation is skipped and its dummy stays unused.
	/// </summary>
	private void SettleMonster()
	{
		for( int i = m_MapInfo.battle_data.Count, j = 0; j < i; ++j )
        {
            string strID = m_MapInfo.battle_data[j].monster_center;

			//몬스터 생성하는 부분
            CMonster IMonster = ActorManager.CreateEnemyMonster(strID);
            if(IMonster == null)
            {
                TELSAVAN.Log( IMonster + " Can't be created");
            }
            else
            {
				CMonster SetMonster = IMonster;
                Transform kTrans = m_MobPosDummy[j];
                (SetMonster.transform).parent = m_FieldMon.transform;
                SetMonster.StartSpawn(kTrans.position);
                SetMonster.ShowNickname(true);
                MonsterPosInfo info;
                info.go = (SetMonster.gameObject);
                info.trigger = kTrans.GetComponent<TriggerObject>();
                info.key = m_MapInfo.battle_data[j].Key;
                info.boss = false;
                ms_DungeonMonsterList.Add(info);
            }
        }
		
		// The dummies are not needed once every monster is placed.
		m_MobPosDummy.Clear();
		m_MobPosDummy = null;
	}

    /// <summary>
    /// Places objects until dummies or table entries run out, each on a random remaining dummy:
    /// herbs first, then ores, wells and boxes last. With 2 herbs, 1 ore and 5 dummies, three
    /// dummies get objects and two stay empty; with more entries than dummies, boxes are the first
    /// left out.
    /// </summary>
    private void SettleObject()
    {
        int nHerbCount = m_MapInfo.herb_data.Count;
        int nOreCount = m_MapInfo.ore_data.Count;
        int nBoxCount = m_MapInfo.box_data.Count;
        int nWellCount = m_MapInfo.well_data.Count;
        int nMaxSize = nHerbCount + nOreCount + nBoxCount + nWellCount;
        
        int nDummySize = m_ItemDummy.Count;
        while (true)
        {
            if (nDummySize == 0 || nMaxSize == 0)
            {
                break;
            }
            ObjectPosInfo info = new ObjectPosInfo();
            // The post-decrement passes the current count, then shrinks it to match the RemoveAt
            // that follows.
            int nRandom = Utils.RandomCount(nDummySize--);
            Transform tr = m_ItemDummy[nRandom];
            m_ItemDummy.RemoveAt(nRandom);
            GameObject obj = null;
            if(nHerbCount > 0)
            {
                obj = ResourceDB.GetInstance("Plant");
                info.type = OBJECT_TYPE.OT_HERB;
                --nHerbCount;
                // Keys are taken from the end of each table: with two herbs the first placed gets
                // herb_data[1], the next herb_data[0].
                info.dropKey = m_MapInfo.herb_data[nHerbCount].Key;
            }
            else if(nOreCount > 0)
            {
                obj = ResourceDB.GetInstance("Ore");
                info.type = OBJECT_TYPE.OT_ORE;
                --nOreCount;
                info.dropKey = m_MapInfo.ore_data[nOreCount].Key;
            }
            else if (nWellCount > 0)
            {
				obj = ResourceDB.GetInstance("Item_Well_01");
				obj.name = "Well";
                info.type = OBJECT_TYPE.OT_WELL;
                --nWellCount;
                info.dropKey = m_MapInfo.well_data[nWellCount].Key;
            }

            else
            {
                --nBoxCount;
                info.dropKey = m_MapInfo.box_data[nBoxCount].Key;
				obj = ResourceDB.GetInstance("Treasurebox_01");
				// For a Mimic entry a hidden Mimicbox named "Mimic" is parented to the dummy,
				// while a normal box is still placed there as the visible object.
				if(m_MapInfo.box_data[nBoxCount].Id == "Mimic")
                {
                    GameObject mimic = ResourceDB.GetInstance("Mimicbox_01");
                    mimic.transform.position = tr.transform.position;
                    mimic.transform.rotation = tr.transform.rotation;
                    mimic.transform.parent = tr.transform;
					mimic.gameObject.name = "Mimic";
					mimic.SetActive(false);
                }
                obj.name = "box";
                info.type = OBJECT_TYPE.OT_BOX;
            }
			info.go = obj;
			--nMaxSize;
			ms_DropItemList.Add(info);
			obj.transform.position = tr.position;
			obj.transform.rotation = tr.rotation;
			obj.transform.localScale = tr.localScale;
			obj.transform.parent = tr;

			// A dummy is activated only when it gets an object, so unused dummies keep their
			// state.
			tr.gameObject.SetActive(true);			
		}
	}	
	#endregion
	
	#region Trap handling
	/// <summary>
	/// Shows every flame statue found in the scene, not only those under this field.
	/// </summary>
	public void StartFlameTrap()
	{
		TrapFlameStatue[] trapFlameArr = GameObject.FindObjectsOfType<TrapFlameStatue>();
		foreach(TrapFlameStatue statue in trapFlameArr )
		{
			statue.Show();
		}
	}

   
	#endregion
}
