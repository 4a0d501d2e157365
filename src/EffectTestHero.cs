/*
 * Holds per-hero test settings: Awake sets Class to the object name without "TestHero_", and
 * EffectTestBattle assigns WeaponId.
 */
using UnityEngine;

public class EffectTestHero : MonoBehaviour
{
    [HideInInspector]
    public string Class;
    [HideInInspector]
    public string WeaponId;
    public string AttackId;
    public string ActiveSkillId;

    void Awake()
    {
        Class = gameObject.name.Replace("TestHero_", string.Empty);
    }

}
