using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// nguiscene 클래스.
/// - NGUI UI 처리할때 사용.
/// </summary>
public class NGUIScene
{
    public static GameObject guiRoot;
    private static Camera guiCamera;
    
    private static Dictionary<string, Panel> guiPanels = new Dictionary<string, Panel>();
    private static Dictionary<string, UIAtlas> guiAtlas = new Dictionary<string, UIAtlas>();

    /// <summary>
    /// NGUI 리셋.
    /// </summary>
    public static void ResetNGUI()
    {
        guiAtlas.Clear();
        guiRoot = GameObject.Find("UI Root");
        if (guiRoot == null)
        {
            TELSAVAN.Log("ngui root not found!!!");
            return;
        }
        guiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
        if (guiCamera == null)
        {
            TELSAVAN.Log("ngui camera not found!!!");
            return;
        }

        LocalizeManager.PrefabTranslate(guiRoot);

        guiCamera.depth = 1;
        FindAllPanelInUIRoot();

        WaitPrgs.Init();

        TELSAVAN.Log("Reset NGUI ok!");
    }

    /// <summary>
    /// uiroot 안에 있는 패널 찾기.
    /// </summary>
    public static void FindAllPanelInUIRoot()
    {
        if (guiRoot == null) return;
        
        guiPanels.Clear();

        var listPanel = new List<Panel>();
        findAllPanel(guiRoot, listPanel);
        Panel[] panels = listPanel.ToArray();
        for (int i = 0; i < panels.Length; i++)
        {
            Type t = panels[i].GetType();
            if (!guiPanels.ContainsKey(t.Name))
            {
                guiPanels.Add(t.Name, panels[i]);
            }
        }
    }

    // recursive find all panel
    private static void findAllPanel(GameObject root, List<Panel> listPanel)
    {
        for (int i = 0; i < root.transform.childCount; i++)
        {
            GameObject child = root.transform.GetChild(i).gameObject;
            Panel panel = child.GetComponent<Panel>();
            if (panel)
            {
                listPanel.Add(panel);
            }
            findAllPanel(child, listPanel);
        }
    }

    /// <summary>
    /// ngui에 자식node를 추가(prefab으로)
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public static GameObject AddChild(GameObject prefab)
    {
        if (guiRoot == null)
        {
            // 예외처리
            guiRoot = GameObject.Find("UI Root");
        }

        GameObject ret = NGUITools.AddChild(guiRoot, prefab);
        ret.name = ret.name.Replace("(Clone)", string.Empty);

        FindAllPanelInUIRoot();

        LocalizeManager.PrefabTranslate(ret);

        return ret;
    }

    /// <summary>
    /// ngui에 자식node를 추가(prefabPath으로)
    /// </summary>
    /// <param name="prefabPath"></param>
    /// <returns></returns>
    public static GameObject AddChild(string prefabPath, bool initTransform = true)
    {
        if (guiRoot == null)
        {
            // 예외처리
            guiRoot = GameObject.Find("UI Root");
        }

        GameObject ret = null;

        if (initTransform)
        {
            GameObject prefab = (GameObject)Resources.Load(prefabPath, typeof(GameObject));
            if (prefab != null)
            {
                ret = NGUITools.AddChild(guiRoot, prefab);
            }
            else
            {
                TELSAVAN.LogError("prefab is null = " + prefabPath);
                return null;
            }
        }
        else
        {
            GameObject prefab = (GameObject)Resources.Load(prefabPath, typeof(GameObject));
            ret = UnityEngine.Object.Instantiate(prefab) as GameObject;

            if (ret != null && guiRoot != null)
            {
                Vector3 position = ret.transform.localPosition;
                Vector3 scale = ret.transform.localScale;
                Quaternion rotation = ret.transform.localRotation;

                Transform t = ret.transform;
                t.parent = guiRoot.transform;
                t.localPosition = position;
                t.localRotation = rotation;
                t.localScale = scale;

                ret.layer = guiRoot.layer;
            }
        }

        if (ret == null)    return null;

        ret.name = ret.name.Replace("(Clone)", string.Empty);

        FindAllPanelInUIRoot();

        LocalizeManager.PrefabTranslate(ret);

        return ret;
    }

