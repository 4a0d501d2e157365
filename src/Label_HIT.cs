/*
 * Floating combat text: an Effect overload places the label just above a world position, sets its
 * text, color, depth and pool type, then starts it rising and fading. Normal hits wait half a
 * second before Disappear lifts the label 180 local units while fading it out. Critical hits first
 * pop the scale up with iTween, whose completion message calls DisappearLabel. When the rise
 * finishes, DestroyLabel fires OnComplete and returns the object to Label_HITPool under lbltype,
 * and OnEnable restores full opacity when the pool reuses it.
 */
using UnityEngine;
using System.Collections;

public class Label_HIT : MonoBehaviour {
	private UILabel		label						= null;
	private bool		isCri						= false;
	/// <summary>
	/// Extra scale added by a critical pop and removed again in Disappear; e.g. a scale of 2.1 with
	/// size 0.5 grows to 2.6, then shrinks back to 2.1.
	/// </summary>
	private float		size						= 0f;

	/// <summary>
	/// Queue key ("Label_HIT" or "Label_HITg") that DestroyLabel uses to return this object to
	/// Label_HITPool.
	/// </summary>
	private string		lbltype						= string.Empty;	

	public System.Action OnComplete;

	private void Awake() {
		gameObject.transform.parent = NGUIScene.GetUIRoot().transform;
		label = GetComponent<UILabel>();
		label.applyGradient = false;
		label.depth = 92;
	}

	private void OnEnable () {
		TweenAlpha.Begin(gameObject, 0f, 1f);
	}

	public void Text(string str) {
		label.text = str;
	}
	public void Color(Color color) {
		label.color = color;
	}
	public void Effect(string se_name, Vector3 pos, float size = 0f) {
		transform.position = new Vector3(pos.x, pos.y + 0.08f, pos.z);

		transform.localScale = new Vector3(1.25f, 1.25f, 1f);
		
		lbltype = "Label_HITg";
		this.size = size;
		label.depth = 36;
		label.color = UnityEngine.Color.cyan;

		label.text = se_name;

		StartCoroutine(Disappear());
	}

	public void Effect(string type ,string text, Vector3 pos, float size = 0f) {
		transform.position = new Vector3(pos.x, pos.y + 0.08f, pos.z);

		transform.localScale = new Vector3(2.1f, 2.1f, 1f);

		isCri = false;
		this.size = size;
		if (type == "passive") {
			label.color = new Color(1f, 1f, 0f);
			lbltype = "Label_HITg";
			label.depth = 32;
			label.text = LocalizeManager.Translate(text) + "!";
		}

		AudioLive.PlayClip("Evade");

		StartCoroutine(Disappear());
	}

	public void Effect(string type, int dt, bool isCri, Vector3 pos,  float size = 0f) {
		transform.position = new Vector3(pos.x, pos.y + 0.08f, pos.z);

		transform.localScale = new Vector3(2.1f, 2.1f, 1f);

		this.isCri = isCri;
		this.size = size;
		// Positive damage shows the number; zero or negative shows a translated word and plays the
		// Evade sound.
		if(type == "damage") {
			label.color = new Color(1f, 0f, 0f);
			if(dt > 0) {
				lbltype = "Label_HIT";
				label.depth = 30;
				label.text = dt.ToString();

			} else {
				lbltype = "Label_HITg";
				label.depth = 32;
				label.text = LocalizeManager.Translate("회피") + "!";
				AudioLive.PlayClip("Evade");
			}
		} else if(type == "immune") {
			label.color = new Color(1f, 1f, 0f);
			lbltype = "Label_HITg";
			label.depth = 32;
			label.text = LocalizeManager.Translate("면역") + "!";
			AudioLive.PlayClip("Evade");
		} else {
			lbltype = "Label_HIT";
			label.depth = 34;
			label.color = new Color(0f, 1f, 0f);
			label.text = "+" + dt.ToString();
		}

		if(isCri) {
			AudioLive.PlayClip("Hit_Critical");

			iTween.ScaleTo(gameObject, iTween.Hash("x", transform.localScale.x + size, "y", transform.localScale.y + size,
				"time", 0.5f, "easetype", iTween.EaseType.easeOutElastic, "oncomplete", "DisappearLabel"));
		} else {
			StartCoroutine(Disappear());
		}

	}

	IEnumerator Disappear() {
		if (isCri == false)
			yield return new WaitForSeconds(0.5f);

		float t = 1.1f;
		// Objects made from the Label_HITg prefab carry that text in their name, so they rise for
		// 2 seconds instead of 1.1.
		if (gameObject.name.Contains("Label_HITg"))
			t = 2f;
		
		TweenAlpha.Begin(gameObject, 1f, 0f);
		iTween.MoveTo(gameObject, iTween.Hash("islocal", true, "y", transform.localPosition.y + 180f, "time", t,
				"easetype", iTween.EaseType.linear, "oncomplete", "DestroyLabel"));

		if(isCri) {
			iTween.ScaleTo(gameObject, iTween.Hash("x", transform.localScale.x - size, 
			                                       "y", transform.localScale.y - size,
				"time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
		}
		
	}
	
	private void DisappearLabel() {
		StartCoroutine(Disappear());
	}

	private void DestroyLabel() {
		if (OnComplete != null)
			OnComplete();

		Label_HITPool.PutLabel(gameObject, lbltype);
	}

}
