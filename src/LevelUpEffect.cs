/*
 * Level-up banner: SetData writes the text into the child named Level and destroys the object
 * after four seconds, and OnDestroy then passes the stored data to the callback once.
 */
using UnityEngine;
using System.Collections;

public class LevelUpEffect : MonoBehaviour {
	
	public object _transterData;
	private System.Action<object> _OnDestroyCallback;
	
	// Use this for initialization
	void Start () {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0.0f, 1.0f);
	}
	
	void Awake () {
		
	}
	
	void OnDestroy() {
		if (_OnDestroyCallback!=null) {
			_OnDestroyCallback(_transterData);
		}
		_OnDestroyCallback=null;
	}
	
	private IEnumerator ShowLevelUp(string str) {
		yield return new WaitForSeconds(4.0f);
		Destroy(gameObject);
		
	}
	
	public void SetData(string str, object data, System.Action<object> func) {
		_OnDestroyCallback=func;
		_transterData=data;
		
		// Requires a child named Level that has a UILabel.
		gameObject.transform.Find("Level").gameObject.GetComponent<UILabel>().text = str;
		StartCoroutine(ShowLevelUp(str));
	}
}
