/*
 * Holds one character's profile, equipment ids, stats and leader skill as settable properties,
 * plus a skill list and an item dictionary keyed by string. The two constructors fill different
 * subsets, so the one used decides whether unset strings start empty or null.
 */
using System.Collections.Generic;

public class UserDefault 
{
	/// <summary>
	/// Both collections start empty under either constructor because they are field initializers.
	/// </summary>
	public List<SkillInfo> SkillList = new List<SkillInfo>();
	public Dictionary<string, InvenItem> Items = new Dictionary<string, InvenItem>();

	/// <summary>
	/// Sets the listed strings to empty and numbers to zero, with LeaderSkillLV at 1; GuildName,
	/// HelmetView, BattlePoint, Grade, FriendPoint and the time fields keep their defaults of null,
	/// false or zero.
	/// </summary>
	public UserDefault() 
	{
		CharId = string.Empty;
		Id = string.Empty;
		Name = string.Empty;
		Class = string.Empty;
		Lv = 0;
		Crystal = 0;
		Exp = 0;
		Gold = 0;
		FriendshipPoint = 0;
		Gender = string.Empty;
		FaceType = string.Empty;
		HairStyle = string.Empty;
		HairColor = string.Empty;
		ArmorId = string.Empty;
		WeaponId = string.Empty;
		NecklaceId = string.Empty;
		EarringId = string.Empty;
		BraceletId = string.Empty;
		RingId = string.Empty;
		CostumeId = string.Empty;
		LabyrinthClear = 0;
		LeaderSkillId = string.Empty;
		LeaderSkillLV = 1;

		Attr = string.Empty;
		ATK = 0;
		DEF = 0;
		HP = 0;
		EVADE = 0;
		CRI = 0;
		CRIDG = 0;
	}

	/// <summary>
	/// Sets only the eleven given values; every other string property stays null and LeaderSkillLV
	/// stays 0, unlike the parameterless constructor.
	/// </summary>
	public UserDefault(string char_id, string name, int lv, string id, string classes, string gender, string facetype, string hairstyle, string haircolor, string armorid, string weaponid)
	{
		CharId = char_id;
		Id = id;
		Class = classes;
		Name = name;
		Lv = lv;
		Gender = gender;
		FaceType = facetype;
		HairStyle = hairstyle;
		HairColor = haircolor;
		ArmorId = armorid;
		WeaponId = weaponid;
	}

	public string CharId { get; set; }
	public string Id { get; set; }
	public string Name { get; set; }
	public string Class { get; set; }	
	public int Grade{ get; set;} 
	public int LastConnectSec{ get; set;} 
	/// <summary>
	/// Separate from FriendshipPoint; neither constructor sets it.
	/// </summary>
	public int FriendPoint{ get; set;} 
	public int LastStageSec{ get; set;} 
	
	public int Lv{ get; set;} 
	public int Crystal{ get; set;} 
	public int Exp{ get; set;} 
	public int Gold{ get; set;} 
	public int FriendshipPoint { get; set;}

	public string Gender { get; set; }
	public string FaceType { get; set; }
	public string HairStyle { get; set; }
	public string HairColor { get; set; }
	public string ArmorId { get; set; }
	public string WeaponId { get; set; }
	public string EarringId { get; set; }
	public string NecklaceId { get; set; }
	public string BraceletId { get; set; }
	public string RingId { get; set; }
	public string CostumeId { get; set; }
	public bool HelmetView{ get; set; }

	public string GuildName { get; set; }
	public int LabyrinthClear { get; set; }

	public int ATK{ get; set; }
	public int DEF{ get; set; }
	public int HP{ get; set; }
	public int EVADE{ get; set; }
	public int CRI{ get; set; }
	public int CRIDG{ get; set; }
	public int BattlePoint{ get; set; }

	public string LeaderSkillId { get; set; }
	public int LeaderSkillLV { get; set; } 
	public string Attr { get; set; }

}
