
/// <summary>
/// Holds one character class's display data. The constructor keeps the raw class key and equipment
/// ids, and passes every text field through LocalizeManager.Translate. AP_s, DP_s and SP_s scale
/// the raw stats by 31 for the bar widths HeroClassInfo sets, so AP 3 gives 93.
/// </summary>
public class ClassInfo
{
    public string Class;
    public string ClassName;
    public string Desc;

    public string MainWeapon;
    public string ArmorType;
    public string BattleType;

    public int AP;
    public int DP;
    public int SP;

    public string EquipArmorId;
    public string EquipWeaponId;

    private int _size = 31;
    public ClassInfo(string cs, string name, string desc, string mw, string at, string bt, int ap, int dp, int sp, string ea, string ew)
    {
        this.Class = cs;
        this.ClassName = LocalizeManager.Translate(name);
        this.Desc = LocalizeManager.Translate(desc);
        this.MainWeapon = LocalizeManager.Translate(mw);
        this.ArmorType = LocalizeManager.Translate(at);
        this.BattleType = LocalizeManager.Translate(bt);

        this.AP = ap;
        this.DP = dp;
        this.SP = sp;

        this.EquipArmorId = ea;
        this.EquipWeaponId = ew;
    }

    public int AP_s
    {
        get { return AP * _size; }
    }

    public int DP_s
    {
        get { return DP * _size; }
    }

    public int SP_s
    {
        get { return SP * _size; }
    }

    /// <summary>
    /// Maps a class key to its 0–3 button slot in HeroClassOn. Any other string, null included, is
    /// logged and falls back to 0.
    /// </summary>
    public static int GetIndexByClass(string className)
    {
        switch (className)
        {
            case "Defender": return 0;
            case "DarkWarrior": return 1;
            case "Gunner": return 2;
            case "Magician": return 3;
        }
        TELSAVAN.LogError("wrong Class Name = " + className);
        return 0;
    }
}
