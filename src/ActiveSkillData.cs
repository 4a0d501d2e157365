using System.Collections.Generic;
using fastJSON;

/// <summary>
/// One effect spawned for an animation key: prefab, dummy bone to place it at, sound, whether it
/// follows the dummy's rotation and stays attached, and its life time in seconds (0 keeps it).
/// </summary>
public class KeyEffectInfo
{
	public string Effect;
	public string Dummy;
	public string Sound;
	public bool Rot;
	public bool Attach;
	public float DestroyTime;
}

/// <summary>
/// The effects fired on one animation event key (for example "hit_1", "start", "turn").
/// </summary>
public class KeyInfo
{
	public string Key;
	public List<KeyEffectInfo> KeyEffectList = new List<KeyEffectInfo>();
}

/// <summary>
/// A state effect that an active skill applies: the StateEffectData id, its values, chance, how
/// many targets it reaches and whether it lands on the caster.
/// </summary>
public class ActiveStateEffectInfo
{
	public string Id;
	public int Grow;
	public int EffectValue1;
	public int EffectValue2;
	public int Rate;
	public int Range;
	public bool Self;
}

public class ActiveSkillInfo : ItemBase
{
	public int OpenLevel;
	public int Turn;
	public string UseClass;
	public string UseType;
	public string Target;
	public int HitCount;
	public string AnimClip;
	public string ShootPrefab;
	public float ShootTime;
	public string Skill_Icon;
	public string Skill_Camera;
	public string AdditiveEffectType;
	public int AdditiveEffectValue;
	public List<KeyInfo> KeyList = new List<KeyInfo>();
	public List<ActiveStateEffectInfo> StateEffectList = new List<ActiveStateEffectInfo>();

	/// <summary>
	/// The first key with this exact name, or null.
	/// </summary>
	public KeyInfo GetKey(string key)
	{
		if (KeyList == null) return null;
		return KeyList.Find(k => !string.IsNullOrEmpty(k.Key) && k.Key == key);
	}

	/// <summary>
	/// The first state effect that lands on the caster, or null when the skill has none.
	/// </summary>
	public ActiveStateEffectInfo GetSelfBuff()
	{
		if (StateEffectList == null) return null;
		return StateEffectList.Find(se => se.Self);
	}
}

/// <summary>
/// Active skill rows indexed by Id after Load. A duplicate Id throws.
/// </summary>
public class ActiveSkillData : GameData
{
	public static List<ActiveSkillInfo> ActiveSkillInfoList = new List<ActiveSkillInfo>();
	static Dictionary<string, ActiveSkillInfo> InfoContents = new Dictionary<string, ActiveSkillInfo>();

	/// <summary>
	/// A null or empty id returns null quietly; an unknown id logs and returns null.
	/// </summary>
	public static ActiveSkillInfo GetData(string id)
	{
		if (string.IsNullOrEmpty(id)) return null;
		ActiveSkillInfo info = null;
		if (!InfoContents.TryGetValue(id, out info)) TELSAVAN.Log("ActiveSkillInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		ActiveSkillInfoList.Clear();
		json.FillObject<ActiveSkillData>();
		for (int i = 0; i < ActiveSkillInfoList.Count; i++)
		{
			ActiveSkillInfoList[i].JsonIndex = i;
			InfoContents.Add(ActiveSkillInfoList[i].Id, ActiveSkillInfoList[i]);
		}
		TELSAVAN.Log("[ ActiveSkillData ] Loaded!");
	}
}
