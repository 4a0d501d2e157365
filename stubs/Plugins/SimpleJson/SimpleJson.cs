// Stands in for the SimpleJson add-on's JsonObject/JsonArray (what the Pomelo client passes around):
// plain dictionary and list whose ToString is their JSON text.
using System.Collections.Generic;

namespace SimpleJson
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString() { return JsonText.Write(this); }

		internal static JsonObject Parse(string json)
		{
			return JsonText.Parse(json, () => new JsonObject(), () => new JsonArray()) as JsonObject;
		}
	}

	public class JsonArray : List<object>
	{
		public override string ToString() { return JsonText.Write(this); }
	}
}
