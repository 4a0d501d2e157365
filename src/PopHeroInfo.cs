/*
 * InstantHeroInfo shown as a popup that fades in and destroys itself on close.
 */
using UnityEngine;

public class PopHeroInfo : InstantHeroInfo
{
    void Start()
    {
        UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0.0f, 1.0f);
    }

    void OnDestroy()
    {
    }

    public void OnClickClose()
    {
        Destroy(gameObject);
    }
}
