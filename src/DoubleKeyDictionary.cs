using System.Collections.Generic;

/// <summary>
/// A table looked up by two keys, e.g. (price type, item type). Add throws on a pair already
/// present, like Dictionary.Add.
/// </summary>
public class DoubleKeyDictionary<K1, K2, V>
{
	Dictionary<K1, Dictionary<K2, V>> table = new Dictionary<K1, Dictionary<K2, V>>();

	public void Add(K1 key1, K2 key2, V value)
	{
		Dictionary<K2, V> inner;
		if (!table.TryGetValue(key1, out inner))
			table[key1] = inner = new Dictionary<K2, V>();
		inner.Add(key2, value);
	}

	public bool ContainsKey(K1 key1, K2 key2)
	{
		Dictionary<K2, V> inner;
		return table.TryGetValue(key1, out inner) && inner.ContainsKey(key2);
	}

	public V this[K1 key1, K2 key2]
	{
		get { return table[key1][key2]; }
		set
		{
			Dictionary<K2, V> inner;
			if (!table.TryGetValue(key1, out inner))
				table[key1] = inner = new Dictionary<K2, V>();
			inner[key2] = value;
		}
	}

	public void Clear()
	{
		table.Clear();
	}
}
