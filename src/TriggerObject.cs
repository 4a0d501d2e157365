using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A dungeon field object the hero sets off: lever, dynamite, button, key, gate, portal or guide
/// sign, or the trigger on a monster's spawn point. It acts only when all of m_Conditions are
/// done; m_AutoFire are the objects it sets off in turn (a lever's gate, after the camera has
/// flown there). Once done it stays done.
/// </summary>
public class TriggerObject : MonoBehaviour
{
    public StaticTriggerType m_TriggerType;
    public List<TriggerObject> m_Conditions = new List<TriggerObject>();
    public List<TriggerObject> m_AutoFire = new List<TriggerObject>();

    [HideInInspector]
    public bool IsDone;

    public bool IsConditionDone()
    {
        foreach (TriggerObject condition in m_Conditions)
        {
            if (condition != null && !condition.IsDone) return false;
        }
        return true;
    }

    /// <summary>
    /// immediate is the replay of a stage already cleared: the object takes its end state at
    /// once, whatever its conditions. A key is taken away; a gate or dynamite stops blocking the
    /// way; each plays its own animation.
    /// </summary>
    public virtual void OnTrigger(bool immediate)
    {
        if (IsDone || (!immediate && !IsConditionDone())) return;
        IsDone = true;

        if (m_TriggerType == StaticTriggerType.KEY)
        {
            gameObject.SetActive(false);
            return;
        }
        if (m_TriggerType == StaticTriggerType.GATE || m_TriggerType == StaticTriggerType.DYNAMITE)
        {
            foreach (Collider col in GetComponentsInChildren<Collider>())
            {
                col.enabled = false;
            }
        }
        if (animation != null) animation.Play();
    }
}
