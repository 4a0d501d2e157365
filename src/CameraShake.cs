using UnityEngine;
using System.Collections;

/// <summary>
/// Shakes the camera it sits on. The hit code sets how many jolts, how far (shakeAmount, scaled
/// by distance) and how much turn (rotationAmount, in degrees) on instance, then calls Shake. Each
/// jolt is weaker than the one before, and the camera ends where it started.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;

    public int numberOfShakes = 2;
    public Vector3 shakeAmount = Vector3.one;
    public Vector3 rotationAmount = Vector3.one;
    public float distance = 0.1f;
    public float shakeTime = 0.05f;

    bool isShaking;
    Vector3 orgPosition;
    Quaternion orgRotation;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>A new shake cuts a running one short; the start pose is kept from the first.</summary>
    public static void Shake()
    {
        if (instance == null) return;
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.DoShake());
    }

    static Vector3 RandomIn(Vector3 amount)
    {
        return new Vector3(Utils.RandomRange(-amount.x, amount.x), Utils.RandomRange(-amount.y, amount.y), Utils.RandomRange(-amount.z, amount.z));
    }

    IEnumerator DoShake()
    {
        if (!isShaking)
        {
            isShaking = true;
            orgPosition = transform.localPosition;
            orgRotation = transform.localRotation;
        }
        for (int i = 0; i < numberOfShakes; i++)
        {
            float fade = 1f - (float)i / numberOfShakes;
            transform.localPosition = orgPosition + RandomIn(shakeAmount) * (distance * fade);
            transform.localRotation = orgRotation * Quaternion.Euler(RandomIn(rotationAmount) * fade);
            yield return new WaitForSeconds(shakeTime);
        }
        transform.localPosition = orgPosition;
        transform.localRotation = orgRotation;
        isShaking = false;
    }
}
