// Shared JSON text reader/writer and field binder behind the JSON add-on stand-ins in this folder
// (JSONObject, fastJSON, SimpleJson, scm.JSONSerializer, the Pomelo client). Not an add-on itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Reads JSON text by recursive descent, with Value picking a branch from the first non-space
/// character and calling itself for object members and array items; Write emits values by kind and
/// falls back to public fields and properties for other objects. Fill binds a parsed object onto a
/// class, matching each key to a member by exact name and then ignoring case, skipping keys that
/// match none, and passes the value to To, which recurses through arrays, lists and dictionaries
/// and calls Fill again for nested objects. Members builds each type's member table once per
/// statics flag and keeps it in a locked cache.
/// </summary>
static class JsonText
{
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	// Objects become what newObj makes (Dictionary by default), arrays what newArr makes (List by
	// default), numbers long when integral and in range, else double.
	public static object Parse(string s, Func<IDictionary<string, object>> newObj = null, Func<IList<object>> newArr = null)
	{
		int p = 0;
		object v = Value(s, ref p, newObj ?? (() => new Dictionary<string, object>()), newArr ?? (() => new List<object>()));
		Ws(s, ref p);
		if (p < s.Length) throw new FormatException("JSON: unexpected text at " + p);
		return v;
	}

	static void Ws(string s, ref int p) { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

	static object Value(string s, ref int p, Func<IDictionary<string, object>> no, Func<IList<object>> na)
	{
		Ws(s, ref p);
		if (p >= s.Length) throw new FormatException("JSON: unexpected end");
		char c = s[p];
		if (c == '{')
		{
			var d = no(); p++; Ws(s, ref p);
			if (p < s.Length && s[p] == '}') { p++; return d; }
			while (true)
			{
				Ws(s, ref p);
				if (p >= s.Length || s[p] != '"') throw new FormatException("JSON: key expected at " + p);
				string k = Str(s, ref p);
				Ws(s, ref p);
				if (p >= s.Length || s[p] != ':') throw new FormatException("JSON: ':' expected at " + p);
				p++;
				d[k] = Value(s, ref p, no, na);
				Ws(s, ref p);
				if (p < s.Length && s[p] == ',') { p++; continue; }
				if (p < s.Length && s[p] == '}') { p++; return d; }
				throw new FormatException("JSON: ',' or '}' expected at " + p);
			}
		}
		if (c == '[')
		{
			var l = na(); p++; Ws(s, ref p);
			if (p < s.Length && s[p] == ']') { p++; return l; }
			while (true)
			{
				l.Add(Value(s, ref p, no, na));
				Ws(s, ref p);
				if (p < s.Length && s[p] == ',') { p++; continue; }
				if (p < s.Length && s[p] == ']') { p++; return l; }
				throw new FormatException("JSON: ',' or ']' expected at " + p);
			}
		}
		if (c == '"') return Str(s, ref p);
		if (string.CompareOrdinal(s, p, "true", 0, 4) == 0) { p += 4; return true; }
		if (string.CompareOrdinal(s, p, "false", 0, 5) == 0) { p += 5; return false; }
		if (string.CompareOrdinal(s, p, "null", 0, 4) == 0) { p += 4; return null; }
		int b = p;
		while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0) p++;
		if (p == b) throw new FormatException("JSON: unexpected '" + c + "' at " + p);
		string n = s.Substring(b, p - b);
		if (n.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(n, NumberStyles.AllowLeadingSign, Inv, out long lv)) return lv;
		return double.Parse(n, NumberStyles.Float, Inv);
	}

	static string Str(string s, ref int p)
	{
		var sb = new StringBuilder();
		p++;
		while (p < s.Length)
		{
			char c = s[p++];
			if (c == '"') return sb.ToString();
			if (c != '\\') { sb.Append(c); continue; }
			char e = s[p++];
			switch (e)
			{
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u': sb.Append((char)Convert.ToInt32(s.Substring(p, 4), 16)); p += 4; break;
				default: sb.Append(e); break;
			}
		}
		throw new FormatException("JSON: unterminated string");
	}

	public static string Write(object v) { var sb = new StringBuilder(); Write(sb, v, true); return sb.ToString(); }

