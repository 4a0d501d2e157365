using UnityEngine;
using System;

// 주간 보상 정보 
public class ArenaReward
{
    public string Id;
    public string RewardType;
    public int Count;
}

public class MinMax
{
    public int Min;
    public int Max;
}

// 버프 정보 
public class BuffInfo
{
    public string Id;           // 버프 ID 
    public string Name;         // 버프 이름 
    public string Type;         // Attack /Defence / HPUp / HPDown / CriticalUp / DodgeDown / 점멸 Off 
    public int Value;           // 버프 수치 -100 ~ 100 
    public string DescInfo;     // 버프 설명 
    public string icon;
}

// 각각의 몬스터가 스텟을 어떤 정보를 가지고 있는지에 대한 정보 
public class StatInfo
{
    public string Id;
    public int Attack;
    public int Defence;
    public int Hp;
    public int Evade;
    public int Cri;
    public int CriDmg;

    public int VarAttack;
    public int VarDefence;
    public int VarHp;
    public int VarEvade;
    public int VarCri;
    public int VarCriDmg;
}
