/// <summary>
/// A guide sign: touching it shows its text (a text key, translated) for a moment. It never wears
/// out, and says nothing while a notice is already up.
/// </summary>
public class GuideTriggerObject : TriggerObject
{
    public string m_GuideText = string.Empty;

    public bool CanHit()
    {
        return IsConditionDone() && !popSmallNotice.isShow();
    }

    public override void OnTrigger(bool immediate)
    {
        if (immediate || !CanHit()) return;
        popSmallNotice.Pop(LocalizeManager.Translate(m_GuideText));
    }
}