	public static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}

	public static string Num(double d)
	{
		if (double.IsNaN(d) || double.IsInfinity(d)) return "null";
		return d.ToString("R", Inv);
	}

	// Writes any value: JSON nodes of the add-ons, dictionaries, lists, primitives, enums (by name),
	// and other objects by their public fields and properties (statics too when top is set).
	public static void Write(StringBuilder sb, object v, bool top = false)
	{
		switch (v)
		{
			case null: sb.Append("null"); return;
			case string s: Quote(sb, s); return;
			case bool b: sb.Append(b ? "true" : "false"); return;
			case char ch: Quote(sb, ch.ToString()); return;
			case Enum en: Quote(sb, en.ToString()); return;
			case float f: sb.Append(f.ToString("R", Inv)); return;
			case double d: sb.Append(Num(d)); return;
			case JSONObject jo: jo.Write(sb); return;
			case fastJSON.JsonData jd: Write(sb, (object)jd.m_ListData ?? jd.m_Data); return;
			case IConvertible cv when v.GetType().IsPrimitive || v is decimal: sb.Append(cv.ToString(Inv)); return;
			case DateTime dt: Quote(sb, dt.ToString("o", Inv)); return;
			case IDictionary dict:
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in dict)
				{
					if (!first) sb.Append(',');
					first = false;
					Quote(sb, Convert.ToString(e.Key, Inv)); sb.Append(':'); Write(sb, e.Value);
				}
				sb.Append('}');
				return;
			case IEnumerable list:
				sb.Append('[');
				bool firstItem = true;
				foreach (object o in list) { if (!firstItem) sb.Append(','); firstItem = false; Write(sb, o); }
				sb.Append(']');
				return;
		}
		sb.Append('{');
		bool fm = true;
		foreach (var m in Members(v.GetType(), top).Values)
		{
			if (!fm) sb.Append(',');
			fm = false;
			Quote(sb, m.Name); sb.Append(':');
			Write(sb, m is FieldInfo fi ? fi.GetValue(fi.IsStatic ? null : v) : ((PropertyInfo)m).GetValue(v));
		}
		sb.Append('}');
	}

	// ---- binding parsed JSON onto classes by member name ----

	static readonly Dictionary<(Type, bool), Dictionary<string, MemberInfo>> memberCache = new Dictionary<(Type, bool), Dictionary<string, MemberInfo>>();

	// Public fields and read/write properties of t (with statics when statics is set), by name.
	static Dictionary<string, MemberInfo> Members(Type t, bool statics)
	{
		lock (memberCache)
		{
			if (memberCache.TryGetValue((t, statics), out var m)) return m;
			m = new Dictionary<string, MemberInfo>();
			var flags = BindingFlags.Public | BindingFlags.Instance | (statics ? BindingFlags.Static | BindingFlags.FlattenHierarchy : 0);
			foreach (var f in t.GetFields(flags))
				if (!f.IsLiteral && !m.ContainsKey(f.Name)) m[f.Name] = f;
			foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null && !m.ContainsKey(p.Name)) m[p.Name] = p;
			memberCache[(t, statics)] = m;
			return m;
		}
	}

	static MemberInfo Find(Dictionary<string, MemberInfo> ms, string key)
	{
		if (ms.TryGetValue(key, out var m)) return m;
		foreach (var kv in ms) if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)) return kv.Value;
		return null;
	}

	// Sets target's members (the static ones of t when target is null) from the JSON object src.
	// Collections are replaced by new ones, so loading twice does not duplicate rows.
	public static void Fill(object target, Type t, IDictionary<string, object> src, bool statics)
	{
		var ms = Members(t, statics);
		foreach (var kv in src)
		{
			var m = Find(ms, kv.Key);
			if (m is FieldInfo f)
			{
				if (target == null && !f.IsStatic) continue;
				object cur = f.IsInitOnly ? f.GetValue(f.IsStatic ? null : target) : null;
				object nv = To(kv.Value, f.FieldType, cur);
				if (!f.IsInitOnly) f.SetValue(f.IsStatic ? null : target, nv);
			}
			else if (m is PropertyInfo p && target != null)
			{
				p.SetValue(target, To(kv.Value, p.PropertyType));
			}
		}
	}

	// Converts a parsed JSON value to type t: new lists, dictionaries and objects, except that a
	// given existing one (a readonly field's) is cleared and refilled in place.
	public static object To(object v, Type t, object existing = null)
	{
		if (v is fastJSON.JsonData jd) v = (object)jd.m_ListData ?? jd.m_Data;
		if (t == typeof(object)) return v;
		var under = Nullable.GetUnderlyingType(t);
		if (v == null) return t.IsValueType && under == null ? Activator.CreateInstance(t) : null;
		if (under != null) t = under;
		if (t == typeof(string)) return v as string ?? (v is IDictionary || v is IList ? Write(v) : Convert.ToString(v is bool bb ? (bb ? "true" : "false") : v, Inv));
		if (t.IsEnum)
			return v is string es ? (es.Length == 0 ? Activator.CreateInstance(t) : Enum.Parse(t, es, true)) : Enum.ToObject(t, Convert.ToInt64(v, Inv));
		if (t.IsPrimitive || t == typeof(decimal))
		{
			if (v is string ps && ps.Trim().Length == 0) return Activator.CreateInstance(t);
			if (t == typeof(bool) && v is string bs) return bs == "1" || bs.Equals("true", StringComparison.OrdinalIgnoreCase);
			if (v is double dv && t != typeof(double) && t != typeof(float) && t != typeof(decimal)) v = Math.Truncate(dv);
			return Convert.ChangeType(v, t, Inv);
		}
		if (t == typeof(DateTime)) return v is string ds ? DateTime.Parse(ds, Inv, DateTimeStyles.RoundtripKind) : new DateTime(Convert.ToInt64(v, Inv));
		if (t.IsArray)
		{
			var et = t.GetElementType();
			var src = v as IList ?? new object[0];
			var arr = Array.CreateInstance(et, src.Count);
			for (int i = 0; i < src.Count; i++) arr.SetValue(To(src[i], et), i);
			return arr;
		}
		if (v is IList list)
		{
			var lt = typeof(IList).IsAssignableFrom(t) ? t : typeof(List<>).MakeGenericType(t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object));
			var target = existing as IList ?? (IList)Activator.CreateInstance(lt);
			target.Clear();
			var et = lt.IsGenericType ? lt.GetGenericArguments()[0] : typeof(object);
			foreach (object o in list) target.Add(To(o, et));
			return target;
		}
		if (v is IDictionary<string, object> obj)
		{
			if (typeof(IDictionary).IsAssignableFrom(t))
			{
				var dict = existing as IDictionary ?? (IDictionary)Activator.CreateInstance(t);
				dict.Clear();
				var ga = t.IsGenericType ? t.GetGenericArguments() : new[] { typeof(string), typeof(object) };
				foreach (var kv in obj) dict[ga[0] == typeof(string) ? kv.Key : To(kv.Key, ga[0])] = To(kv.Value, ga[1]);
				return dict;
			}
			object o = existing ?? Activator.CreateInstance(t, true);
			Fill(o, t, obj, false);
			return o;
		}
		return Convert.ChangeType(v, t, Inv);
	}
}
