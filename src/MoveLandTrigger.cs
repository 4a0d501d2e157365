using UnityEngine;

/// <summary>
/// A moving platform of the dungeon field, going back and forth between two landings (objects
/// named "sensor"). When the hero steps on, it carries the hero along m_Direction (its own axes),
/// then the other way next time, until its MoveLandSensor touches a landing and it docks there.
/// </summary>
public class MoveLandTrigger : MonoBehaviour
{
    public Vector3 m_Direction = Vector3.forward;
    public float m_Speed = 3f;

    /// <summary>True from the hero stepping on until the frame after docking.</summary>
    public bool CharacterIsIn { get; private set; }

    bool isMoving;
    bool isDocked;
    Collider dockedAt;
    Transform heroParent;

    public void EnterPlayer()
    {
        if (isMoving) return;
        CharacterIsIn = true;
        isMoving = true;
        isDocked = false;
        heroParent = PlayerHeros.Player.transform.parent;
        PlayerHeros.Player.transform.parent = transform;
        PlayerControlManager.Pause();
    }

    /// <summary>
    /// The landing it left is passed by the sensor again as the platform moves off, so only
    /// another landing stops it. The next ride goes back the other way.
    /// </summary>
    public void DockingLand(Collider sensor, Collider land)
    {
        if (!isMoving || land == dockedAt) return;
        dockedAt = land;
        isMoving = false;
        isDocked = true;
        m_Direction = -m_Direction;
        PlayerHeros.Player.transform.parent = heroParent;
        PlayerControlManager.Resume();
    }

    void Update()
    {
        if (isMoving)
        {
            transform.position += (transform.rotation * m_Direction.normalized) * (m_Speed * Time.deltaTime);
        }
        else if (isDocked)
        {
            // The sensor reads CharacterIsIn right after docking to send the hero off the platform.
            isDocked = false;
            CharacterIsIn = false;
        }
    }
}
