using UnityEngine;
using System.Collections;

/// <summary>
/// 特效编辑工具场景
/// </summary>
public class EffectToolScene : Scene {
    public EffectToolScene() {
       
    }
    private void Awake()
    {
        // Opened by itself, as the effect test scene is: the server addresses are read first.
        GameSetting.Init();
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();
        ClientNet.InitNet();
        ResourceDB.TestDownload();
        StartCoroutine(WaitForAssetDownload());
    }
    IEnumerator WaitForAssetDownload()
    {
        while (true)
        {           
            if (ResourceDB.IsLoadedAssets)
            {
                InitScene();
                // Stop polling so InitScene runs only once.
                break;
            }

            // Yielding null resumes next frame, so the asset check runs once per frame until
            // loading finishes.
            yield return null;
        }
    }
    private void InitScene()
    {
       
    }
}