    /// <summary>
    /// ngui에 자식node를 추가(prefabPath으로)
    /// </summary>
    /// <param name="prefabPath">prefabPath</param>
    /// <param name="parent">parent transform</param>
    /// <returns></returns>
    public static GameObject AddChild(string prefabPath, Transform parent)
    {
        GameObject prefab = (GameObject)Resources.Load(prefabPath, typeof(GameObject));
        if (prefab == null)
        {
            TELSAVAN.LogError(prefabPath + " Not Exist!!");
            return null;
        }

        GameObject ret = UnityEngine.Object.Instantiate(prefab) as GameObject;
        if (ret != null)
        {
            Vector3 position = ret.transform.localPosition;
            Vector3 scale = ret.transform.localScale;
            Quaternion rotation = ret.transform.localRotation;
            ret.transform.parent = parent;
            ret.transform.localPosition = position;
            ret.transform.localRotation = rotation;
            ret.transform.localScale = scale;
            ret.layer = LayerMask.NameToLayer("NGUI");
            ret.name = ret.name.Replace("(Clone)", string.Empty);
        }

        FindAllPanelInUIRoot();

        LocalizeManager.PrefabTranslate(ret);

        return ret;
    }

    public static void EnableGUI()
    {
        guiCamera.enabled = true;
    }

    public static void DisableGUI()
    {
        guiCamera.enabled = false;
    }

    public static void ShowGUI(bool show)
    {
        guiCamera.enabled = show;
    }

    public static bool IsTouchHoverNGUI(Vector3 touchPosition)
    {
        bool guiClick = false;
        LayerMask mask = (LayerMask)(1 << LayerMask.NameToLayer("NGUI"));
        RaycastHit hit;
        Camera nguiCamera = NGUIScene.GetCamera();

        Ray ray = nguiCamera.ScreenPointToRay(touchPosition);
        guiClick = Physics.Raycast(ray, out hit, float.MaxValue, mask);

        return guiClick;
    }

    public static bool IsUICameraEnabled
    {
        get 
        {
            if (guiCamera == null)
                return false;
    
            UICamera uiCamera = guiCamera.GetComponent<UICamera>();
            if (uiCamera == null)
                return false;

            return true;
        }
    }

#if (!ENABLE_FINGERGESTURE)
    public static void SubscribeEvent()
    {
        if (guiCamera == null) return;

        UICamera uiCamera = guiCamera.GetComponent<UICamera>();
        if (uiCamera == null)
        {
            TELSAVAN.Log("uiCamera is null!!!");
            return;
        }

        uiCamera.eventType = UICamera.EventType.UI_3D;
    }

    public static void UnsubscribeEvent()
    {
        if (guiCamera == null) return;

        UICamera uiCamera = guiCamera.GetComponent<UICamera>();
        if (uiCamera == null)
        {
            TELSAVAN.Log("uiCamera is null!!!");
            return;
        }

        uiCamera.eventType = UICamera.EventType.World_3D;
    }
#endif

    public static GameObject GetUIRoot()
    {
        return guiRoot;
    }

    public static Camera GetCamera()
    {
        return guiCamera;
    }

    /// <summary>
    /// find panel by name
    /// </summary>
    /// <param name="panelName"></param>
    /// <returns>panel, or null if not found</returns>
    public static Panel GetPanel(string panelName)
    {
        Panel panel = null;
        guiPanels.TryGetValue(panelName, out panel);

        if (panel == null)
        {
            TELSAVAN.Log("panel not found!!! - " + panelName);
        }
        return panel;
    }

    public static Panel GetPanel(Type t)
    {
        Panel panel = null;
        guiPanels.TryGetValue(t.Name, out panel);
        if (panel == null)
        {
            TELSAVAN.Log("panel not found!!!");
        }
        return panel;
    }

    /// <summary>
    /// NGUI atlas로드.
    /// </summary>
    /// <param name="atlasName"></param>
    /// <returns></returns>
    public static UIAtlas GetAtlas(string atlasName)
    {
        UIAtlas atlas = null;
        if (guiAtlas.ContainsKey(atlasName))
        {
            atlas = guiAtlas[atlasName];
        }
        else
        {
            atlas = Resources.Load("UIAtlas/" + atlasName, typeof(UIAtlas)) as UIAtlas;
            if (atlas != null)
            {
                guiAtlas.Add(atlasName, atlas);
            }
            else
            {
                TELSAVAN.Log("Atlas not found!!! = " + atlasName);
            }
        }

        return atlas;
    }
}
