/*
 * Applies the render queue set in the Inspector to this GameObject when it starts.
 */
using UnityEngine;

public class RenderQSetting : MonoBehaviour
{
	public int renderQ;

	void Start()
	{
		SetRenderQ(renderQ);
	}

	public void SetRenderQ(int rq)
	{
		UI_Utill.setRenderQ(gameObject, rq);
	}
}
