/*
 * Localized text entries, each with four language fields, are indexed by an integer hash of their
 * key. Load clears the data, fills the list from JSON and runs PrepareData, which unescapes the
 * texts and builds the hash index. GetData expects a hash such as GetKeyHash produces, and it
 * loads the bundled resource first when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TranslateInfo
{
	public string key;
	public string kor;
	public string jpn;
	public string chn;
	public string eng;
}

public class TranslateDic
{
    static Dictionary<int, TranslateInfo> InfoContents = new Dictionary<int, TranslateInfo>();
	public static List<TranslateInfo> TranslateInfoList = new List<TranslateInfo>();

    public static TranslateInfo GetData(int key)
    {
		// While the list stays empty, for instance when the resource is absent, every call retries
		// the load.
		if (TranslateInfoList.Count == 0) LoadFromLocal();

        TranslateInfo foundInfo = null;

        InfoContents.TryGetValue(key, out foundInfo);


        if (foundInfo == null)
        {
            return null;
        }

        return foundInfo;
    }

	public static void PrepareData()
    {
		TELSAVAN.Log("TranslateInfoList : " + TranslateInfoList.Count);

		// Turns literal backslash sequences for newline, carriage return and double quote into the
		// real characters. All four text fields must be non-null, or Replace throws.
		for (int i = 0; i < TranslateInfoList.Count; ++i)
        {
			TranslateInfoList[i].kor = TranslateInfoList[i].kor.Replace("\\n", "\n");
			TranslateInfoList[i].chn = TranslateInfoList[i].chn.Replace("\\n", "\n");
			TranslateInfoList[i].jpn = TranslateInfoList[i].jpn.Replace("\\n", "\n");	
			TranslateInfoList[i].eng = TranslateInfoList[i].eng.Replace("\\n", "\n");

			TranslateInfoList[i].kor = TranslateInfoList[i].kor.Replace("\\n", "\n");
			TranslateInfoList[i].chn = TranslateInfoList[i].chn.Replace("\\n", "\n");
			TranslateInfoList[i].jpn = TranslateInfoList[i].jpn.Replace("\\n", "\n");	
			TranslateInfoList[i].eng = TranslateInfoList[i].eng.Replace("\\n", "\n");

			TranslateInfoList[i].kor = TranslateInfoList[i].kor.Replace("\\r", "\r");
			TranslateInfoList[i].chn = TranslateInfoList[i].chn.Replace("\\r", "\r");
			TranslateInfoList[i].jpn = TranslateInfoList[i].jpn.Replace("\\r", "\r");	
			TranslateInfoList[i].eng = TranslateInfoList[i].eng.Replace("\\r", "\r");

			TranslateInfoList[i].kor = TranslateInfoList[i].kor.Replace("\\\"", "\"");
			TranslateInfoList[i].chn = TranslateInfoList[i].chn.Replace("\\\"", "\"");
			TranslateInfoList[i].jpn = TranslateInfoList[i].jpn.Replace("\\\"", "\"");	
			TranslateInfoList[i].eng = TranslateInfoList[i].eng.Replace("\\\"", "\"");

			string key = TranslateInfoList[i].key;
			// Without an explicit key, the already unescaped kor text serves as the key.
			if (string.IsNullOrEmpty(key))
				key = TranslateInfoList[i].kor;

			int hash = GetKeyHash(key);
			// Distinct keys can share a hash; the later entry is logged and dropped, and the first
			// one is kept.
			if (InfoContents.ContainsKey(hash))
				TELSAVAN.LogError("have same key : " + key);
			else
				InfoContents.Add(hash, TranslateInfoList[i]);
		}
	}

	/// <summary>
	/// Normalizes line breaks before hashing, so escaped and real forms match. A key with a real
	/// newline and one with the two-character backslash-n sequence both end up with that sequence
	/// and hash the same.
	/// </summary>
	public static int GetKeyHash(string strKey)
	{
		strKey = strKey.Replace("\\n", "\n");
		strKey = strKey.Replace("\n", "\\n");
		strKey = strKey.Replace("\r", "\\r");
		strKey = strKey.Replace("\"", "\"");
		
		return strKey.GetHashCode();
	}

	public static void Save()
    {
		TranslateDic data = new TranslateDic();
        string jsonData = JSONSerializer.Serialize(data);
        string filepath = UnityEngine.Application.dataPath + "/Resources/"+ "TranslateDicData2.txt";
        StreamWriter sw = new StreamWriter(filepath);
        sw.Write(jsonData);
        sw.Close();
    }

    public static void Load(fastJSON.JsonData json)
    {
		InfoContents.Clear();
		TranslateInfoList.Clear();

        json.FillObject<TranslateDic>();

		PrepareData();

		TELSAVAN.Log("[ TranslateDic ] Loaded!");
    }

	/// <summary>
	/// Parses the TranslateDicData text resource and passes it to Load. Returns false and logs when
	/// the resource is missing.
	/// </summary>
	public static bool LoadFromLocal()
    {
		TextAsset asset = Resources.Load("TranslateDicData") as TextAsset;
        if (asset != null)
        {
			InfoContents.Clear();
			TranslateInfoList.Clear();

            fastJSON.JsonData data = fastJSON.JSON.Parse(asset.text) as fastJSON.JsonData;
			Load(data);
			
			return true;
        }
        else
        {
            TELSAVAN.Log("not found TranslateDic file");
        }

		return false;
    }
}
