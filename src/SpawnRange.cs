using UnityEngine;

/// <summary>
/// On a spawn point: how far (in units, on X and on Z) from it the player may appear.
/// </summary>
public class SpawnRange : MonoBehaviour
{
    public float Range = 2f;
}
