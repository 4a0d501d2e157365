/*
 * Text label at depth 30 and half scale; the label is fetched in Start, so Text needs Start to
 * have run.
 */
using UnityEngine;

public class Label_PT : MonoBehaviour {
	private		UILabel		label		= null;
	
	private void Start () {
		label = GetComponent<UILabel>();
		label.depth = 30;
	
		transform.localScale = new Vector3(0.5f, 0.5f, 1f);
	}

	public void Text(string str) {
		label.text = str;
	}

	public void Text(string str, Vector3 pos)
	{
		transform.position = new Vector3(pos.x, pos.y, pos.z);
		label.text = str;
	}
}
