/*
 * Login popup with ID, password and store fields, plus buttons for social sign-in. Pop fills the
 * fields from saved preferences. OnBtnLogin validates them, sets the account ID and type, saves
 * the inputs and hands over to the login scene's WebServerAuthConnect. The social buttons
 * initialise a platform instance and, on a zero result code, set the account from the platform
 * login ID before the same handover. Cancel and Join close the popup and either return to the
 * login buttons or open account creation.
 */
using UnityEngine;
using System.Collections;

public class PopIDAndPW : MonoBehaviour
{
    public UIInput inputID;
    public UIInput inputPW;
    public UIInput inputStore;

    [HideInInspector]
    public LoginScene loginScene;

    public static void Pop(LoginScene loginScene)
    {
        // Returns quietly when the prefab cannot be loaded, so no popup exists and no login scene
        // link is set.
        GameObject prefab = NGUIScene.AddChild("Prefabs/login/PopIDAndPW", true);
        if (prefab == null) return;

        PopIDAndPW ui = prefab.GetComponent<PopIDAndPW>();
        ui.loginScene = loginScene;

        // The saved values from the last successful OnBtnLogin refill the fields.
        ui.inputID.value = ExtendPlayerPrefs.GetStringUTF8("telsavan_id", string.Empty);
        ui.inputPW.value = ExtendPlayerPrefs.GetStringUTF8("telsavan_pw", string.Empty);
        ui.inputStore.value = "TELSAVANGames";
    }

    void Awake()
    {
        // The back key acts as Cancel for as long as the popup exists, and OnDestroy removes the
        // subscription.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnCancel);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnCancel);
    }

    public void OnBtnLogin()
    {
        // 아이디, 비번 웹서버 테스트
        if (CheckPWAndID())
        {
            UserAccount.AccountID = inputID.value;

            // The store text is compared in lowercase, so case does not matter, and any unmatched
            // text falls back to the same type as the first branch.
            if (inputStore.value.ToLower() == "a2xgames")
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.TELSAVANGames;
            }
            else if (inputStore.value.ToLower() == "nstore")
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.NSTORE;
                UserAccount.Password = UserAccount.AccountID.GetHashCode().ToString();
            }
            else if (inputStore.value.ToLower() == "google")  
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.Google;
                UserAccount.Password = UserAccount.AccountID.GetHashCode().ToString();
            }
            else if (inputStore.value.ToLower() == "facebook")  
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.Facebook;
                UserAccount.Password = UserAccount.AccountID.GetHashCode().ToString();
            }
            else
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.TELSAVANGames;
            }

            // 아이디, 비번 기억
            ExtendPlayerPrefs.SetStringUTF8("telsavan_id", inputID.value);
            ExtendPlayerPrefs.SetStringUTF8("telsavan_pw", inputPW.value);


            // Destroy takes effect at the end of the frame, so the call to the login scene below
            // still runs from this component.
            Destroy(gameObject);

            if (loginScene != null)
            {
                loginScene.WebServerAuthConnect(true);
            }
        }
        // 웹서버 테스트 끝
    }

    public void OnBtnNaver()
    {
        PlatformServiceInst.InitSocialInstance(PLATFORM_ACCOUNT_TYPE.NSTORE);
        PlatformServiceInst.GetSocial().ChannelLogin(
        (int rcode, object data) =>
        {
            // Only a zero result sets the account and continues the login; other results are
            // ignored here.
            if (rcode == 0)
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.NSTORE;
                string txtID = PlatformServiceInst.GetSocial().GetLoginID();
                UserAccount.AccountID = txtID;

                if (loginScene != null)
                {
                    loginScene.WebServerAuthConnect(true);
                }
            }
        }
        );
    }
    public void OnBtnFB()
    {
        StartCoroutine(FB_Login());
    }
    IEnumerator FB_Login()
    {
        WaitPrgs.show(true);

        PlatformServiceInst.InitSocialInstance(PLATFORM_ACCOUNT_TYPE.Facebook);

        // Polls the social instance once per frame until it reports itself initialised, with the
        // wait indicator still showing.
        while (true)
        {
            if (PlatformServiceInst.GetSocial().isInitialized())
                break;

            yield return null;
        }

        PlatformServiceInst.GetSocial().ChannelLogin(
        (int rcode, object data) =>
        {
            // The wait indicator is hidden for every result, and any nonzero code shows the
            // returned data, read as a string, in an OK box.
            WaitPrgs.hide();

            if (rcode == 0)
            {
                UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.Facebook;                
                string txtID = PlatformServiceInst.GetSocial().GetLoginID();
                UserAccount.AccountID = txtID;

                if (loginScene != null)
                {
                    loginScene.WebServerAuthConnect(true);
                }
            }
            else if (rcode == 1)
            {
                popMsgBox.Pop(data as string, popMsgBox.MT_OK, null);
            }
            else
            {
                popMsgBox.Pop(data as string, popMsgBox.MT_OK, null);
            }
        });
    }

    // 기본화면으로 돌아가기.
    public void OnBtnCancel()
    {
        Destroy(gameObject);
        // Showing the login buttons again returns the scene to its start screen.
        if (loginScene != null)
        {
            loginScene.ShowLoginBtn(true);
        }

    }

    public void OnBtnJoin()
    {
        Destroy(gameObject);
        
        // The same login scene is passed on so account creation can continue from it.
        PopCreateAccount.Pop(loginScene);
    }

    public void OnSubmitID()
    {
    }

    public void OnSubmitPW()
    {
    }
    bool CheckPWAndID()
    {
        string id = inputID.value;
        string pw = inputPW.value;

        // The ID is checked first, so with both fields empty only the ID prompt appears.
        if (string.IsNullOrEmpty(id))
        {
            popMsgBox.Pop(LocalizeManager.Translate("ID입력"), popMsgBox.MT_OK, null);
            return false;
        }
        else if (string.IsNullOrEmpty(pw))
        {
            popMsgBox.Pop(LocalizeManager.Translate("PW입력"), popMsgBox.MT_OK, null);
            return false;
        }
        return true;
    }
}
