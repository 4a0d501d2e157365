using UnityEngine;

/// <summary>
/// The effect prefabs of one animation of the monster test scene, by where they appear (foot,
/// body, head, attack point) and when: c_ while casting, a_ on attacking, h_ on being hit. Any
/// may be left empty.
/// </summary>
[System.Serializable]
public class EffectPrefab
{
    public GameObject c_footEffect, c_bodyEffect, c_headEffect, c_attackEffect;
    public GameObject a_footEffect, a_bodyEffect, a_headEffect, a_attackEffect;
    public GameObject h_footEffect, h_bodyEffect, h_headEffect, h_attackEffect;
}
