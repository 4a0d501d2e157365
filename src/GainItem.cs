using UnityEngine;

/// <summary>
/// One counter of the dungeon's gain list (gold, equipment, cores, materials). UpdateItem counts
/// the label up to the new total over a short time; SkipAnimation jumps to it.
/// </summary>
public class GainItem : MonoBehaviour
{
    public GainItemType type;
    public UILabel lblCount;

    [HideInInspector]
    public int count;

    TweenFunc tween;

    public void SetCount(int value)
    {
        SkipTween();
        count = value;
        lblCount.text = count.ToString();
    }

    public void UpdateItem(int add)
    {
        int from = count;
        SetCount(count + add);
        lblCount.text = from.ToString();
        tween = TweenFunc.Begin(gameObject, ShowValue, 0.5f, from, count);
    }

    void ShowValue(float value)
    {
        lblCount.text = Mathf.RoundToInt(value).ToString();
    }

    void SkipTween()
    {
        if (tween != null) tween.enabled = false;
        tween = null;
    }

    public void SkipAnimation()
    {
        SetCount(count);
    }
}
