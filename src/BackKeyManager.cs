using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device back key (Escape). Screens subscribe a handler while they are open and unsubscribe it
/// when they close. A press runs one handler: the most urgent kind of action wins (a Peco popup
/// before other popups, popups before leaving a scene, leaving a scene before the exit question),
/// and among the same kind the latest subscriber.
/// </summary>
public class BackKeyManager : MonoBehaviour
{
	public enum BackKeyAction
	{
		ShowPopup_ExitGame,
		BackToLobby,
		ClosePopup,
		ClosePecoPopup,
	}

	class Entry
	{
		public BackKeyAction action;
		public Action callback;
	}

	static List<Entry> entries = new List<Entry>();
	static BackKeyManager driver;

	public static void Subscribe(BackKeyAction action, Action callback)
	{
		if (callback == null)
			return;
		entries.Add(new Entry { action = action, callback = callback });
		if (driver == null)
		{
			GameObject go = new GameObject("BackKeyManager");
			DontDestroyOnLoad(go);
			driver = go.AddComponent<BackKeyManager>();
		}
	}

	public static void Unsubscribe(BackKeyAction action, Action callback)
	{
		int i = entries.FindLastIndex(e => e.action == action && e.callback == callback);
		if (i >= 0)
			entries.RemoveAt(i);
	}

	void Update()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
			return;
		Entry top = null;
		foreach (Entry e in entries)
			if (top == null || e.action >= top.action)
				top = e;
		if (top != null)
			top.callback();
	}
}
