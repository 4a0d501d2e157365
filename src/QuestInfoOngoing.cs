using System.Collections.Generic;


/// 목표 '클리어타입' AND '클리어ID' AND '클리어회수' 추가
/// '퀘스트정보 받은카운트' -> '퀘스트정보 진행도'
public class QuestGoalOngoing
{
	/// 퀘스트클리어ID
	public string		clear_id;
	/// 퀘스트클리어종류
	public string		clear_type;
	/// 퀘스트정보 진행도
	public int			count;
	/// 퀘스트클리어회수
	public int			clear_count;	
	
	// 서버에 받지 않은 값
	public QuestGoal	data;
	
	/// <summary>
	/// (temDungeon)
	/// </summary>
	public bool	isComplete(bool checkTemDungeonItem = false)
	{
		// The stored count is the default progress; for material goals it is replaced by the live
		// inventory amount.
		int tmpCount = count;
		
		if( MaterialItem.isMaterialType(clear_type) )
		{
			MaterialItem item = PlayerInventory.GetItemByID(clear_id, false) as MaterialItem;
			// A missing inventory item counts as zero held.
			if( item == null )
				tmpCount = 0;
			else
				tmpCount = item.Count;
			
			// temDungeon 에 들어가 있기 때문에 인벤토리 수량에 임시로 넣어만 준다.
			if ( checkTemDungeonItem && QuestManager._inTempDungeonItem.ContainsKey( clear_id ) )
				tmpCount += QuestManager._inTempDungeonItem[clear_id];
		} 

		// The goal is done when the count reaches or passes clear_count.
		if( tmpCount < clear_count )
			return ( false );

		return ( true );
	}		
}

public class QuestRewardOngoing
{
	public string		id;
	/// 보상종류
	public string		reward_type;
	/// 보상수량
	public int			count;
	
	// 서버에 받지 않은 값
	public QuestReward	data;
}
/// <summary>
/// A quest's goals and rewards; the lists and data are filled on the client, not sent by the
/// server.
/// </summary>
public class QuestInfoOngoing
{
	/// 퀘스트ID
	public string		id;
	/// 퀘스트종류
	public string		type;
	/// 퀘스트상태
	public string		state;
	
	// 서버에 받지 않은 값 -------------------
	
	public List<QuestGoalOngoing>	quest = new List<QuestGoalOngoing>();	
	public List<QuestRewardOngoing>	reward = new List<QuestRewardOngoing>();

	public QuestInfo		data;
	
	// --------------------------- 서버에 받지 않은 값 
	
	/// 퀘스트완료여부 (클라전용)
	/// (temDungeon)
	public bool isComplete(bool checkTemDungeonItem = false)
	{
		// Every goal must be met; a quest with no goals counts as complete.
		for(int i=0; i<quest.Count; i++)
		{
			if(!quest[i].isComplete(checkTemDungeonItem))
				return false;
		}
		return true;
	}
	
	/// 퀘스트 정보 얻기 (클라전용)
	public QuestGoalOngoing	getQuest(string clearID)
	{
		// Returns the first goal with this clear_id, or null if none matches.
		for(int i=0; i<quest.Count; i++)
		{
			if( quest[i].clear_id == clearID )
				return quest[i];
		}
		return null;
	}
	
	/// 목표 string 얻기 (클라전용)
	/// (temDungeon)
	public string	getPrgsStr(string clearID= "", int temporayAddCount = 0)
	{
		// clearID가 ""(defualt value)이면 모든 퀘스트 프로그레스 문구
		// 아니면 해당 clearID 문구
		
		string str = string.Empty;
		
		for(int i=0; i<quest.Count; i++)
		{
			// Empty clearID builds one line per goal using stored counts; otherwise only the first
			// matching goal is shown, using inventory for materials.
			if(clearID.Length == 0)
			{
				QuestInfo _gridInfo = QuestData.GetData(id);
				
				string clearName = getDisplayClearName(quest[i].clear_type, quest[i].clear_id);
				
				// The extra count is added to every line. Example: count 3, add 2, clear_count 10
				// shows "-5/10".
				str += LocalizeManager.Translate("(퀘)") + _gridInfo.Name + " " + clearName + "-" + (quest[i].count + temporayAddCount) + "/" + quest[i].clear_count + "\n";
			}
			else if( quest[i].clear_id == clearID )
			{
				int finalCount = quest[i].count;
				if( MaterialItem.isMaterialType(quest[i].clear_type) )
				{
					MaterialItem item = PlayerInventory.GetItemByID(clearID, false) as MaterialItem;
					if( item == null )
						finalCount = 0;
					else
						finalCount = item.Count;
				}
				
				QuestInfo _gridInfo = QuestData.GetData(id);
				
				string clearName = getDisplayClearName(quest[i].clear_type, quest[i].clear_id);

				// Replaces, not appends, so only the matching goal's text is returned.
				str = LocalizeManager.Translate("(퀘)") + _gridInfo.Name + " " + clearName + "-" + (finalCount + temporayAddCount) + "/" + quest[i].clear_count;
				break;
			}
		}
		
		return str;
	}
	
	
	// 클리어type 이 머냐에 따라 clear_id 에 해당하는 아이템의 text 정보를 얻음
	public static string getDisplayClearName(string type, string id)
	{
		if( MaterialItem.isMaterialType(type) )
		{
			MaterialInfo materialInfo = MaterialData.GetData( id );
			return materialInfo.Name;
		}
		else if( type == "Monster" )
		{
			MonsterEnemyInfo info = MonsterEnemyData.GetData(id);
			return info.Name;
		}
		
		// Types other than material and "Monster" get no display name.
		return string.Empty;
	}
}




public class SomeQuest
{
    public List<QuestInfoOngoing> quest_list = new List<QuestInfoOngoing>();
}
