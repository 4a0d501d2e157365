/*
 * Keeps the minimap camera over the player after each frame's movement, copying only x and z so
 * its height stays fixed.
 */
using UnityEngine;

public class MiniMapCameraFollow : MonoBehaviour
{
    void LateUpdate()
    {
        if (PlayerHeros.Player == null) return;

        var target = PlayerHeros.Player.gameObject.transform;
        this.transform.position = new Vector3(target.position.x, transform.position.y, target.position.z);
    }
}
