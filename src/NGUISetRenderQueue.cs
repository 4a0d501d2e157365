/*
 * Sets the sibling UIWidget's material render queue once on Awake, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NGUISetRenderQueue : MonoBehaviour
{
  public int m_RenderQueueNum;

  private UIWidget m_NguiWidget;

  void Awake()
  {
    m_NguiWidget = (UIWidget)GetComponent("UIWidget");
    m_NguiWidget.material.renderQueue = m_RenderQueueNum;
  }
}
