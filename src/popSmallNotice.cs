/*
 * Shows one short notice at a time that fades out by itself. Pop reuses the live instance, resets
 * its text and alpha, and restarts the timer. Hide closes it early, and OnDestroy clears the
 * statics.
 */
using UnityEngine;

public class popSmallNotice : Panel
{
    public UILabel _msg;

    /// <summary>
    /// Shared single instance; isShow reports whether it exists.
    /// </summary>
    private static popSmallNotice _inst = null;
    private static TweenAlpha _tween = null;

    public override void Close()
    {
        NGUITools.Destroy(gameObject);
    }

    private void OnDestroy()
    {
        _inst = null;
        _tween = null;

        // Cancels the pending delayed call so it does not fire for a destroyed object.
        DelayedCall.removeDelayCall(this.gameObject);
    }

    public void SetData(string text, float popTime=2f)
    {
        StopAllCoroutines();

        _msg.text = text;

        // Removes the fade from an earlier Pop so it cannot close the renewed notice.
        if(_tween != null)
        {
            DestroyImmediate(_tween);
        }

        UIRect rect = GetComponentInChildren<UIRect>();
        if(null != rect)
        {
            rect.alpha = 1;                 // 다시 보여지게 되면 알파를 1로 초기화.
        }

        float tweenTime = 1.5f;

        // The 1.5 s fade starts popTime minus 1.5 s after this call, after 0.5 s with the default
        // popTime of 2.
        DelayedCall.delayCall(this.gameObject, popTime-tweenTime, ()=>
        {
            // 생성되는 순간에 싱글톤객체를 파괴
            if(this == null)
                return;

            // 사라지기
            _tween = UI_Tweener.TweenAlpha(gameObject, tweenTime, 1f, 0f, () =>
            {
                Close();
            });
        });
    }

    public static popSmallNotice Pop(string text, float popTime=2f)
    {
        if(_inst == null)
        {
            GameObject kWindow = NGUIScene.AddChild("Prefabs/UI/etc/popSmallNotice", true);
            _inst = kWindow.GetComponent<popSmallNotice>();
        }

        _inst.SetData(text, popTime);

        return _inst;
    }

    public static void Hide()
    {
        if(_inst != null)
            _inst.Close();
    }

    public static bool isShow()
    {
        return (_inst != null);
    }
}
