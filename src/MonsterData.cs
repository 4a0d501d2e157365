using UnityEngine;

/// <summary>
/// Stat row for one monster, plus what it drops in gold and items.
/// </summary>
public class MonsterData
{
    public string Id;            //	몬스터 아이디
    public int Level;            //	레벨
    public int Grade;            //	등급
    public int Attack;           //	공격력
    public int Defence;          //	방어력
    public int HP;              //	체력
    public float Evade;           //	회피
    public float Cri;             //	크리티컬
    public int CriDmg;            //	크리티컬 데미지
    public bool IsBoss;           //	보스 몬스터
    public float BossScale;       //	보스 스케일
    public string Option;         //	옵션

    /// <summary>
    /// Gold dropped on kill, kept separate from the item drop data.
    /// </summary>
    public int DropGold;
    public RandomeTile.BattleDropItemBase DropData;
}
