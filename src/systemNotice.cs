using UnityEngine;

/// <summary>
/// A system message of the lobby server shown over every scene for a few seconds.
/// </summary>
public class systemNotice : MonoBehaviour
{
	public UILabel m_lblMsg;
	public float m_ShowTime = 5f;

	static systemNotice _inst = null;

	public static void Pop(string msg)
	{
		if (_inst == null)
		{
			GameObject go = NGUIScene.AddChild("Prefabs/UI/etc/systemNotice", true);
			_inst = go.GetComponent<systemNotice>();
		}
		_inst.m_lblMsg.text = msg;
		_inst.CancelInvoke("Hide");
		_inst.Invoke("Hide", _inst.m_ShowTime);
	}

	void Hide()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		if (_inst == this)
			_inst = null;
	}
}
