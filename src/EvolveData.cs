/*
 * Describes evolution costs per class, kept in one static list. Each EvolveInfo holds a list of
 * grade steps, and each step has a price, a core count and materials. Lookups find the class first
 * and then the grade, and GetGradeinfo turns a 1-based grade into a list position. Load clears the
 * list before parsing, and AddData appends entries one at a time.
 */
using UnityEngine;
using System.Collections.Generic;

#region Data

public class _Material
{
    public string Id;
    public int Count;
}

public class EvolveGradeInfo
{
    public int Grade;               // 배열 인덱스로 사용하고 있습니다.  
    public int Price;
    public int CoreCount;           // 특성한 갯수가 필요합니다. 
    public List<_Material> MaterialList = new List<_Material>();       // 필요한 갯수가.. 

    // id 는 ComposeItemInfoList 에 키값임
    public _Material GetMaterial(string id)
    {
        // Returns the first material with this Id, or null when the step does not need it.
        for (int i = 0; i < MaterialList.Count; ++i)
        {
            if (MaterialList[i].Id == id)
            {
                return MaterialList[i];
            }
        }

        return null;
    }
}
public class EvolveInfo
{
    public string Class;
    public List<EvolveGradeInfo> GradeList = new List<EvolveGradeInfo>();
    public EvolveGradeInfo GetGradeInfo(int grade)
    {
        // The position in GradeList is used, not the Grade field. With three steps, grade 3 or
        // more returns null, while grade -2 is moved to 0 and logged as an error.
        if (grade > GradeList.Count - 1)  return null;  // 해당 1단계에서 지정을 안 했을 수 있음-_-ㅋ
        if (grade < 0)
        {
            grade = 0;
            TELSAVAN.LogError("grade < 0");
        }

        return GradeList[grade];
    }
}

public class EvolveData : GameData
{
    public static string dataPath = Application.streamingAssetsPath + "/EvolveData.txt";
    public static List<EvolveInfo> EvolveInfoList = new List<EvolveInfo>();

    #region Data Control
    /// <summary>
    /// There is no duplicate check. GetData returns the first entry for a class, so a later entry
    /// with the same Class is never found.
    /// </summary>
    public static void AddData(EvolveInfo info)
    {
        EvolveInfoList.Add(info);
    }
    #endregion

    public static EvolveInfo GetData(string Class)
    {

        for (int i = 0; i < EvolveInfoList.Count; i++)
        {
            if (EvolveInfoList[i].Class == Class)
            {
                return EvolveInfoList[i];
            }
        }

        return null;
    }
    public static EvolveGradeInfo GetGradeinfo(string Class, int grade)
    {
        EvolveInfo info = null;

        for (int i = 0; i < EvolveInfoList.Count; i++)
        {
            if (EvolveInfoList[i].Class == Class)
            {
                info = EvolveInfoList[i];
                break;
            }
        }

        if (info == null) return null;

        // Grades are 1-based here: grade 1 reads GradeList[0], and grade 0 becomes -1, which
        // GetGradeInfo clamps to index 0 with an error log.
        return info.GetGradeInfo(grade - 1);
    }

    public static void Save()
    {
        EvolveData save = new EvolveData();
        string json = scm.JSONSerializer.Serialize<EvolveData>(save);
        System.IO.StreamWriter file = new System.IO.StreamWriter(dataPath);
        file.Write(json);
        file.Close();
    }

    public static void Load(string json)
    {
        EvolveInfoList.Clear();
        EvolveData A = scm.JSONSerializer.Deserialize<EvolveData>(json);
        TELSAVAN.Log("[ EvolveInfoList ] Loaded!");
    }

    public static void Load(fastJSON.JsonData json)
    {

        EvolveInfoList.Clear();
        json.FillObject<EvolveData>();
        TELSAVAN.Log("[ EvolveInfoList ] Loaded!");
    }
}
#endregion
