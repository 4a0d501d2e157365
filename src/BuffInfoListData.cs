using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Shop buff definitions (BuffInfo) by Id; DescInfo is the text shown with a product.
/// </summary>
public class BuffInfoListData : GameData
{
	public static List<BuffInfo> BuffInfoList = new List<BuffInfo>();
	static Dictionary<string, BuffInfo> InfoContents = new Dictionary<string, BuffInfo>();

	/// <summary>
	/// An unknown or empty id logs and returns null.
	/// </summary>
	public static BuffInfo GetData(string id)
	{
		BuffInfo info = null;
		if (string.IsNullOrEmpty(id) || !InfoContents.TryGetValue(id, out info)) TELSAVAN.Log("BuffInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		BuffInfoList.Clear();
		json.FillObject<BuffInfoListData>();
		for (int i = 0; i < BuffInfoList.Count; i++)
			InfoContents.Add(BuffInfoList[i].Id, BuffInfoList[i]);
		TELSAVAN.Log("[ BuffInfoList ] Loaded!");
	}
}
