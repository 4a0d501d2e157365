/*
 * Keeps the player's ally monsters in a shared static list and manages their actors' GameObjects.
 * AddMon appends a monster, builds its actor and parents it, hidden, under this singleton's
 * transform. DelMon and Clear destroy actor GameObjects as entries leave the list, while
 * Deactivate only hides them. Lookups are linear searches that return the first match or null.
 * Sort stores the chosen label in static fields that SortFunc reads during List.Sort.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAllyMonList : MonoSingleton<PlayerAllyMonList>
{
#region Member Variables
	public static List<AllyMonster> AllyMonList = new List<AllyMonster>();
	public static List<string> NewMonsterIdList = new List<string>();
#endregion

#region Initialization Functions
	public static void InitList()
	{
		Clear();
	}
#endregion

#region Main Functions
	public static void Clear()
	{
		for (int i = 0; i < AllyMonList.Count; i++)
		{
			if(AllyMonList[i].Actor != null)
				GameObject.Destroy(AllyMonList[i].Actor.gameObject);
		}

		AllyMonList.Clear ();		
	}

	public static void Deactivate()
	{
		for (int i = 0; i < AllyMonList.Count; i++)
		{
			if(AllyMonList[i].Actor != null)
				AllyMonList[i].Actor.gameObject.SetActive(false);
		}
	}
	
	public static void AddMon( AllyMonster allyMon )
	{
		AllyMonList.Add( allyMon );
		
		CActor actor = allyMon.GetActor();
		actor.transform.parent = MonoSingleton<PlayerAllyMonList>.instance.transform;
		actor.SetActive(false);
		
	}
	
	/// <summary>
	/// With del true, the monster is also removed and its actor destroyed through DelMon. Either
	/// way the result is null when no UID matches.
	/// </summary>
	public static AllyMonster GetMon( string uid, bool del = false )
	{
		AllyMonster mon = null;
		if( del )
		{
			mon = DelMon( uid );
		}
		else
		{
			mon = FindMonByUID( uid );
		}
		
		return mon;
	}
	
	//! UID로 찾아서 삭제한다
	public static AllyMonster DelMon( string uid )
	{
		AllyMonster mon = FindMonByUID( uid );
		if( mon == null )
		{
			TELSAVAN.Log("AllyMonster not found!!!");
			return null;
		}
		GameObject.Destroy( mon.Actor.gameObject );
		AllyMonList.Remove( mon );		
		
		return mon;
	}
	
	public static AllyMonster FindMonByUID( string uid )
	{
		return AllyMonList.Find( delegate( AllyMonster _allyMon ) { return _allyMon.UID == uid; } );
	}
	
	public static AllyMonster FindMonByID( string id )
	{
		return AllyMonList.Find( delegate( AllyMonster _allyMon ) { return _allyMon.Id == id; } );
	}
	
	private static string _sortMethodValue;
	private static bool _sortAccend;	//! true 오름차순, false 내림차순
	
	public static void Sort( string sortMethod, bool bAccend )
	{
		_sortMethodValue = sortMethod;
		_sortAccend = bAccend;
		AllyMonList.Sort( SortFunc );
	}
	
	/// <summary>
	/// Picks the comparer by matching the localized label strings, so the label passed to Sort must
	/// come from the same translation. With no match, every pair compares equal, and because
	/// List.Sort is not stable the order may still change.
	/// </summary>
	private static int SortFunc( AllyMonster a, AllyMonster b )
	{
		if( _sortMethodValue == LocalizeManager.Translate("등급순") )
		{
			return SortGrade( a, b );
		}
		else if( _sortMethodValue == LocalizeManager.Translate("레벨순") )
		{
			return SortLevel( a, b );
		}	
		else if( _sortMethodValue == LocalizeManager.Translate("타입순") )
		{
			return SortType( a, b );
		}	
		else if( _sortMethodValue == LocalizeManager.Translate("획득순") )
		{
			return SortCreatedTime( a, b );
		}
		
		return 0;
	}
	
	//! A가 더 크면 -1 리턴. ( A가 더 큰 값이 되어 리스트에서 앞에 있음 )	
	public static int SortGrade( AllyMonster a, AllyMonster b )
	{
		// Higher grade sorts first, and equal grades fall to SortLevel. Example: grades 3 and 3
		// with levels 10 and 7 returns -1, so a precedes b.
		if( a.Grade == b.Grade )
		{
			if( a.LV == b.LV )
				return 0;
			
			int sortRes = SortLevel(a, b);
			return sortRes;
		}
		else if( a.Grade < b.Grade )
			return 1;
		else
			return -1;
	}
	
	//! A가 더 크면 -1 리턴. ( A가 더 큰 값이 되어 리스트에서 앞에 있음 )	
	private static int SortLevel( AllyMonster a, AllyMonster b )
	{
		// Equal levels with different grades defer to SortGrade, which then decides on grade
		// alone, so the two methods never call each other in a loop.
		if( a.LV == b.LV )
		{
			int sortRes = 0;
			if (a.Grade != b.Grade) {
				sortRes = SortGrade(a, b);
			}
			return sortRes;
		}
		else if( a.LV > b.LV )
			return -1;
		else
			return 1;
	}	
	
	//! A가 더 크면 -1 리턴. ( A가 더 큰 값이 되어 리스트에서 앞에 있음 )
	private static int SortCreatedTime( AllyMonster a, AllyMonster b )
	{
		// A larger CreatedTime, meaning a more recent monster, sorts first.
		if( a.CreatedTime == b.CreatedTime )
			return 0;
		else if( a.CreatedTime < b.CreatedTime )
			return 1;
		else
			return -1;
	}	
	
	private static int SortType( AllyMonster a, AllyMonster b )
	{
		int ac = 0;
		int bc = 0;
		// Class ranks are Attack 0, Balance 1, Defence 3 and anything else 4. The lower rank sorts
		// first, and equal ranks fall back to grade, then level. The class is read from the actor,
		// not from the Class field.
		if(a.Actor.Status.CLASS == "Attack") ac = 0;
		else if(a.Actor.Status.CLASS == "Balance") ac = 1;
		else if(a.Actor.Status.CLASS == "Defence") ac = 3;
		else ac = 4;
		
		if(b.Actor.Status.CLASS == "Attack") bc = 0;
		else if(b.Actor.Status.CLASS == "Balance") bc = 1;
		else if(b.Actor.Status.CLASS == "Defence") bc = 3;
		else bc = 4;
		
		if( ac == bc )
		{
			int sortRes = SortGrade(a, b);
			return sortRes;
		}
		else if( ac > bc )
			return 1;
		else
			return -1;
	}	
#endregion
}
