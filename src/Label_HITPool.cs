/*
 * Static object pool for hit labels, with one queue per prefab type. GetLabel reuses a queued
 * object or instantiates the matching prefab from Resources, then activates it; PutLabel
 * deactivates an object and queues it by its type string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Label_HITPool : MonoBehaviour {
	private static Queue<GameObject>	queueLabelHIT = new Queue<GameObject>();
	private static Queue<GameObject>	queueLabelHITg = new Queue<GameObject>();

	public static Label_HIT GetLabel(string type) {
		GameObject ui_object = null;
		
		if (type == "Label_HIT") {
			if (queueLabelHIT.Count <= 0) {
				ui_object = Instantiate(Resources.Load	("Prefabs/Label_HIT", (typeof(GameObject))))	as GameObject;
			} else {
				ui_object = queueLabelHIT.Dequeue();
			}
		} else if (type == "Label_HITg") {
			if (queueLabelHITg.Count <= 0) {
				ui_object = Instantiate(Resources.Load	("Prefabs/Label_HITg", (typeof(GameObject))))	as GameObject;
			} else {
				ui_object = queueLabelHITg.Dequeue();
			}
		}
		
		ui_object.SetActive(true);
		
		return ui_object.GetComponent<Label_HIT>();
	}
	
	public static void PutLabel(GameObject go, string type) {

		if (type == "Label_HIT")
			queueLabelHIT.Enqueue(go);

		else if (type == "Label_HITg")
			queueLabelHITg.Enqueue(go);

		go.SetActive(false);

	}

	/// <summary>
	/// Destroys only pooled, inactive labels; labels still on screen are untouched and are queued
	/// later by PutLabel.
	/// </summary>
	public static void Clear() {
		while (queueLabelHIT.Count > 0) {
			Destroy(queueLabelHIT.Dequeue());	
		}
		queueLabelHIT.Clear();

		while (queueLabelHITg.Count > 0) {
			Destroy(queueLabelHITg.Dequeue());
		}
		queueLabelHITg.Clear();
	}
}
