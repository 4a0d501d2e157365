/*
 * Indexes the transforms in a hierarchy whose names contain "_dummy", keyed by the name with
 * "_dummy" removed, so that callers can fetch attachment points such as "head".
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Xml.XPath;

public class DummObjects
{
	Transform transform;
	Dictionary<string, Transform> dummyObjects = new Dictionary<string, Transform>();

	public void DummyList()
	{
		foreach (KeyValuePair<string, Transform> dummy in dummyObjects)
		{
			TELSAVAN.Log(dummy.Key + " - " + dummy.Value);
		}
	}
	
	
		
	public void Init(Transform transform)
	{
		this.transform = transform;
	}
	
	public void FindDummysInObject(Transform transform)
	{
		// Clears the index before each scan, so only the latest hierarchy is indexed.
		dummyObjects.Clear();
		
		FindChildByName("_dummy", transform);
	}

	/// <summary>
	/// Walks the hierarchy depth-first, root included; "head_dummy" becomes the key "head". A
	/// repeated key makes Add throw, and the catch logs it, so the first transform found keeps the
	/// key.
	/// </summary>
	void FindChildByName(string thisName, Transform thisObj)
	{
		if(thisObj.name.Contains(thisName))
		{
			string key = thisObj.name.Replace("_dummy", string.Empty); 
			
			try
			{
				dummyObjects.Add(key, thisObj);
			}
			catch(Exception e)
			{
				TELSAVAN.Log(key + " = parent(" + thisObj.parent.name + ")  : " + e.ToString());
			}
		}
		
		foreach(Transform child in thisObj)
		{
			FindChildByName(thisName, child);
		}
	}
	
	/// <summary>
	/// Returns null for an unknown name after logging it together with the name of the transform
	/// given to Init.
	/// </summary>
	public Transform GetDummy(string dummyName)
	{
		Transform ret;
		
		dummyObjects.TryGetValue(dummyName, out ret);
		
		if(ret == null)
		{
			TELSAVAN.Log("dummy not found!!! : " + dummyName + " (" + transform.name + ")");
		}
		
		return ret;
	}
}
