/*
 * Holds one ally monster's saved stats, equipment item UIDs and skills, and builds a CActor for it
 * on demand. GetActor creates the actor once, copies in the stored stats, attaches the skills and
 * the inventory items named by the six equipment UIDs, then spawns it hidden. UpdateStat copies
 * the fields into the actor's Status and does nothing while Actor is null. The three-argument
 * constructor only looks up the name in MonsterAllyData and leaves Actor null.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllyMonster
{
	public string	UID;
	public string	OwnId;
	public string	Id;
	public string	Name;
	public string	Class;
	public int		Grade;
	public int		LV;
	public int		EXP;
	public int		HP;
	public int		ATK;
	public int		DEF;
	public float	EVADE;
	public float	CRI;
	public int      CRIDG;
	public int		BattlePoint;
	public int		GroupNum;
	public int		PartySlot;
	public List<SkillInfo>	SkillList	= new List<SkillInfo>();
	public double	CreatedTime;	// 몬스터를 만든 시간

	public string		ArmorId;
	public string		WeaponId;
	public string		EarringId;
	public string		NecklaceId;
	public string		BraceletId;
	public string		RingId;
	
	public CActor	Actor;

	public AllyMonster()
	{
		UID			= string.Empty;
		OwnId		= string.Empty;
		Id			= string.Empty;
		Name		= string.Empty;
		Class		= string.Empty;
		Grade		= 0;
		LV			= 0;
		EXP			= 0;
		ATK			= 0;
		DEF			= 0;
		HP			= 0;
		EVADE		= 0;
		CRI			= 0;
		CRIDG		= 0;
		BattlePoint	= 0;
		GroupNum	= 0;
		this.PartySlot = 0;

		Actor		= null;
	}

	public AllyMonster(string uid , string name )
	{
		UID			= uid;
		OwnId		= string.Empty;
		Id			= name;
		// Unlike GetActor, this constructor copies no stats into the actor; Name and Class are
		// read back from the created actor.
		Actor		= ActorManager.CreateAllyMonster (name, true);

		Actor.SkillItem_AddSkill (SkillList);

		Actor.StartSpawn(new Vector3(0,-1000.0f, 0));
		Actor.SetActive(false);
		Name		= Actor.Status.NAME;
		Class		= Actor.Status.CLASS;
	}

	public AllyMonster(string uid , string char_id, string id)
	{
		UID			= uid;
		OwnId		= char_id;
		Id			= id;
		Name		= MonsterAllyData.GetData(Id).Name;
	}

	/// <summary>
	/// Creates the actor only on the first call. If ActorManager returns null, it logs and returns
	/// null and leaves Actor null, so a later call tries again.
	/// </summary>
	public CActor GetActor()
	{
		if( Actor == null )
		{
			Actor = ActorManager.CreateAllyMonster( this.Id, true );
			
			if(Actor == null)
			{
				TELSAVAN.Log("CreateAllyMonster is Null");
				return null;
			}
			
			Actor.Status.LV = this.LV;
			Actor.Status.ATK =   Actor.Stat.ATK = this.ATK;
			Actor.Status.DEF =   Actor.Stat.DEF = this.DEF;
			Actor.Status.HP =    Actor.Stat.HP = this.HP;
			Actor.Status.EVADE = Actor.Stat.EVADE = this.EVADE;
			Actor.Status.CRI = 	 Actor.Stat.CRI = this.CRI;
			Actor.Status.CRIDG = Actor.Stat.CRIDG = this.CRIDG;					

			EquipItem AWeapon = PlayerInventory.GetItemByUID(WeaponId) as EquipItem;
			EquipItem AArmor = PlayerInventory.GetItemByUID(ArmorId) as EquipItem;
			EquipItem AEarring = PlayerInventory.GetItemByUID (EarringId) as EquipItem;
			EquipItem ANecklace = PlayerInventory.GetItemByUID (NecklaceId) as EquipItem;
			EquipItem ABracelet = PlayerInventory.GetItemByUID (BraceletId) as EquipItem;
			EquipItem ARing = PlayerInventory.GetItemByUID (RingId) as EquipItem;

			// UpdateStat runs after the equipment preset, so the Status fields it sets end at this
			// object's stored values.
			Actor.SkillItem_AddSkill (SkillList);
			Actor.PresetEquipment (AArmor,AWeapon,AEarring,ANecklace,ABracelet,ARing);
			UpdateStat ();		

			// The actor is spawned at y = -1000 and then disabled, so it exists but is not shown.
			Actor.StartSpawn(new Vector3(0f,-1000.0f, 0));
			Actor.SetActive(false);
		}

		return Actor;
	}

	public MonsterAllyInfo GetStaticInfo()
	{
		return MonsterAllyData.GetData( Id );
	}

	public void UpdateStat()
	{
		if( Actor != null )
		{
			Actor.Status.CHARID	= UID;
			Actor.Status.ID		= Id;
			Actor.Status.NAME	= Name;
			Actor.Status.CLASS	= Class;
			Actor.Status.GRADE	= Grade;
			Actor.Status.LV		= LV;
			Actor.Status.EXP	= EXP;
			Actor.Status.HP		= HP;
			// MaxHP takes the same stored HP, so the actor starts with HP equal to MaxHP.
			Actor.Status.MaxHP	= HP;
			Actor.Status.ATK	= ATK;
			Actor.Status.DEF	= DEF;
			Actor.Status.EVADE	= EVADE;
			Actor.Status.CRI	= CRI;			
			Actor.Status.CRIDG	= CRIDG;
			Actor.Status.BattlePoint = BattlePoint;
		}
	}

	public override string ToString()
	{
		return "AllyMon : " + Id + "(" + Name + ")";
	}
}
