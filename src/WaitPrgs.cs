/*
 * A reference-counted loading indicator: static show and hide calls raise and lower a shared
 * counter, and only the first show and the hide that brings the count to zero change what is on
 * screen. The one instance is built lazily from a prefab by Init and forgotten, with the counter
 * reset, when it is destroyed. FadeIn enables the collider and plays an alpha tween forward, while
 * FadeOut disables the collider, stops all animation and reverses the tween, deactivating the
 * object when it ends. Gear motion is either a full-turn tween or a coroutine of 45-degree steps,
 * chosen by playType, and a second coroutine cycles dots on the label.
 */
using System;
using System.Collections;
using UnityEngine;

public class WaitPrgs : MonoBehaviour
{
    /// <summary>
    /// Shared by every static method; null until Init runs and set back to null in OnDestroy.
    /// </summary>
    static private WaitPrgs		_instance      = null;

    public UISprite             _sprDimmed;
    public GameObject           gearParent;
    public UISprite             _sprGearLeft;
    public UISprite             _sprGearRight;
    public UILabel              _lblLoading;
    public BoxCollider          _collider;

    /// <summary>
    /// 0 plays a one-turn tween on each gear, 1 starts the stepping coroutine, and any other value
    /// rotates neither gear.
    /// </summary>
    private static int          playType = 0;

    /// <summary>
    /// Set by PlayGearAnimation and cleared by StopAnimation, so repeated play calls start no
    /// duplicate coroutines.
    /// </summary>
    private bool                isPlayAnimation = false;

    /// <summary>
    /// Count of show calls not yet matched by hide; nonzero means the indicator is meant to be
    /// visible.
    /// </summary>
    private static int _popCount = 0;
    static public bool isShow() { return _popCount != 0; }
    static public void Init()
    {
        // Creates the instance only once; later calls do nothing until OnDestroy clears it.
        if (_instance == null)
        {
            TELSAVAN.Log("WaitPrgs init : " + _popCount);
            GameObject newObj  = NGUIScene.AddChild("Prefabs/UI/etc/waitPrgs", true);
            _instance   = newObj.GetComponent<WaitPrgs>();

            // With no pending shows the new object starts stopped and inactive.
            if (_popCount == 0)
            {
                _instance.StopAnimation();
                _instance.gameObject.SetActive(false);
            }
            // 이 상태에서는 화면을 비운상태.
            else
            {
                // Reached when show creates the instance (count already 1) or hide runs with shows
                // still pending; gear and dim start hidden, and show then sets them from its own
                // arguments.
                _instance.ShowGear(false);
                _instance.ShowDimmed(false);
            }
        }
    }

    //fsec초후에 자동으로 hide됨(show실행후 )
    static public void show(float fsec, bool showRotate = true, bool showDimmed=false)
    {
        // The delayed hide cancels the one count this call added.
        show(showRotate,showDimmed);
        DelayedCall.delayCall(_instance.gameObject, fsec, hide);
    }

    static public void show(bool showRotate = true, bool showDimmed = false)
    {
        // Incremented before anything else, so nesting works: show, show, hide leaves the count at
        // 1 and the indicator still up.
        _popCount++;

        if (_popCount == 1 && _instance == null)
        {
            Init();
        }

        // Visuals change only on the 0-to-1 step; the arguments of nested show calls are ignored
        // until the count returns to zero.
        if (_instance != null && _popCount == 1)
        {
            _instance.ShowGear(showRotate);
            _instance.FadeIn();
            if (showRotate)
            {
                _instance.PlayGearAnimation();
            }
            else
            {
                _instance.StopAnimation();
            }
           

            _instance.ShowDimmed(showDimmed);
        }
    }

    static public void hide()
    {
        // Extra hide calls can push the count below zero; it is clamped back to 0 below so the
        // next show again counts as the first.
        _popCount--;

        if (_instance == null)
        {
            // If the count is now 0, Init creates the instance already hidden, and the FadeOut
            // below then runs on it.
            Init();
        }

        if (_popCount <= 0)
        {
            if (_instance != null)
                _instance.FadeOut();

            _popCount = 0;
        }
    }

    void OnDestroy()
    {
        // Resetting both lets the next show rebuild the indicator through Init.
        _instance = null;
        _popCount = 0;
    }

    public void FadeIn()
    {
        _collider.enabled = true;
        gameObject.SetActive(true);
        TweenAlpha tw = GetComponentInChildren<TweenAlpha>();
        if (tw)
        {
            tw.PlayForward();        // TweenAlpha 컴포넌트 Style이 PingPong, Once인 경우에만 작동.
            // Drops EndFadeOut, which FadeOut registers, so a finishing fade-in does not
            // deactivate the object.
            tw.RemoveOnFinished(new EventDelegate(EndFadeOut));
        }
        else
        {
            //강제 hide 가 가능하도록 이중 장치.
            Transform tf = transform.Find("Panel");
            // Without a tween the panel alpha is forced to 1, so the indicator still appears
            // fully.
            if (tf)
                tf.gameObject.GetComponent<UIPanel>().alpha = 1.0f;
        }
    }

