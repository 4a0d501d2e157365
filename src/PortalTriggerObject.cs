using UnityEngine;

/// <summary>
/// A portal: each touch puts the hero at m_TargetPosition, and on an auto-move run the hero goes
/// on from there. It never wears out; the replay of a cleared stage does nothing with it.
/// </summary>
public class PortalTriggerObject : TriggerObject
{
    public Transform m_TargetPosition;

    public override void OnTrigger(bool immediate)
    {
        if (immediate || !IsConditionDone()) return;
        CHero hero = PlayerHeros.Player;
        hero.StartSpawn(m_TargetPosition.position);
        if (DungeonPanel.IsBossAutoMove) hero.AutoMoveInField();
    }
}
