/*
 * Pulses the alpha of a UISprite on this object or on a child while flicking is switched on
 * through SetActive.
 */
using UnityEngine;

public class SpriteFlicker : MonoBehaviour {
    UISprite sprite;
    Color color;
    float level;
    bool isFlick;

	void Awake () {
        sprite = GetComponent<UISprite>();
        if(sprite == null)
            sprite = GetComponentInChildren<UISprite>();
    }
	
	// Update is called once per frame
	void Update () {
        if(isFlick && sprite) {
            // Alpha runs from 0 to 1 and back about every 1.05 seconds, since |sin(3t)| repeats
            // every pi/3. It keeps its last value when flicking is turned off.
            level = Mathf.Abs(Mathf.Sin(Time.time * 3f));
            color = sprite.color;
            color.a = level;
            sprite.color = color;
        }
    }

    public void SetActive(bool active) {
        isFlick = active;
    }
}
