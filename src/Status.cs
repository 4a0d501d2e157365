/*
 * Holds character stats for battle: CBaseStat keeps six combat values, and CStatus keeps a full
 * record with identity, level, health, combat values, grade and experience. Those numbers live in
 * ACInt or ACFloat fields reached only through their value member behind plain properties, while
 * the other data are ordinary properties. CStatus is built empty, from a UserDefault record, or
 * from explicit values, and its CLASS setter also derives ClsType.
 */
using UnityEngine;
using System;
using fastJSON;


public class CBaseStat
{
	ACInt	acHP;
	ACInt	acATK;
	ACInt	acDEF;
	ACFloat	acEVADE;
	ACFloat	acCRI;
	ACInt	acCRIDG;

	public CBaseStat()
	{
		HP = 0;
		ATK = 0;
		DEF = 0;
		EVADE = 0;
		CRI = 0;
		CRIDG = 0;
	}

	/// <summary>
	/// Parameters arrive as attack, defence, health, then evade, crit chance and crit damage, an
	/// order that differs from the field list. Evade and cri are taken as integers and stored as
	/// floats.
	/// </summary>
	public CBaseStat(int atk, int def, int hp, int evade, int cri, int criDG)
	{
		ATK = atk;
		DEF = def;
		HP = hp;
		EVADE = evade;
		CRI = cri;
		CRIDG = criDG;
	}

    public int HP
    {
        get { return acHP.value; }
        set { acHP.value = value; }
    }

    public int ATK
    {
        get { return acATK.value; }
        set { acATK.value = value; }
    }

    public int DEF
    {
        get { return acDEF.value; }
        set { acDEF.value = value; }
    }

    public float EVADE
    {
        get { return acEVADE.value; }
        set { acEVADE.value = value; }
    }

    public float CRI
    {
        get { return acCRI.value; }
        set { acCRI.value = value; }
    }

    public int CRIDG
    {
        get { return acCRIDG.value; }
        set { acCRIDG.value = value; }
    }

	/// <summary>
	/// Assigns each wrapper's value back to itself, so whatever the wrapper does on assignment runs
	/// again while the stat stays the same.
	/// </summary>
	public void Renew()
	{
		acHP.value		= acHP.value;
		acATK.value		= acATK.value;
		acDEF.value		= acDEF.value;
		acEVADE.value	= acEVADE.value;
		acCRI.value		= acCRI.value;
		acCRIDG.value	= acCRIDG.value;
	}
}

[Serializable]
public class CStatus
{
	public string NAME;
	public string ID;
	public string ATTR;

	ACInt	acGRADE;

	ACInt	acMaxLV;
	ACInt	acLV;

	ACInt	acMaxHP;
	ACInt	acHP;

	ACInt	acHP_t;

	ACInt	acATK;
	ACInt	acDEF;
	ACFloat	acEVADE;
	ACFloat	acCRI;
	ACInt	acCRIDG;

	ACInt	acEXP;

	public bool	IsDie;

	public CStatus()
	{
		CHARID = string.Empty;
        TYPE = string.Empty;
        IFF = IFFType.None;
        NAME = string.Empty;
        ID = string.Empty;
        // NAME is assigned first because the CLASS setter reads it. With NAME empty, the empty
        // class gives ClsType.None without logging.
        CLASS = string.Empty;

		GRADE = -1;

        LV = 1;
        MaxLV = 0;

        MaxHP = 0;
        HP = 0;

		HP_t = 0;

		ATK = 0;
        DEF = 0;

        HP = 0;
        EVADE = 0;
        CRI = 0;
        CRIDG = 0;

		EXP = 0;

		IsBOSS = false;
        IsDie = false;

        ExtraData = string.Empty;

        // This later assignment wins over the -1 above, so a default CStatus has grade 3.
        GRADE = 3;

        LeaderSkillId =string.Empty;
        ATTR = string.Empty;
    }

	/// <summary>
	/// Copies a UserDefault record. MaxLV starts equal to the current level and HP_t equal to HP,
	/// and LeaderSkillLV comes from the record instead of its default of 1.
	/// </summary>
	public CStatus(string type, IFFType iff, UserDefault data)
	{
		CHARID		= data.CharId;
		TYPE		= type;		
        IFF = iff;
        ID			= data.Id;
		NAME		= data.Name;
        CLASS = data.Class;
        LV = data.Lv;
        MaxLV = data.Lv;

        GuildName = data.GuildName;

		GRADE		= data.Grade;

		HP			= data.HP;
		HP_t		= data.HP;

		ATK			= data.ATK;
		DEF			= data.DEF;

		EVADE		= data.EVADE;
		CRI			= data.CRI;
		CRIDG		= data.CRIDG;

        LeaderSkillId = data.LeaderSkillId;
        LeaderSkillLV = data.LeaderSkillLV;
        ATTR = data.Attr;
	}

