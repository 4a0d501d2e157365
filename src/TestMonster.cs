/*
 * Previews a monster's animations and effects in a test scene. Start finds the head, body, foot
 * and attack dummies, puts a text label at the head dummy, then copies every clip from animPrefab
 * onto this object as looping clips and plays the first. Update lets keys cycle clips, change
 * Time.timeScale and flip the attach mode, and moves the label each frame. Animation events call
 * the casting, attack and hit handlers, which replace earlier effect instances with new ones from
 * effectPrefabs[animIndex], so animIndex picks both the clip and its effect set.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestMonster : MonoBehaviour {
	/// <summary>
	/// Found by child name in InitDummy; a dummy stays null when no child has that name.
	/// </summary>
	private Transform headDummy = null;
	private Transform bodyDummy = null;
	private Transform footDummy = null;
	private Transform attackDummy = null;
	/// <summary>
	/// Label prefab loaded from Resources and instantiated for the head dummy label.
	/// </summary>
	private GameObject pt = null;
	private Label_PT headPT = null;
	private Label_PT bodyPT = null;
	private Label_PT footPT = null;
	private Label_PT attackPT = null;
	/// <summary>
	/// Source of the clips; when unset, InitAnimation returns early, animClips stays empty and
	/// Update does nothing.
	/// </summary>
	public GameObject animPrefab = null;
	/// <summary>
	/// Shared index into animClips and effectPrefabs, advanced by Return and wrapped back to 0
	/// after the last clip.
	/// </summary>
	private int animIndex = 0;
	private List<string> animClips = new List<string>();
	/// <summary>
	/// Toggled by Q; when true, effects take the dummy's rotation and are parented to it so they
	/// follow it, otherwise they spawn with identity rotation and stay where they appeared.
	/// </summary>
	private bool isAttachTransform = false;
	/// <summary>
	/// Entry i holds the effects for the i-th clip added by InitAnimation, so every clip index in
	/// use needs an entry.
	/// </summary>
	public EffectPrefab[] effectPrefabs = new EffectPrefab[12];
	/// <summary>
	/// Slots 0 to 3 hold the foot, body, head and attack instances; each handler destroys the
	/// previous set before filling it again.
	/// </summary>
	private GameObject[] c_go = new GameObject[4]; // casting effect
	private GameObject[] a_go = new GameObject[4]; // attack effect
	private GameObject[] h_go = new GameObject[4]; // hit effect
	
	// Use this for initialization
	private void Start () {
		InitDummy();
		InitAnimation();
	}
	private void Update () {
		// With no clips loaded, animClips[animIndex] has no element, so all key handling and label
		// updates are skipped.
		if (animClips.Count == 0) {
			return;
		}
		if (Input.GetKeyDown(KeyCode.Z)) {
			// Z steps the scale down by 0.1 while it is above 0.1 and otherwise sets it to 0, so
			// it never goes negative: 0.15 becomes 0.05, and the next press gives 0.
			if (Time.timeScale > 0.1f) {
				Time.timeScale -= 0.1f;
			} else {
				Time.timeScale = 0.0f;
			}
		}
		if (Input.GetKeyDown(KeyCode.X)) {
			// X raises the scale by 0.1 with no upper limit.
			Time.timeScale += 0.1f;
		}
		if (Input.GetKeyDown("q")) {
			isAttachTransform = !isAttachTransform;
		}
		if (Input.GetKeyDown(KeyCode.Return)) {
			// Return moves to the next clip and wraps: with three clips, index 2 becomes 0.
			++animIndex;
			if (animIndex >= animClips.Count) {
				animIndex = 0;
			}
			animation.Play(animClips[animIndex]);
		}
		if (Input.GetKeyDown(KeyCode.Space)) {
			animation.Play(animClips[animIndex]);
		}
		// The head label shows the current clip name at the head dummy's screen position each
		// frame.
		if (headPT) {
			headPT.Text(animClips[animIndex], GetPosWorldToScreen(headDummy.position));
		}
		if (bodyPT) {
			bodyPT.Text("●", GetPosWorldToScreen(bodyDummy.position));
		}
		if (footPT) {
			footPT.Text("●", GetPosWorldToScreen(footDummy.position));
		}
		if (attackPT) {
			footPT.Text("●", GetPosWorldToScreen(attackDummy.position));
		}
	}
	
	private void OnGUI() {
		if (isAttachTransform) {
			// The small Q button only signals that attach mode is on; the second button shows the
			// time scale to two decimals.
			GUI.Button(new Rect(5.0f, 5.0f, 10.0f, 10.0f), "Q");
		}
		GUI.Button(new Rect(10.0f, 40.0f, 80.0f, 40.0f), Time.timeScale.ToString("f2"));
	}
	
	/// <summary>
	/// Maps a world point to the main camera's viewport, where x and y run from 0 to 1 across the
	/// screen, then into the world space of the NGUI layer's camera; a point at screen centre,
	/// viewport (0.5, 0.5), lands at the UI camera's centre. z is set to 0 so labels sit on the UI
	/// plane.
	/// </summary>
	public Vector3 GetPosWorldToScreen(Vector3 pos) {
		Camera mainCam = Camera.main;
		Vector3 posTemp = mainCam.WorldToViewportPoint(pos);
		Camera guiCam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		posTemp = guiCam.ViewportToWorldPoint(posTemp);
		posTemp.z = 0.0f;
		return posTemp;
	}
	
	// Event by Animation
	protected void EventKey(int i) {
		Debug.Log("event : " + i);
	}
	
	private void InitDummy() {
		headDummy = Utils.FindChildByName("head_dummy", transform);
		bodyDummy = Utils.FindChildByName("body_dummy", transform);
		footDummy = Utils.FindChildByName("foot_dummy", transform);
		attackDummy = Utils.FindChildByName("attack_dummy", transform);
		pt = Resources.Load<GameObject>("Prefabs/Label_PT");
		if (!pt) {
			Debug.Log("not found! PT");
		}
		GameObject go = null;
		// Only the head dummy receives a label, and the instance is named after it.
		if (headDummy) {
			go = Instantiate(pt, Vector3.zero, Quaternion.identity) as GameObject;
			go.name = "head_dummy";
			headPT = go.GetComponent<Label_PT>();
		}
		
	}
	
	/// <summary>
	/// Adds an Animation component if missing, then records each copied clip's state name in
	/// animClips in iteration order.
	/// </summary>
	private void InitAnimation() {
		if (!animPrefab) {
			Debug.Log("not found! animation prefab");
			return;
		}
		if (!animation) {
			gameObject.AddComponent<Animation>();
		}
		Animation anim = animPrefab.GetComponent<Animation>();
		foreach (AnimationState state in anim) {
			// Any clip already registered under this clip's name is removed before the copy is
			// added.
			if (animation.GetClip(state.clip.name) != null) {
				animation.RemoveClip(state.clip.name);
			}
			state.wrapMode = WrapMode.Loop;
			animation.AddClip(state.clip, state.name);
			animClips.Add(state.name);
		}
		animation.Play(animClips[animIndex]);
	}
	
	// Event by Animation (only Casting clip)
	private void Eventkey_Casting() {
		// Run by an animation event on the casting clip; previous casting instances are destroyed
		// first so effects do not pile up, then each casting prefab set in the current entry is
		// spawned at its dummy.
		Debug.Log("Eventkey_Casting = ");
		if (c_go[0] != null) {
			Destroy(c_go[0]);
		}
		if (c_go[1] != null) {
			Destroy(c_go[1]);
		}
		if (c_go[2] != null) {
			Destroy(c_go[2]);
		}
		if (c_go[3] != null) {
			Destroy(c_go[3]);
		}
		if (isAttachTransform) {
			if (effectPrefabs[animIndex].c_footEffect) {
				c_go[0] = Instantiate(effectPrefabs[animIndex].c_footEffect, footDummy.position, footDummy.rotation) as GameObject;
				c_go[0].transform.parent = footDummy;
			}
			if (effectPrefabs[animIndex].c_bodyEffect) {
				c_go[1] = Instantiate(effectPrefabs[animIndex].c_bodyEffect, bodyDummy.position, bodyDummy.rotation) as GameObject;
				c_go[1].transform.parent = bodyDummy;
			}
			if (effectPrefabs[animIndex].c_headEffect) {
				c_go[2] = Instantiate(effectPrefabs[animIndex].c_headEffect, headDummy.position, headDummy.rotation) as GameObject;
				c_go[2].transform.parent = headDummy;
			}
			if (effectPrefabs[animIndex].c_attackEffect) {
				c_go[3] = Instantiate(effectPrefabs[animIndex].c_attackEffect, attackDummy.position, attackDummy.rotation) as GameObject;
				c_go[3].transform.parent = attackDummy;
			}
		} else {
			if (effectPrefabs[animIndex].c_footEffect) {
				c_go[0] = Instantiate(effectPrefabs[animIndex].c_footEffect, footDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].c_bodyEffect) {
				c_go[1] = Instantiate(effectPrefabs[animIndex].c_bodyEffect, bodyDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].c_headEffect) {
				c_go[2] = Instantiate(effectPrefabs[animIndex].c_headEffect, headDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].c_attackEffect) {
				c_go[3] = Instantiate(effectPrefabs[animIndex].c_attackEffect, attackDummy.position, Quaternion.identity) as GameObject;
			}
		}
	}
	
	private void On_EventKey_SEQ(string key) {
	}
	
	private void On_EventKey_RUN(string key) {
		Debug.Log("On_EventKey_RUN = " + key);
	}
	
	// Event by Animation (only Attack clip)
	private void On_EventKey_ATK(string key) {
		// Keys other than attack1 are ignored, so only that event replaces the attack effects,
		// with the same destroy-then-spawn steps as the casting handler.
		if (key != "attack1") {
			return;
		}
		Debug.Log("On_EventKey_ATK = " + key);
		if (a_go[0] != null) {
			Destroy(a_go[0]);
		}
		if (a_go[1] != null) {
			Destroy(a_go[1]);
		}
		if (a_go[2] != null) {
			Destroy(a_go[2]);
		}
		if (a_go[3] != null) {
			Destroy(a_go[3]);
		}
		if (isAttachTransform) {
			if (effectPrefabs[animIndex].a_footEffect) {
				a_go[0] = Instantiate(effectPrefabs[animIndex].a_footEffect, footDummy.position, footDummy.rotation) as GameObject;
				a_go[0].transform.parent = footDummy;
			}
			if (effectPrefabs[animIndex].a_bodyEffect) {
				a_go[1] = Instantiate(effectPrefabs[animIndex].a_bodyEffect, bodyDummy.position, bodyDummy.rotation) as GameObject;
				a_go[1].transform.parent = bodyDummy;
			}
			if (effectPrefabs[animIndex].a_headEffect) {
				a_go[2] = Instantiate(effectPrefabs[animIndex].a_headEffect, headDummy.position, headDummy.rotation) as GameObject;
				a_go[2].transform.parent = headDummy;
			}
			if (effectPrefabs[animIndex].a_attackEffect) {
				a_go[3] = Instantiate(effectPrefabs[animIndex].a_attackEffect, attackDummy.position, attackDummy.rotation) as GameObject;
				a_go[3].transform.parent = attackDummy;
			}
		} else {
			if (effectPrefabs[animIndex].a_footEffect) {
				a_go[0] = Instantiate(effectPrefabs[animIndex].a_footEffect, footDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].a_bodyEffect) {
				a_go[1] = Instantiate(effectPrefabs[animIndex].a_bodyEffect, bodyDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].a_headEffect) {
				a_go[2] = Instantiate(effectPrefabs[animIndex].a_headEffect, headDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].a_attackEffect) {
				a_go[3] = Instantiate(effectPrefabs[animIndex].a_attackEffect, attackDummy.position, Quaternion.identity) as GameObject;
			}
		}
	}
	
	private void On_EventKey_SHOT(string key) {
	}
	
	// Event by Animation (only Hit clip)
	private void On_EventKey_HIT(string key) {
		// No key filter here, so every hit event key replaces the hit effects.
		Debug.Log("On_EventKey_HIT = " + key);
		if (h_go[0] != null) {
			Destroy(h_go[0]);
		}
		if (h_go[1] != null) {
			Destroy(h_go[1]);
		}
		if (h_go[2] != null) {
			Destroy(h_go[2]);
		}
		if (h_go[3] != null) {
			Destroy(h_go[3]);
		}
		if (isAttachTransform) {
			if (effectPrefabs[animIndex].h_footEffect) {
				h_go[0] = Instantiate(effectPrefabs[animIndex].h_footEffect, footDummy.position, footDummy.rotation) as GameObject;
				h_go[0].transform.parent = footDummy;
			}
			if (effectPrefabs[animIndex].h_bodyEffect) {
				h_go[1] = Instantiate(effectPrefabs[animIndex].h_bodyEffect, bodyDummy.position, bodyDummy.rotation) as GameObject;
				h_go[1].transform.parent = bodyDummy;
			}
			if (effectPrefabs[animIndex].h_headEffect) {
				h_go[2] = Instantiate(effectPrefabs[animIndex].h_headEffect, headDummy.position, headDummy.rotation) as GameObject;
				h_go[2].transform.parent = headDummy;
			}
			if (effectPrefabs[animIndex].h_attackEffect) {
				h_go[3] = Instantiate(effectPrefabs[animIndex].h_attackEffect, attackDummy.position, attackDummy.rotation) as GameObject;
				h_go[3].transform.parent = attackDummy;
			}
		} else {
			if (effectPrefabs[animIndex].h_footEffect) {
				h_go[0] = Instantiate(effectPrefabs[animIndex].h_footEffect, footDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].h_bodyEffect) {
				h_go[1] = Instantiate(effectPrefabs[animIndex].h_bodyEffect, bodyDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].h_headEffect) {
				h_go[2] = Instantiate(effectPrefabs[animIndex].h_headEffect, headDummy.position, Quaternion.identity) as GameObject;
			}
			if (effectPrefabs[animIndex].h_attackEffect) {
				h_go[3] = Instantiate(effectPrefabs[animIndex].h_attackEffect, attackDummy.position, Quaternion.identity) as GameObject;
			}
		}
	}
	
}
