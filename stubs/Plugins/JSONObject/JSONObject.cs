// Stands in for the JSONObject add-on: a mutable JSON tree (type, list, keys, str, n, b) that parses
// and prints real JSON. Written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public bool b;
	// Numbers keep both forms, so integers print back exactly; n and f read them as float.
	public double d;
	public long i;
	public bool isInteger;

	public float n { get { return (float)d; } set { SetNumber(FromFloat(value)); } }
	public float f { get { return (float)d; } }

	public JSONObject() { }
	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT) list = new List<JSONObject>();
		if (t == Type.OBJECT) keys = new List<string>();
	}
	public JSONObject(bool v) { type = Type.BOOL; b = v; }
	public JSONObject(float v) { SetNumber(FromFloat(v)); }
	public JSONObject(double v) { SetNumber(v); }
	public JSONObject(int v) { SetNumber(v); }
	public JSONObject(long v) { SetNumber(v); }

	// Parses JSON text; empty text gives a NULL node. The other arguments are accepted as callers pass them.
	public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrEmpty(json) || json.Trim().Length == 0) return;
		// The maxDepth, storeExcessLevels and strict arguments are ignored here, so the whole text
		// is always parsed. In the add-on, maxDepth limits how deep parsing goes, and
		// storeExcessLevels keeps the deeper levels as text.
		From(JsonText.Parse(json));
	}

	public static JSONObject obj { get { return new JSONObject(Type.OBJECT); } }
	public static JSONObject arr { get { return new JSONObject(Type.ARRAY); } }
	static JSONObject StringObject(string s) { return new JSONObject { type = Type.STRING, str = s }; }

	void From(object v)
	{
		switch (v)
		{
			case null: type = Type.NULL; break;
			case string s: type = Type.STRING; str = s; break;
			case bool bv: type = Type.BOOL; b = bv; break;
			case long lv: SetNumber(lv); break;
			case double dv: SetNumber(dv); break;
			case IDictionary<string, object> dict:
				type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>();
				foreach (var kv in dict) { var c = new JSONObject(); c.From(kv.Value); keys.Add(kv.Key); list.Add(c); }
				break;
			case IList<object> l:
				type = Type.ARRAY; list = new List<JSONObject>();
				foreach (var o in l) { var c = new JSONObject(); c.From(o); list.Add(c); }
				break;
		}
	}

	void SetNumber(double v)
	{
		type = Type.NUMBER; d = v;
		isInteger = v == Math.Floor(v) && Math.Abs(v) < 9.2e18;
		i = (long)v;
	}
	// A float keeps its shortest decimal form (0.1f prints as 0.1).
	static double FromFloat(float v) { return double.Parse(v.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
	void SetNumber(long v) { type = Type.NUMBER; d = v; i = v; isInteger = true; }

	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsBool { get { return type == Type.BOOL; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsObject { get { return type == Type.OBJECT; } }

	public int Count { get { return list == null ? 0 : list.Count; } }

	public JSONObject this[int index]
	{
		get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
		set { if (list != null && index >= 0 && index < list.Count) list[index] = value; }
	}

	public JSONObject this[string key]
	{
		get { return GetField(key); }
		set { SetField(key, value); }
	}

	public void Add(JSONObject o)
	{
		if (o == null) return;
		if (type != Type.OBJECT)
		{
			type = Type.ARRAY;
			if (list == null) list = new List<JSONObject>();
		}
		list.Add(o);
		// The add-on's Add turns any non-array node, objects included, into an ARRAY. Here an
		// OBJECT stays an object, and the new child gets a key equal to the new count. For
		// example, adding to an object with two fields stores the child under "3".
		if (type == Type.OBJECT) keys.Add(list.Count.ToString(CultureInfo.InvariantCulture));
	}
	public void Add(string v) { Add(StringObject(v)); }
	public void Add(bool v) { Add(new JSONObject(v)); }
	public void Add(int v) { Add(new JSONObject(v)); }
	public void Add(long v) { Add(new JSONObject(v)); }
	public void Add(float v) { Add(new JSONObject(v)); }
	public void Add(double v) { Add(new JSONObject(v)); }

	public void AddField(string name, JSONObject o)
	{
		if (o == null) o = new JSONObject();
		if (type != Type.OBJECT)
		{
			if (type == Type.ARRAY && keys == null)
			{
				keys = new List<string>();
				for (int k = 0; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
			}
			type = Type.OBJECT;
			if (list == null) list = new List<JSONObject>();
			if (keys == null) keys = new List<string>();
		}
		keys.Add(name);
		list.Add(o);
	}
	public void AddField(string name, string v) { AddField(name, StringObject(v)); }
	public void AddField(string name, bool v) { AddField(name, new JSONObject(v)); }
	public void AddField(string name, int v) { AddField(name, new JSONObject(v)); }
	public void AddField(string name, long v) { AddField(name, new JSONObject(v)); }
	public void AddField(string name, float v) { AddField(name, new JSONObject(v)); }
	public void AddField(string name, double v) { AddField(name, new JSONObject(v)); }

	public void SetField(string name, JSONObject o)
	{
		int k = keys == null ? -1 : keys.IndexOf(name);
		// This replaces the value in place, so the field keeps its position. The add-on's SetField
		// removes an existing field and adds it again, which moves it to the end of the object.
		if (k >= 0 && type == Type.OBJECT) list[k] = o ?? new JSONObject();
		else AddField(name, o);
	}
	public void SetField(string name, string v) { SetField(name, StringObject(v)); }
	public void SetField(string name, bool v) { SetField(name, new JSONObject(v)); }
	public void SetField(string name, int v) { SetField(name, new JSONObject(v)); }
	public void SetField(string name, long v) { SetField(name, new JSONObject(v)); }
	public void SetField(string name, float v) { SetField(name, new JSONObject(v)); }
	public void SetField(string name, double v) { SetField(name, new JSONObject(v)); }

	public bool HasField(string name) { return type == Type.OBJECT && keys.IndexOf(name) >= 0; }

	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT) return null;
		int k = keys.IndexOf(name);
		return k >= 0 ? list[k] : null;
	}

	// Each form sets the value when the field is there and of a fitting type, and tells whether it did.
	public bool GetField(ref string field, string name)
	{
		var o = GetField(name);
		if (o == null || o.type != Type.STRING) return false;
		field = o.str; return true;
	}
	public bool GetField(ref bool field, string name)
	{
		var o = GetField(name);
		if (o == null || o.type != Type.BOOL) return false;
		field = o.b; return true;
	}
	public bool GetField(ref int field, string name)
	{
		var o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.isInteger ? (int)o.i : (int)o.d; return true;
	}
	public bool GetField(ref long field, string name)
	{
		var o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.isInteger ? o.i : (long)o.d; return true;
	}
	public bool GetField(ref float field, string name)
	{
		var o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = (float)o.d; return true;
	}
	public bool GetField(ref double field, string name)
	{
		var o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.d; return true;
	}

	// The out forms give the type's default when the field is missing or of another type, and then
	// call fail (if given) with the name.
	public delegate void FieldNotFound(string name);
	public bool GetField(out string field, string name, FieldNotFound fail) { field = null; return Got(GetField(ref field, name), name, fail); }
	public bool GetField(out bool field, string name, FieldNotFound fail) { field = false; return Got(GetField(ref field, name), name, fail); }
	public bool GetField(out int field, string name, FieldNotFound fail) { field = 0; return Got(GetField(ref field, name), name, fail); }
	public bool GetField(out long field, string name, FieldNotFound fail) { field = 0; return Got(GetField(ref field, name), name, fail); }
	public bool GetField(out float field, string name, FieldNotFound fail) { field = 0; return Got(GetField(ref field, name), name, fail); }
	static bool Got(bool ok, string name, FieldNotFound fail)
	{
		if (!ok && fail != null) fail(name);
		return ok;
	}

	public void Clear()
	{
		type = Type.NULL;
		// The add-on empties list and keys and sets str to an empty string. Here list, keys and
		// str become null, though Count still reports 0.
		list = null; keys = null; str = null; b = false; d = 0; i = 0;
	}

	internal void Write(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: JsonText.Quote(sb, str ?? ""); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.NUMBER: sb.Append(isInteger ? i.ToString(CultureInfo.InvariantCulture) : JsonText.Num(d)); break;
			case Type.ARRAY:
				sb.Append('[');
				for (int k = 0; k < list.Count; k++) { if (k > 0) sb.Append(','); list[k].Write(sb); }
				sb.Append(']');
				break;
			case Type.OBJECT:
				sb.Append('{');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					JsonText.Quote(sb, keys[k]); sb.Append(':'); list[k].Write(sb);
				}
				sb.Append('}');
				break;
			default: sb.Append("null"); break;
		}
	}

	// Lets callers test a looked-up field with if (json["x"]).
	public static implicit operator bool(JSONObject o) { return o != null; }

	public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
}