	/// <summary>
	/// Starts the character at full health: MaxHP and HP_t both equal hp, and MaxLV equals lv.
	/// </summary>
	public CStatus(string char_id, string type, IFFType iff, string id, string name, string classes, int lv, int hp, int atk, int def, float evade, float cri, int cridg, int grade)
	{
		CHARID		= char_id;
		TYPE		= type;		
        IFF = iff;
        ID = id;
        NAME = name;
        CLASS = classes;
        LV = lv;
        
        HP = hp;
        ATK = atk;
        DEF = def;

        EVADE = evade;
        CRI = cri;
        CRIDG = cridg;

        MaxLV = lv;
        MaxHP = hp;

        HP_t = hp;

		GRADE = grade;
	}

    public string CHARID { get; set; } 
    public string TYPE { get; set; }

    public IFFType IFF { get; set; }

    string _class;

    public string CLASS
	{		
		get 
		{
			return _class;
		}
		set
		{
            // Enum.IsDefined with a string matches names exactly, case included. A name differing
            // only in case, or a number written as text, falls to the else branch even though
            // Parse ignores case. A null value makes Enum.IsDefined throw. The raw string is
            // stored in both branches.
            if (Enum.IsDefined(typeof(ClsType), value))
            {
                _class = value;
                ClsType = (ClsType)Enum.Parse(typeof(ClsType), value, true);
            }
            else
            {
                _class = value;
                ClsType = ClsType.None;

                if (NAME.IsNullOrEmpty() == false)
                    TELSAVAN.LogError("wrong CLASS value = " + NAME + " - " + ClsType + " - " + value);
            }
		}
	}

    public ClsType ClsType { get; set; }

    public int GRADE 
    {
        get { return acGRADE.value; }
        set { acGRADE.value = value; }
    }

    public int MaxLV
    {
        get { return acMaxLV.value; }
        set { acMaxLV.value = value;}
    }
    
    public int LV 
    {
        get { return acLV.value; }
        set { acLV.value = value; }
    }

    public int MaxHP
    {
        get { return acMaxHP.value; }
        set { acMaxHP.value = value; }
    }

    public int HP
    {
        get { return acHP.value; }
        set { acHP.value = value; }
    }

    public int HP_t
    {
        get { return acHP_t.value; }
        set { acHP_t.value = value; }
    }

    public float PrgsHP
    {
        // Health fraction; for example, HP 30 of MaxHP 120 gives 0.25. With float division, MaxHP
        // 0 yields infinity or NaN rather than an exception.
        get { return acHP.value / (float)acMaxHP.value; }
    }

    public float AbsHP
    {
        // Health missing from full, computed in integers and then widened; for example, 120 - 30
        // gives 90.
        get { return acMaxHP.value - acHP.value; }
    }

    public int ATK
    {
        get { return acATK.value; }
        set { acATK.value = value; }
    }

    public int DEF
    {
        get { return acDEF.value; }
        set { acDEF.value = value; }
    }

    public float EVADE
    {
        get { return acEVADE.value; }
        set { acEVADE.value = value; }
    }

    public float CRI
    {
        get { return acCRI.value; }
        set { acCRI.value = value; }
    }

    public int CRIDG
    {
        get { return acCRIDG.value; }
        set { acCRIDG.value = value; }
    }

    public int EXP
    {
        get { return acEXP.value; }
        set { acEXP.value = value; }
    }

    public int BattlePoint { get; set; }

    public bool IsBOSS { get; set; }

    public int LastConnectSec { get; set; }
    public int FriendPoint { get; set; }
    public int LastStageSec { get; set; }
    public int LabyrinthClear { get; set; }
    public string GuildName { get; set; }
    public string ExtraData { get; set; }

    public string LeaderSkillId;
    /// <summary>
    /// The initializer gives 1 to constructors that do not set it.
    /// </summary>
    public int LeaderSkillLV = 1;

    /// <summary>
    /// Same self-assignment as CBaseStat.Renew, over all twelve wrapped fields.
    /// </summary>
    public void Renew()
	{
		acGRADE.value	= acGRADE.value;

		acMaxLV.value	= acMaxLV.value;
		acLV.value		= acLV.value;
	
		acMaxHP.value	= acMaxHP.value;
		acHP.value		= acHP.value;

		acHP_t.value	= acHP_t.value;

		acATK.value		= acATK.value;
		acDEF.value		= acDEF.value;

		acEVADE.value	= acEVADE.value;
		acCRI.value		= acCRI.value;
		acCRIDG.value	= acCRIDG.value;

		acEXP.value		= acEXP.value;
	}
}
