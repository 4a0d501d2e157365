using UnityEngine;

/// <summary>
/// Arrow that hangs over a battle actor: over each actor the player may target, or over the one
/// picked. It is tinted by how the attacker's attribute fares against the target's: red where
/// the attacker is strong (Forward), blue where it is weak (Reverse).
/// </summary>
public class TargetMark : MonoBehaviour
{
    CActor target;
    bool bounce;

    /// <summary>bounce makes the arrow bob up and down above the head.</summary>
    public void SetTarget(CActor actor, string relation, bool bounce)
    {
        target = actor;
        this.bounce = bounce;
        Color color = relation == "Forward" ? Color.red : (relation == "Reverse" ? new Color(0.3f, 0.5f, 1f) : Color.white);
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            if (r.material != null) r.material.SetColor("_Color", color);
        }
        LateUpdate();
    }

    void LateUpdate()
    {
        if (target == null)
        {
            Destroy(gameObject);
            return;
        }
        Vector3 pos = target.GetPosition("head") + Vector3.up * 0.5f;
        if (bounce) pos += Vector3.up * (0.15f * Mathf.Sin(Time.time * 6f));
        transform.position = pos;
    }
}
