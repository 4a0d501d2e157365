/*
 * Shows the loading screen between scenes. Start picks a tip: a TIP_GAMEINFO tip shows text with
 * an optional image prefab, any other type shows monster info, and no tip hides both. OnFadeIn
 * forces a collection and unloads unused assets, then loads AutoFade.AdditiveLevelName
 * asynchronously. While the load runs, one dot is added to the label each frame. Awake and
 * OnDestroy pair the back-key subscription and the _instance handle.
 */
using System;
using UnityEngine;
using System.Collections;

public class LoadingScene : Scene
{
    private AsyncOperation async;
    public GameObject uiRoot;
    public GameObject TipGameObj;
    public GameObject TipMonObj;
    public TipMonInfo tipMonInfo;
    public UILabel lblLoading;

    public static LoadingScene _instance;

    private GameObject m_camera;
    private GameObject uiroot;

    private void Awake()
    {
        _instance = this;

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ShowPopup_ExitGame, OnClick_Exit);
    }

    // Use this for initialization
    void Start()
    {
        AutoResolution.ResolutionView();
        LocalizeManager.PrefabTranslate(uiRoot);  // national text localization

        // Resets the control hide counter to zero at the start of every loading screen.
        PlayerControlManager._hideCount = 0;

        TipInfo tipInfo = GameTipData.GetTip();

        if (tipInfo != null)
        {
            if (tipInfo.Type == "TIP_GAMEINFO")
            {
                TipMonObj.SetActive(false);
                TipGameObj.SetActive(true);
                TipGameObj.GetComponentInChildren<UILabel>().text = tipInfo.Tip;

                // The image prefab is added under TipGameObj only for a non-null, non-empty image
                // name.
                if (tipInfo.Image != null && tipInfo.Image != string.Empty)
                {
                    string prefabPath = "Prefabs/Tip/" + tipInfo.Image;
                    NGUIScene.AddChild(prefabPath, TipGameObj.transform);
                }
            }
            else
            {
                TipGameObj.SetActive(false);
                TipMonObj.SetActive(true);

                // For non-game tips, the Tip string is used as the monster id.
                tipMonInfo.SetMonInfo(MonsterAllyData.GetData(tipInfo.Tip));
            }
        }
        else
        {
            TipMonObj.SetActive(false);
            TipGameObj.SetActive(false);
        }

        lblLoading.text = "Loading.";

        TELSAVAN.Log("@@@@ Loading Start!!!!");
    }

    public void OnFadeIn()
    {
        // Forces a generation 0 collection before unused assets are unloaded.
        GC.Collect(0, GCCollectionMode.Forced);
        Resources.UnloadUnusedAssets();

        StartCoroutine(AsyncLevelLoad());
    }

    private void OnDestroy()
    {
        _instance = null;

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ShowPopup_ExitGame, OnClick_Exit);
    }

    private void OnClick_Exit()
    { }

    /// <summary>
    /// Level Load
    /// </summary>
    IEnumerator AsyncLevelLoad()
    {
        if (uiRoot != null)
            uiRoot.name = "UI Root_";

        async = Application.LoadLevelAsync(AutoFade.AdditiveLevelName);

        TELSAVAN.Log("ASYNCPROGRESS START!!! = " + async.progress);

        int dp = 0;
        while (!async.isDone)
        {
            float p = async.progress * 100;

            int pRounded = Mathf.RoundToInt(p);

            dp = pRounded;
            // The dots track frames, not progress. After three frames the label reads
            // "Loading....".
            lblLoading.text += ".";

            yield return null;
        }
    }

    void On_SceneActivation()
    {
        ShowLoadedScene();

        // The loading object is destroyed only after the loaded scene's camera and UI are shown
        // again.
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Keeps the camera and UI root it deactivates, so ShowLoadedScene turns those same objects
    /// back on.
    /// </summary>
    void HideLoadedScene()
    {
        TELSAVAN.Log("@@@@ Hide LoadedScene");

        if (Camera.main != null)
        {
            m_camera = Camera.main.gameObject;
            m_camera.SetActive(false);
        }

        uiroot = GameObject.Find("UI Root");
        if (uiroot != null)
        {
            uiroot.SetActive(false);
        }

        PlayerControlManager.ActivateJoystick(false);
    }

    void ShowLoadedScene()
    {
        if (m_camera != null)
        {
            m_camera.SetActive(true);
        }

        if (uiroot != null)
        {
            uiroot.SetActive(true);
        }

        PlayerControlManager.ActivateJoystick(true);

        TELSAVAN.Log("@@@@ Show LoadedScene");
    }

}
