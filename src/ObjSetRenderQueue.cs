/*
 * On Awake, writes render queues into this renderer's shared materials: 3000 on the main one, then
 * m_RenderQueueNums slot by slot, overriding that value where given.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ObjSetRenderQueue : MonoBehaviour
{
  public int[] m_RenderQueueNums;
  private int m_RenderQueueNum = 3000;

  void Awake()
  {
    if (!renderer || !renderer.sharedMaterial || m_RenderQueueNums == null) return;
    renderer.sharedMaterial.renderQueue = m_RenderQueueNum;

    for (int i = 0; i < m_RenderQueueNums.Length && i < renderer.sharedMaterials.Length; ++i)
      renderer.sharedMaterials[i].renderQueue = m_RenderQueueNums[i];
  }
}
