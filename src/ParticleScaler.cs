using UnityEngine;

/// <summary>
/// Sizes a particle effect by particleScale, relative to the size it was made with; a change of
/// the value is applied on the next frame.
/// </summary>
public class ParticleScaler : MonoBehaviour
{
    public float particleScale = 1f;

    float appliedScale = 1f;
    Vector3 baseScale;

    void Awake()
    {
        baseScale = transform.localScale;
    }

    void Update()
    {
        if (particleScale == appliedScale) return;
        appliedScale = particleScale;
        transform.localScale = baseScale * particleScale;
    }
}
