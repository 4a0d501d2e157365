/*
 * A daily-reward notice that turns off the joystick while it is open and turns it back on when
 * destroyed. OK or the back key just closes it. The cancel button plays an ad when one is ready; a
 * finished view asks the server for the extra reward, grants it and shows a doubled-reward
 * message, and a skipped or failed view shows an error and closes.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class popDailyRewardConfirm : MonoBehaviour
{
    public UILabel _msg;
    public GameObject _dimmed;

    private int _day;
    private string _desc;

    /// <summary>
    /// Ad options whose result callback is OnViewAds, set in Awake.
    /// </summary>
    private ShowOptions _ShowOpt = new ShowOptions();

    private void Awake()
    {
        _ShowOpt.resultCallback = OnViewAds;
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnOK);
    }

    private void OnDestroy()
    {
        _ShowOpt = null;
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnOK);
    }

    void Close()
    {
        NGUITools.Destroy(gameObject);
    }

    public void SetData(int day, string text)
    {
        _day = day;
        _desc = text;

        // Disabled here and enabled again in OnDestroy, however the popup closes.
        PlayerControlManager.ActivateJoystick(false);
        // The day and description fill the localized template.
        _msg.text = LocalizeManager.Translate("_출석보상획득", day, text);
    }

    public void OnOK()
    {
        Close();
    }

    void OnViewAds(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            // Res_MonthReward runs when the server replies.
            ClientNet.webServer.REQ_MonthRewardMore(Res_MonthReward, true);
        }

        else if (result == ShowResult.Skipped)
        {
            popMsgBox.Pop("You skipped AD", "MT_OK", null);
            Close();
        }
        else
        {
            popMsgBox.Pop("Failed to play AD", "MT_OK", null);
            Close();
        }
    }

    public void Res_MonthReward(int rcode, JSONObject data)
    {
        // Closes whether or not the request succeeded; a nonzero rcode ends here with no message.
        OnOK();

        if (rcode != 0)
        {
            return;
        }

        //팝업을 띄우기전에 보상을 획득후 재화변경.
        UI_Utill.RecvReward(data, string.Empty);

        //팝업 출력.
        string msgText = LocalizeManager.Translate("double_daily_reward", _day, _desc);
        popMsgBox.Pop(msgText, "MT_OK", null);
    }

    public void OnCancel()
    {
        // If no ad is ready nothing happens and the popup stays open.
        if (Advertisement.IsReady())
        {
            Advertisement.Show(null, _ShowOpt);
        }
    }

    //-----------------------------------------------------------------------
    public static void Pop(int day, string desc)
    {
        GameObject obj = NGUIScene.AddChild("Prefabs/UI/etc/popDailyRewardConfirm", true);
        var popup = obj.GetComponent<popDailyRewardConfirm>();
        popup.SetData(day, desc);
    }
}
