/// <summary>
/// A floor button: once its conditions are done the hero can press it, and pressing it sets off
/// its m_AutoFire objects at once, with no camera flight.
/// </summary>
public class ButtonTriggerObject : TriggerObject
{
    public bool CanHit()
    {
        return !IsDone && IsConditionDone();
    }

    public override void OnTrigger(bool immediate)
    {
        if (IsDone) return;
        base.OnTrigger(immediate);
        if (!IsDone) return;
        foreach (TriggerObject target in m_AutoFire)
        {
            if (target != null) target.OnTrigger(immediate);
        }
    }
}
