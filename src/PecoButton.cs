/*
 * Links PecoNotifySystem and a PecoNotifyUI to one button: Awake subscribes to the system's notify
 * events and the UI's open and hide events, OnDestroy detaches the same handlers, clicks toggle
 * the UI, and the sibling PecoInputCheckTimer opens it in Advice mode when its idle count runs
 * out.
 */
using UnityEngine;

public class PecoButton : MonoBehaviour {

    public PecoNotifyUI pecoNotifyUI;


    private PecoNotifyInfo      _currentInfo;

    void Awake()
    {
        PecoNotifySystem.AddNotifyEvent += OnNotifyNewEvent;
        PecoNotifySystem.AllReadNotifyEvent += OnNotifyEmpty;

        pecoNotifyUI.On_OpenedEvent += OnOpendPecoUI;
        pecoNotifyUI.On_HidedEvent += OnHidedPecoUI;
        GetComponent<PecoInputCheckTimer>().eventTimeOver = OnTimerEnd;

        // Subscription happens before this check, so a notification already queued is still
        // recorded before CollectNotify runs.
        if (!PecoNotifySystem.IsEmpty())
        {
            this.OnNotifyNewEvent(PecoNotifySystem.GetFirst());
        }

        PecoNotifySystem.CollectNotify();
    }

    void OnEnable() { }

    void OnDestroy()
    {
        PecoNotifySystem.AddNotifyEvent -= OnNotifyNewEvent;
        PecoNotifySystem.AllReadNotifyEvent -= OnNotifyEmpty;

        pecoNotifyUI.On_OpenedEvent -= OnOpendPecoUI;
        pecoNotifyUI.On_HidedEvent -= OnHidedPecoUI;
    }

    public void OnClick_Show()
    {
        if (!pecoNotifyUI.gameObject.activeSelf)
        {
            pecoNotifyUI.Show();
        }
        else
        {
            pecoNotifyUI.OnClick_Close();
        }
    }

    public void OnNotifyNewEvent(PecoNotifyInfo info)
    {
        _currentInfo = info;
    }

    public void OnNotifyEmpty()
    {
    }

    public void OnTimerEnd()
    {
        pecoNotifyUI.Show(PecoNotifyUI.PecoMessageType.Advice);
    }

    private void OnHidedPecoUI()
    {
    }

    private void OnOpendPecoUI()
    {
    }
}
