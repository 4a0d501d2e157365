using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Flies its camera through m_Points in order, moveTime seconds to each and a stay of waitTime
/// there. m_MoveNextCb gets a point's index as the camera reaches it; m_CallBack runs after the
/// last. Both may be set just after Work, as the move starts a frame later.
/// </summary>
public class CameraEffect : MonoBehaviour
{
    public Transform[] m_Points = new Transform[0];
    public float moveTime = 1f;
    public float waitTime = 0.5f;

    public Action<int> m_MoveNextCb;
    public Action m_CallBack;

    public void Work()
    {
        StopAllCoroutines();
        StartCoroutine(Move());
    }

    IEnumerator Move()
    {
        yield return null;
        for (int i = 0; i < m_Points.Length; i++)
        {
            Vector3 fromPos = transform.position;
            Quaternion fromRot = transform.rotation;
            for (float t = 0f; t < 1f; )
            {
                t = moveTime > 0f ? Mathf.Clamp01(t + Time.deltaTime / moveTime) : 1f;
                transform.position = Vector3.Lerp(fromPos, m_Points[i].position, t);
                transform.rotation = Quaternion.Slerp(fromRot, m_Points[i].rotation, t);
                yield return null;
            }
            if (m_MoveNextCb != null) m_MoveNextCb(i);
            yield return new WaitForSeconds(waitTime);
        }
        if (m_CallBack != null) m_CallBack();
    }
}
