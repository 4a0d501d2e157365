/*
 * Keeps one scene-wide registry of GainItem children keyed by type, reached through the static
 * instance that Awake sets and OnDestroy clears. Callers look up an item or add to its count.
 * While the list is active, the item's UpdateItem is used. Otherwise its count is set directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class GainItemList : MonoBehaviour
{
	public Dictionary< GainItemType, GainItem > GainItems = new Dictionary<GainItemType, GainItem>();

	// Use this for initialization
	void Awake ()
	{
		instance = this;
		
		GainItem[] items = GetComponentsInChildren< GainItem >();

		foreach( GainItem gainItem in items )
		{
			// When two children share a type, the later one in GetComponentsInChildren order
			// replaces the earlier one.
			GainItems[ gainItem.type ] = gainItem;
		}
	}

	void OnDisable()
	{
		foreach (KeyValuePair<GainItemType, GainItem> item in GainItems) 
		{
			item.Value.SkipAnimation();
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static GainItem GetGainItem(GainItemType type) 
	{
		if (!instance)
				return null;
		
		if (!instance.GainItems.ContainsKey (type))
				return null;

		return instance.GainItems [type];
	}
	
	public static GainItem AddItem( GainItemType type, int count ) 
	{
		if ( instance == null )
		{
			return null;
		}

		GainItem gainItem = GetGainItem( type );
		if ( gainItem == null )
		{
			return null;
		}
		
		if( instance.gameObject.activeInHierarchy )
		{
			gainItem.UpdateItem( count );
		}
		else
		{
			gainItem.SetCount( gainItem.count + count );
		}

		return gainItem;
	}

	public static GainItemList instance = null;
}
