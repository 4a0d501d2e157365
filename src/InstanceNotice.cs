/*
 * Shows a short coloured text notice: pop loads the prefab from Resources, sets its label, puts it
 * under the UI root and keeps an optional callback, which OnTwenEnd runs before destroying the
 * notice.
 */
using UnityEngine;

public class InstanceNotice : MonoBehaviour {

	private System.Action callBack = null;
	
	public static void pop(string str, Color color, System.Action onEnd = null) {
		
		GameObject prefabInstance;

		prefabInstance = (GameObject)Resources.Load("Prefabs/UI/etc/InstanceNotice", typeof(GameObject));
		prefabInstance = (GameObject)Instantiate (prefabInstance);
		InstanceNotice _instInfo = prefabInstance.GetComponent<InstanceNotice>();
		_instInfo.Text(str, color);
		prefabInstance.transform.parent = NGUIScene.GetUIRoot().transform;
		// Reset after parenting, because assigning transform.parent keeps the world scale and so
		// changes the local scale.
		prefabInstance.transform.localScale = Vector3.one;
		
		if(onEnd != null) {
			_instInfo.callBack = onEnd;
		}
	}
		
	public void Text(string str, Color color )
	{
		UILabel _label = GetComponent<UILabel>();
		_label.depth = 10;
		_label.text = str;
		_label.color = color;
		TELSAVAN.Log("InstanceNotice : " + str);
	}
	
	public void OnTwenEnd()
	{
		if(callBack != null)
		{
			callBack();
		}
		
		Destroy(gameObject);
	}
}
