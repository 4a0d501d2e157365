/*
 * Marks a weapon_dummy child with a dot label each frame and spawns effectPrefab at it when F is
 * pressed; Q toggles whether the spawn copies the dummy's rotation, and a Q button shows when that
 * is on.
 */
using UnityEngine;

public class TestWeapon : MonoBehaviour {
	
	private Transform weaponDummy = null;
	private GameObject pt = null;
	private Label_PT weaponPT = null;
	public GameObject effectPrefab = null;
	private bool isTransformRotation = true;
	
	// Use this for initialization
	void Start () {
		weaponDummy = Utils.FindChildByName("weapon_dummy", transform);
		pt = Resources.Load<GameObject>("Prefabs/Label_PT");
		if (!pt) {
			Debug.Log("not found! PT");
		}
		// The label is only created when the dummy exists, so the weaponPT check in Update also
		// guards the use of weaponDummy.
		if (weaponDummy) {
			GameObject go;
			go = Instantiate(pt, Vector3.zero, Quaternion.identity) as GameObject;
			go.name = "weapon_dummy";
			weaponPT = go.GetComponent<Label_PT>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown("q")) {
			isTransformRotation = !isTransformRotation;
		}
		if (Input.GetKeyDown("f")) {
			ShowEffect(weaponDummy);
		}
		if (weaponPT) {
			weaponPT.Text("●", GetPosWorldToScreen(weaponDummy.position)); // '●'
		}
	}
	
	private void OnGUI() {
		if (isTransformRotation) {
			GUI.Button(new Rect(10.0f, 10.0f, 20.0f, 20.0f), "Q");
		}
	}
	
	/// <summary>
	/// Same viewport mapping as TestMonster's, except z keeps the main camera's viewport depth
	/// instead of being set to 0.
	/// </summary>
	public Vector3 GetPosWorldToScreen(Vector3 pos) {
		Camera mainCam = Camera.main;
		Vector3 posTemp = mainCam.WorldToViewportPoint(pos);
		Camera guiCam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		posTemp = guiCam.ViewportToWorldPoint(posTemp);
		return posTemp;
	}
	
	/// <summary>
	/// Spawned effects are neither parented nor tracked, so each F press adds another instance.
	/// </summary>
	private void ShowEffect(Transform dummy) {
		GameObject go = null;
		if (isTransformRotation) {
			go = Instantiate(effectPrefab, dummy.position, dummy.rotation) as GameObject;
		} else {
			go = Instantiate(effectPrefab, dummy.position, Quaternion.identity) as GameObject;
		}
	}
}
