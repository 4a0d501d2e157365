/*
 * Keeps one persistent MonoBehaviour that implements SocialAuthInterface over the FB calls.
 * InitInstance creates it and Release tears it down. Init stores two caller callbacks and passes
 * its own handlers to FB.Init, which log and then forward to them. ChannelLogin reuses an account
 * cached in ExtendPlayerPrefs and calls FB.Login only when that cache or FB.AccessToken is
 * missing. Either path sets user_id, which GetLoginID returns. Results go to an Action<int,
 * object> whose code is 0 for success, 1 for cancel and 2 for error.
 */
using System;
using UnityEngine;

public class SocialAuth_FB : MonoBehaviour, SocialAuthInterface
{
    /// <summary>
    /// Set only by ChannelLogin, from the cached account_id or from the login result's user_id, and
    /// null until then.
    /// </summary>
    string user_id;
    Action _onInitComplete;
    Action _onHideUnity;

    #region Instanse
    /// <summary>
    /// Because _instance is static and the GameObject is kept across scene loads, one object serves
    /// every caller until Release clears the field.
    /// </summary>
    static SocialAuthInterface _instance = null;
    public static SocialAuthInterface InitInstance()
    {
        if (_instance == null)
        {
            GameObject obj = new GameObject("SocialAuth_FB");
            DontDestroyOnLoad(obj);
            _instance = obj.AddComponent<SocialAuth_FB>();
        }

        return _instance;
    }
    #endregion

    public void Init(Action onInitComplete = null, Action onHideUnity = null)
    {
        // The callbacks are stored before FB.Init so they are in place when OnInitComplete or
        // OnHideUnity runs. A later Init call replaces them.
        _onInitComplete = onInitComplete;
        _onHideUnity = onHideUnity;
        FB.Init(OnInitComplete, OnHideUnity, null);
        TELSAVAN.Log("Facebook initialized");
    }

    public bool isInitialized()
    {
        return FB.IsInitialized;
    }

    private void OnInitComplete()
    {
        TELSAVAN.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);

        if (_onInitComplete != null)
            _onInitComplete();
    }

    /// <summary>
    /// isGameShown is only logged, because the stored callback takes no argument.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        TELSAVAN.Log("Is game showing? " + isGameShown);

        if (_onHideUnity != null)
            _onHideUnity();
    }

    public string GetLoginID()
    {
        return user_id;
    }

    public void ChannelExitGame(Action<int, object> onResult)
    {
        if (onResult != null)
            onResult(0, null);
    }

    public void ChannelLogout(Action<int, object> onResult)
    {
        FB.Logout();

        if (onResult != null)
            onResult(0, null);
    }

    //0: 성공  1. 취소  그 외 에러
    public void ChannelLogin(Action<int, object> onResult)
    {
        string accountType = ExtendPlayerPrefs.GetString("account_type", string.Empty);
        string accountID = ExtendPlayerPrefs.GetStringUTF8("account_id", string.Empty);
        TELSAVAN.Log("accountType : " + accountType);
        TELSAVAN.Log("accountID : " + accountID);
        TELSAVAN.Log("AccessToken : " + (string.IsNullOrEmpty(FB.AccessToken) ? "none" : "present"));
        // All three checks must pass. For example, a saved type of "Facebook" and a saved id with
        // an empty FB.AccessToken still falls through to FB.Login.
        if (accountType == "Facebook" && !string.IsNullOrEmpty(accountID) && !string.IsNullOrEmpty(FB.AccessToken))
        {
            user_id = accountID;
            onResult(0, "Login was successful!");
        }
        else
        {
            // In the callback, a result with an Error reports 2, and FB.IsLoggedIn being false
            // afterwards reports 1. Otherwise user_id is read from the JSON in Result.Text and 0
            // is reported.
            FB.Login("public_profile,email,user_friends", delegate (FBResult result)
            {
                FBResult Result = null;
                if (result != null)
                    Result = result;

                if (Result != null && Result.Error != null)
                {
                    onResult(2, "Error Response:\n" + Result.Error);
                }
                else if (!FB.IsLoggedIn)
                {
                    if (Result.Text != null)
                    {
                        TELSAVAN.Log("FB.LoginCallback : " + Result.Text);
                    }
                    onResult(1, "Login canceled by Player");
                }
                else
                {
                    TELSAVAN.Log("FB.LoginCallback : received");
                    fastJSON.JsonData res_data = fastJSON.JSON.Parse(Result.Text) as fastJSON.JsonData;
                    bool logged_in = res_data.GetBool("is_logged_in");
                    user_id = res_data.GetString("user_id");
                    string fb_accesstoken = res_data.GetString("access_token");
                    string expire_date = res_data.GetString("access_token_expires_at");
                    onResult(0, "Login was successful!");
                }
            });
        }
    }

    public void Release()
    {
        GameObject obj = gameObject;
        Destroy(obj);
        // Clearing the static field lets the next InitInstance build a fresh object instead of
        // returning the destroyed one.
        _instance = null;
    }
}
