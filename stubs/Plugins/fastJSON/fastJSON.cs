// Stands in for the fastJSON add-on as src/ uses it: JSON.Parse gives a JsonData tree (objects and
// arrays alike), and FillObject/ToObject bind it onto a data class's public members by name.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace fastJSON
{
	public static class JSON
	{
		// A JSON object or array comes back as JsonData; a bare value as itself.
		public static object Parse(string json) { return JsonData.Wrap(JsonText.Parse(json)); }
	}

	public class JsonData
	{
		// An object node holds m_Data; an array node holds m_ListData. Nested nodes are JsonData too.
		public Dictionary<string, object> m_Data;
		public List<object> m_ListData;

		public JsonData() { m_Data = new Dictionary<string, object>(); }

		internal static object Wrap(object v)
		{
			if (v is Dictionary<string, object> d)
			{
				var r = new JsonData();
				foreach (var kv in d) r.m_Data[kv.Key] = Wrap(kv.Value);
				return r;
			}
			if (v is List<object> l)
			{
				var r = new JsonData { m_Data = null, m_ListData = l };
				for (int i = 0; i < l.Count; i++) l[i] = Wrap(l[i]);
				return r;
			}
			return v;
		}

		public object this[string key]
		{
			get { object v = null; if (m_Data != null) m_Data.TryGetValue(key, out v); return v; }
			set { m_Data[key] = value; }
		}

		public object this[int index] { get { return m_ListData[index]; } }

		public int Count { get { return m_ListData != null ? m_ListData.Count : m_Data.Count; } }

		public bool ContainsKey(string key) { return m_Data != null && m_Data.ContainsKey(key); }

		public int GetInt(string key) { return Convert.ToInt32(this[key], CultureInfo.InvariantCulture); }
		public bool GetBool(string key) { return Convert.ToBoolean(this[key], CultureInfo.InvariantCulture); }
		public string GetString(string key) { object v = this[key]; return v == null ? null : v as string ?? JsonText.To(v, typeof(string)) as string; }
		public JsonData GetObject(string key) { return this[key] as JsonData; }
		public List<object> GetArray(string key) { var v = this[key] as JsonData; return v == null ? null : v.m_ListData; }

		// Sets T's public static members from this object's fields (the data tables keep their rows there).
		public void FillObject<T>() { if (m_Data != null) JsonText.Fill(null, typeof(T), m_Data, true); }

		// A new T with its public members set from this object's fields.
		public T ToObject<T>() { return (T)JsonText.To(this, typeof(T)); }

		public override string ToString() { return JsonText.Write(this); }
	}
}
