/*
 * Builds the game's actors: each Create method instantiates or creates a GameObject, strips
 * Unity's "(Clone)" suffix, attaches the actor component and fills a fresh CStatus from table data
 * looked up by id. Monster creators return null after logging when the table row or the model is
 * missing. The two stat helpers map a level onto a stat range, and the monster version bends the
 * curve by a grow type.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActorManager : MonoSingleton<ActorManager>
{
    static Dictionary<string, int> extraStats;

    public static void CalcStatForHero(CActor hero)
    {
    }

    public static void CalcStatForAllyMon(CActor monster)
    {
    }

    // 히어로별 스텟 및 
    private static int CalculateHeroStat(float curLv, float maxLv, float minStat, float maxStat)
    {
        // Linear interpolation: level 1 gives minStat and level maxLv gives maxStat; e.g. min 10,
        // max 100, curLv 5, maxLv 10 gives 10 + 90 * 4/9 = 50.
        float tempResult = minStat + (maxStat - minStat) * ((curLv - 1.0f) / (maxLv - 1.0f));
        // Flooring rounds down, so 49.9 becomes 49, never 50.
        int finalResult = Mathf.FloorToInt(tempResult);

        return finalResult;
    }

    // 몬스터별
    public static int CalculateAllyMonStat(float curLv, float maxLv, float minStat, float maxStat, string growType)
    {
        // An unlisted growType keeps 0, and Pow(x, 0) is 1, so the divisor becomes 1 and the stat
        // rises by the whole range per level.
        float growRate = 0.0f;

        switch (growType)
        {
            case "Speed":
                growRate = 0.7f;
                break;
            case "Middle":
                growRate = 1.0f;
                break;
            case "Heavy":
                growRate = 1.5f;
                break;
        }

        // With min 10, max 100, curLv 5, maxLv 10: Middle divides by 9, giving 50; Heavy divides
        // by 27, giving 23; Speed divides by about 4.66, giving 87. Speed can pass maxStat at the
        // top levels.
        float tempResult = minStat + (maxStat - minStat) * ((curLv - 1.0f) / Mathf.Pow((maxLv - 1.0f), growRate));
        int finalResult = Mathf.FloorToInt(tempResult);

        return finalResult;
    }

    public static CHero CreateHero()
    {
        GameObject obj = ResourceDB.GetInstance("Base", Vector3.zero, Quaternion.identity);

        CHero chero = obj.AddComponent<CHero>();
        chero.Status = new CStatus();
        chero.Status.TYPE = "Hero";
        chero.Stat = new CBaseStat();
        return chero;
    }

    public static CMonster CreateAllyMonster(string id, bool isLoadResource = true)
    {
        MonsterAllyInfo data = MonsterAllyData.GetData(id);
        if (data == null)
        {
            TELSAVAN.Log("Can't find MonsterAllyInfo : " + id);
            return null;
        }

        GameObject obj = null;
        // When isLoadResource is false, no prefab is loaded; an empty GameObject named after the
        // model stands in.
        if(isLoadResource)
        {
            obj = ResourceDB.GetInstance(data.Model, Vector3.zero, Quaternion.identity);
        }
        else
        {
            obj = new GameObject();
            obj.name = data.Model;
        }
        

        // Only the resource path can produce null here.
        if (obj == null)
        {
            TELSAVAN.LogError("Can't find resoure : " + id);
            return null;
        }
        else
        {
            // Removes the "(Clone)" suffix Unity adds to instantiated copies, so the name matches
            // the model.
            obj.name = obj.name.Replace("(Clone)", string.Empty);
        }

        CMonster monster = obj.AddComponent<CMonster>();
        monster.Status = new CStatus();

        monster.Status.TYPE = "Monster";
        monster.Status.IFF = IFFType.Ally;
        monster.Status.ID = id;
        monster.Status.NAME = data.Name;
        monster.Status.CLASS = data.Class;
        monster.Status.ATTR = data.Attr;
        monster.Status.GRADE = data.Grade;

        // Every numeric stat starts at zero; this method sets no level-based values.
        monster.Status.LV = 0;
        monster.Status.MaxLV = 0;
        monster.Status.ATK = 0;
        monster.Status.DEF = 0;
        monster.Status.HP = 0;
        // MaxHP copies HP, so it is zero too.
        monster.Status.MaxHP = monster.Status.HP;
        monster.Status.EVADE = 0;
        monster.Status.CRI = 0;
        monster.Status.CRIDG = 0;
        monster.Status.BattlePoint = 0;
        monster.Status.EXP = 0;

        monster.Status.IsBOSS = false;
        monster.Status.IsDie = false;

        monster.Stat = new CBaseStat();

        // Allies receive only their basic attack, while enemies also get their skill list.
        monster.SkillItem_AddAttack(data.AttackID);

        return monster;
    }

    /// <summary>
    /// Unlike the ally path, this sets no GRADE, BattlePoint or Stat object, always loads the
    /// model, and logs a missing model with Log rather than LogError.
    /// </summary>
    public static CMonster CreateEnemyMonster(string id)
    {
        MonsterEnemyInfo data = MonsterEnemyData.GetData(id);
        if (data == null)
        {
            TELSAVAN.Log("Can't find MonsterEnemyInfo : " + id);
            return null;
        }

        GameObject obj = ResourceDB.GetInstance(data.Model, Vector3.zero, Quaternion.identity);

        if (obj == null)
        {
            TELSAVAN.Log("Can't find resoure : " + id);
            return null;
        }
        else
        {
            obj.name = obj.name.Replace("(Clone)", string.Empty);
        }

        CMonster monster = obj.AddComponent<CMonster>();
        monster.Status = new CStatus();

        monster.Status.TYPE = "Monster";
        monster.Status.IFF = IFFType.Enemy;
        monster.Status.ID = id;
        monster.Status.NAME = data.Name;
        monster.Status.CLASS = data.Class;
        monster.Status.ATTR = data.Attr;

        monster.Status.LV = 0;
        monster.Status.MaxLV = 0;
        monster.Status.ATK = 0;
        monster.Status.DEF = 0;
        monster.Status.HP = 0;
        monster.Status.MaxHP = 0;
        monster.Status.EVADE = 0;
        monster.Status.CRI = 0;
        monster.Status.CRIDG = 0;
        monster.Status.EXP = 0;

        monster.Status.IsBOSS = false;
        monster.Status.IsDie = false;

        monster.SkillItem_AddAttack(data.AttackID);
        monster.SkillItem_AddSkill(data.SkillList);

        return monster;
    }

    public static CNPC CreateNPC(string name, Transform transfrom)
    {
        GameObject obj = ResourceDB.GetInstance(name, Vector3.zero, Quaternion.identity);
        if (!obj)
        {
            TELSAVAN.Log("NPC Create failed!!!");
            return null;
        }
        obj.name = obj.name.Replace("(Clone)", string.Empty);
        // The NPC takes the given transform's position and rotation.
        obj.transform.position = transfrom.position;
        obj.transform.rotation = transfrom.rotation;

        CNPC npc = obj.AddComponent<CNPC>();

        npc.Status = new CStatus();
        npc.Status.TYPE = "NPC";
        npc.Status.ID = name;
        npc.Status.CLASS = "None";

        // The display name comes from talk data, falling back to the resource name when no entry
        // exists.
        TalkInfo dlgData = NPCTalkData.GetData(name);
        if (dlgData != null)
        {
            npc.Status.NAME = dlgData.Name;
        }
        else
        {
            npc.Status.NAME = name;
        }
        return npc;
    }
}
