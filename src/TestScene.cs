/*
 * Adjusts game speed from the keyboard: 1 resets Time.timeScale to 1, keypad plus and minus step
 * it by 0.1, and OnGUI shows it.
 */
using UnityEngine;

public class TestScene : MonoBehaviour {
	
	private void Update () {
		// Resume(1)
		if (Input.GetKeyDown("1")) {
			Time.timeScale = 1.0f;
		}
		if (Input.GetKeyDown(KeyCode.KeypadPlus)) {
			Time.timeScale += 0.1f;
		}
		if (Input.GetKeyDown(KeyCode.KeypadMinus)) {
			Time.timeScale -= 0.1f;
		}
	}
	
	private void OnGUI() {
		GUI.Button(new Rect(25, 25, 140, 80), "Speed : " + Time.timeScale.ToString("f2"));
	}
	
}
