/*
 * Tooltip for the stat units, backed by a single static instance registered in Awake and hidden at
 * once. ShowTooltip reads that instance without a null check, so a tooltip object must exist in
 * the scene. Show fades the tooltip in, and Hide fades it out and then deactivates it.
 */
using UnityEngine;

public class UserPropertyTooltip : MonoBehaviour {

	private static UserPropertyTooltip instance;

	public UILabel lblText;
	public UISprite spriteBG;
	public int padding = 12;

	public string Text {
		get {
			return lblText.text;
		}
		set {
			lblText.text = value;
		} 
	}

	void Awake()
	{
		instance = this;
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static void ShowTooltip(string text, Transform tp = null)
	{
		UserPropertyTooltip tooltip = instance;
		tooltip.Text = text;
		tooltip.Show(tp);
	}

	public static void HideTooltip()
	{
		UserPropertyTooltip tooltip = instance;
		if(tooltip && tooltip.gameObject.activeSelf)
			tooltip.Hide();
	}

	public void Show(Transform tp = null)
	{
		if(tp != null)
		{
			Vector3 mousePos = Vector3.zero;
			mousePos = UI_Utill.GetMouseScreenPos();

			Vector3 wp = Vector3.zero;
			// Offset
			float offset = 40f;

			// The label is moved 40 units from the pointer toward the origin on each axis; for
			// example, a pointer at (300, -200) places it at (260, -160).
			if (mousePos.x > 0)
				wp.x = mousePos.x - offset;
			else
				wp.x = mousePos.x + offset;

			if(mousePos.y>0)
				wp.y = mousePos.y - offset;
			else
				wp.y = mousePos.y + offset;

			lblText.transform.localPosition = wp;
		}

		gameObject.SetActive(true);
		TweenAlpha ta = TweenAlpha.Begin(gameObject, 0.1f, 1);
		// Removes the EndHide callback left by a pending Hide, so the fade-in is not followed by
		// deactivation.
		ta.RemoveOnFinished( new EventDelegate(EndHide));


	}

	public void Hide()
	{
		TweenAlpha ta = TweenAlpha.Begin(gameObject, 0.1f, 0.1f);
		// EndHide runs when the fade ends and deactivates the object.
		ta.SetOnFinished( new EventDelegate(EndHide));
	}

	public void EndHide()
	{
		gameObject.SetActive(false);
	}
}
