using System;
using System.Collections.Generic;

/// <summary>
/// Named events ("SecTimer", "onLobbyScene", ...). Listeners run in the order they were added; a
/// listener may add or remove listeners while an event is being dispatched. The tag given with a
/// listener (usually the adding component) lets removeEventListenerByTag drop all of its listeners.
/// </summary>
public class EventManager
{
	class Listener
	{
		public Action<ZEvent> call;
		public object tag;
	}

	static Dictionary<string, List<Listener>> listeners = new Dictionary<string, List<Listener>>();

	public static void addEventListener(string type, Action<ZEvent> listener, object tag = null)
	{
		if (listener == null)
			return;
		List<Listener> list;
		if (!listeners.TryGetValue(type, out list))
			listeners[type] = list = new List<Listener>();
		list.Add(new Listener { call = listener, tag = tag });
	}

	public static void removeEventListener(string type, Action<ZEvent> listener)
	{
		List<Listener> list;
		if (listeners.TryGetValue(type, out list))
			list.RemoveAll(l => l.call == listener);
	}

	/// <summary>
	/// Removes the listener that is running with this event.
	/// </summary>
	public static void removeEventListener(ZEvent e)
	{
		List<Listener> list;
		if (e != null && e._type != null && listeners.TryGetValue(e._type, out list))
			list.Remove(e._listener as Listener);
	}

	public static void removeEventListenerByTag(string type, object tag)
	{
		List<Listener> list;
		if (listeners.TryGetValue(type, out list))
			list.RemoveAll(l => l.tag != null && l.tag.Equals(tag));
	}

	public static void clearEventListener(string type)
	{
		listeners.Remove(type);
	}

	/// <summary>
	/// Calls each listener of the type with e (a new empty event when null). A listener removed
	/// by an earlier one during the same dispatch is not called.
	/// </summary>
	public static void dispatchEvent(string type, ZEvent e = null)
	{
		List<Listener> list;
		if (!listeners.TryGetValue(type, out list) || list.Count == 0)
			return;
		if (e == null)
			e = new ZEvent();
		foreach (Listener l in list.ToArray())
		{
			List<Listener> now;
			if (!listeners.TryGetValue(type, out now) || !now.Contains(l))
				continue;
			e._type = type;
			e._listener = l;
			l.call(e);
		}
	}
}
