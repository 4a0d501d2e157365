// Stands in for the scm.JSONSerializer add-on: writes an object's public fields and properties as
// JSON and reads JSON back onto a new instance by member name. Public static members are written
// and read too (the data tables keep their rows in statics). src/ names it both as scm.JSONSerializer
// and unqualified, so the global class forwards to it.
using System;

namespace scm
{
	public static class JSONSerializer
	{
		public static string Serialize<T>(T obj) { return JsonText.Write(obj); }

		public static T Deserialize<T>(string json)
		{
			object tree = JsonText.Parse(json);
			var obj = tree as System.Collections.Generic.IDictionary<string, object>;
			if (obj == null || typeof(T).IsPrimitive || typeof(T) == typeof(string)) return (T)JsonText.To(tree, typeof(T));
			JsonText.Fill(null, typeof(T), obj, true);
			return (T)JsonText.To(tree, typeof(T));
		}
	}
}

public static class JSONSerializer
{
	public static string Serialize<T>(T obj) { return scm.JSONSerializer.Serialize(obj); }
	public static T Deserialize<T>(string json) { return scm.JSONSerializer.Deserialize<T>(json); }
}