    public void FadeOut()
    {
        _collider.enabled = false;
        StopAnimation();
        TweenAlpha tw = GetComponentInChildren<TweenAlpha>();
        if (tw)
        {
            tw.PlayReverse();
            // SetOnFinished replaces earlier callbacks, so the object is deactivated once the
            // reverse fade ends.
            tw.SetOnFinished(EndFadeOut);
        }
        else
        {
            // With no tween to wait for, the object is deactivated at once.
            EndFadeOut();
        }
    }

    public void EndFadeOut()
    {
        gameObject.SetActive(false);
    }

    public void PlayGearAnimation()
    {
        if (isPlayAnimation) return;
        isPlayAnimation = true;

        if (playType == 0)
        {
            TweenRotation rot = _sprGearLeft.GetComponent<TweenRotation>();
            rot.enabled = true;
            // The left gear turns 360 degrees the negative way around z and the right gear the
            // positive way, so they turn against each other.
            rot.from    = _sprGearLeft.transform.eulerAngles;
            rot.to      = _sprGearLeft.transform.eulerAngles - Vector3.forward * 360.0f;
            rot.ResetToBeginning();
            rot.PlayForward();

            rot         = _sprGearRight.GetComponent<TweenRotation>();
            rot.enabled = true;
            rot.from    = _sprGearRight.transform.eulerAngles;
            rot.to      = _sprGearRight.transform.eulerAngles + Vector3.forward * 360.0f;
            rot.ResetToBeginning();
            rot.PlayForward();
        }
        else if (playType == 1)
        {
            StartCoroutine(RotGear());
        }

        // StartCoroutine needs an active object; show calls FadeIn first, which activates it.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PlayTextAnimatoin());
        }
    }

    private IEnumerator RotGear()
    {
        // Each pass tweens both gears 45 degrees in 0.25 s and waits 1 s, so they move in steps
        // with pauses; the loop runs until StopAnimation.
        while (true)
        {
            TweenRotation rot = _sprGearLeft.GetComponent<TweenRotation>();
            rot.enabled = true;
            rot.from = _sprGearLeft.transform.eulerAngles;
            rot.to = _sprGearLeft.transform.eulerAngles - Vector3.forward * 45.0f;
            rot.duration = 0.25f;
            rot.style = UITweener.Style.Once;
            rot.ResetToBeginning();
            rot.PlayForward();

            rot = _sprGearRight.GetComponent<TweenRotation>();
            rot.enabled = true;
            rot.from = _sprGearRight.transform.eulerAngles;
            rot.to = _sprGearRight.transform.eulerAngles + Vector3.forward * 45.0f;
            rot.duration = 0.25f;
            rot.style = UITweener.Style.Once;
            rot.ResetToBeginning();
            rot.PlayForward();

            yield return new WaitForSeconds(1.0f);
        }
    }

    public void ShowGear(bool isShow)
    {
        gearParent.SetActive(isShow);
    }

    public void ShowDimmed(bool isShow)
    {
        _sprDimmed.gameObject.SetActive(isShow);
    }

    private IEnumerator PlayTextAnimatoin()
    {
        int     dotCount        = 0;
        bool    playforawrd     = true;

        // Removes any dots left from an earlier run so the count starts at zero.
        _lblLoading.text        = _lblLoading.text.Replace(".", string.Empty);

        while (true)
        {
            string prevText = _lblLoading.text;
            if (playforawrd)
            {
                _lblLoading.text = prevText + ".";
                ++dotCount;
            }
            else
            {
                // Drops the last character, which the forward steps added as a dot.
                _lblLoading.text = prevText.Substring(0, prevText.Length - 1);
                --dotCount;
            }

            // The dot count goes 1,2,3,4,5 and then 4,3,2,1,0 before turning again: a ten-step
            // cycle of 5 seconds at 0.5 s per step.
            if (dotCount >= 5)
            {
                dotCount = 5;
                playforawrd = false;
            }
            else if (dotCount <= 0)
            {
                dotCount = 0;
                playforawrd = true;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void StopAnimation()
    {
        // Stops both RotGear and the dot coroutine; disabling the tweens leaves the gears at their
        // current angle.
        StopAllCoroutines();
        _sprGearLeft.GetComponent<TweenRotation>().enabled = false;
        _sprGearRight.GetComponent<TweenRotation>().enabled = false;

        isPlayAnimation = false;
    }
}
