/*
 * Shows a star score: all three star sprites are hidden, then the first score of them are shown,
 * so a score of 2 lights stars 0 and 1.
 */
using UnityEngine;

public class FieldScore : MonoBehaviour {

	public UISprite[] _star = new UISprite[3];

	public void SetData(int score)
	{
		_star[0].gameObject.SetActive(false);
		_star[1].gameObject.SetActive(false);
		_star[2].gameObject.SetActive(false);
		for (int i = 0; i < score; ++i)
		{
			_star[i].gameObject.SetActive(true);
		}
	}
}
