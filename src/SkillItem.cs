/*
 * Holds one skill of an actor and fills its name, turn and targeting fields from the attack,
 * active or passive data chosen by the SkillType string. The constructor and UpdateSkillLv share
 * this dispatch. An unrecognised type or a failed lookup leaves the fields as they were. The data
 * properties look entries up again on each access. CurTurn is a turn counter kept between 0 and
 * MaxTurn by ResetTurn and TurnCount.
 */
using UnityEngine;

public class SkillItem
{
  public CActor pOwner;

  bool _isActive;
  bool _isUsable;

  public bool IsAction;

  public string Id;
  public string Name;
  public string AttackType;
  public string SkillType;
  public int SkillLv;
  public int OpenLv;
  public float GrowValue;
  public int MaxTurn;
  public int CurTurn;
  public string UseClass;
  public string UseType;
  public int UseRange;
  public string Target;

  public SkillItem(CActor actor, string id, string type, int lv, bool action)
  {
    pOwner = actor;
    Id = id;
    AttackType = string.Empty;
    SkillType = type;
    SkillLv = lv;
    IsAction = action;

    switch (SkillType) {
      case "Attack":
        SetAttackInfo(Id);
        break;
      case "Active":
        SetActiveInfo(Id, SkillLv);
        break;
      case "Passive":
        SetPassiveInfo(Id, SkillLv);
        break;
    }

    if (IsActive) { }
  }

  /// <summary>
  /// Active at level 1 or higher.
  /// </summary>
  public bool IsActive {
    get {
      if (SkillLv >= 1) {
        _isActive = true;
      } else {
        _isActive = false;
      }

      return _isActive;
    }
  }

  /// <summary>
  /// Usable once the owner's level reaches OpenLv; this needs pOwner and its Status.
  /// </summary>
  public bool IsUsable {
    get {
      // 레벨로 제한
      if (pOwner.Status.LV >= OpenLv) {
        _isUsable = true;
      } else {
        _isUsable = false;
      }

      return _isUsable;
    }
  }

  public ActiveSkillInfo ActiveInfo {
    get {
      ActiveSkillInfo info = ActiveSkillData.GetData(Id);
      if (info == null) {
        TELSAVAN.LogError("_activeInfo is null = " + Id);
      }
      return info;
    }
  }

  /// <summary>
  /// Basic attacks have no level data and return null; the lookup itself uses only Id.
  /// </summary>
  public ActiveSkillLvInfo ActiveLvInfo {
    get {
      if (SkillType == "Attack") {
        return null;
      }

      ActiveSkillLvInfo lvInfo = null;
      lvInfo = ActiveSkillLvData.GetData(Id);
      
      if (lvInfo == null) {
        TELSAVAN.LogError("_activeLvInfo is null = " + Id + " , " + SkillLv );
      }
      return lvInfo;
    }
  }

  public PassiveSkillInfo PassiveInfo {
    get {
      PassiveSkillInfo info = PassiveSkillData.GetData(Id);
      if (info == null) {
        TELSAVAN.LogError("_passiveInfo is null = " + Id);
      }
      return info;
    }
  }

  public PassiveSkillLvInfo PassiveLvInfo {
    get {
      PassiveSkillLvInfo lvInfo = null;
      lvInfo = PassiveSkillLvData.GetData(Id, SkillLv);

      if (lvInfo == null) {
        TELSAVAN.LogError("_passiveLvInfo is null = " + Id + " , " + SkillLv);
      }
      return lvInfo;
    }
  }

  public void UpdateSkillLv(int lv)
  {
    SkillLv = lv;

    switch (SkillType) {
      case "Attack":
        SetAttackInfo(Id);
        break;
      case "Active":
        SetActiveInfo(Id, SkillLv);
        break;
      case "Passive":
        SetPassiveInfo(Id, SkillLv);
        break;
    }

    // Also writes the new level to PlayerHeros.Player under this Id.
    PlayerHeros.Player.SetSkillLv(Id, lv);
  }

  /// <summary>
  /// Basic attacks get fixed values: open from level 1, no turn counter, range 1 and physical type.
  /// </summary>
  private void SetAttackInfo(string id)
  {
    ActiveSkillInfo info = ActiveInfo;
    if (info == null) {
      return;
    }

    Name = info.Name;
    OpenLv = 1;
    MaxTurn = 0;
    CurTurn = 0;
    UseClass = info.UseClass;
    UseType = info.UseType;
    UseRange = 1;
    Target = info.Target;
    AttackType = "Physical";
  }

  private void SetActiveInfo(string id, int lv)
  {
    ActiveSkillInfo info = ActiveInfo;
    ActiveSkillLvInfo lvInfo = ActiveLvInfo;
    if (info == null || lvInfo == null) {
      return;
    }

    Name = info.Name;
    OpenLv = info.OpenLevel;
    MaxTurn = info.Turn;
    // The counter starts full, at MaxTurn.
    CurTurn = MaxTurn;
    UseClass = info.UseClass;
    UseType = info.UseType;
    Target = info.Target;

    UseRange = lvInfo.Use_Range;
    AttackType = lvInfo.Attack_Type;

    if (MaxTurn == 0) {
      TELSAVAN.LogError("ActiveInfo Turn = " + MaxTurn + " -- " + info.Id);
    }
  }

  private void SetPassiveInfo(string id, int lv)
  {
    PassiveSkillInfo info = PassiveInfo;
    PassiveSkillLvInfo lvInfo = PassiveLvInfo;
    if (info == null || lvInfo == null) {
      return;
    }

    Name = info.Name;
    OpenLv = info.OpenLevel;
    MaxTurn = info.Turn;
    CurTurn = MaxTurn;
    UseRange = 1;
    UseClass = string.Empty;
    UseType = string.Empty;
    AttackType = string.Empty;

    GrowValue = GetGrowValue(PassiveInfo, SkillLv);
  }

  /// <summary>
  /// Takes the first effect with a positive GrowValue and scales it by the levels above 1:
  /// GrowValue 0.5 at lv 3 gives 1.0, and lv 1 gives 0. Null info, or no positive value, gives 0.
  /// </summary>
  public static float GetGrowValue(PassiveSkillInfo psInfo, int lv)
  {
    if (psInfo == null) {
      TELSAVAN.LogError("PassiveSkillInfo is null");
      return 0;
    }

    float gValue = 0f;

    for (int i = 0; i < psInfo.PassiveEffectList.Count; i++) {
      if (psInfo.PassiveEffectList[i].GrowValue > 0f) {
        gValue = (lv - 1) * psInfo.PassiveEffectList[i].GrowValue;
        break;
      }
    }

    return gValue;
  }

  /// <summary>
  /// A negative turn refills to MaxTurn; any other value is capped at MaxTurn. With MaxTurn 3,
  /// ResetTurn(5) sets 3 and ResetTurn(0) sets 0.
  /// </summary>
  public void ResetTurn(int turn = -1)
  {
    if (turn < 0) {
      CurTurn = MaxTurn;
    } else {
      if (turn >= MaxTurn) {
        turn = MaxTurn;
      }
      CurTurn = turn;
    }
  }

  /// <summary>
  /// Counts one turn down and returns what remains, never below 0: 1 becomes 0, and 0 stays 0.
  /// </summary>
  public int TurnCount()
  {
    CurTurn--;

    if (CurTurn < 0) {
      CurTurn = 0;
    }

    return CurTurn;
  }
}
