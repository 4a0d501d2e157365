/*
 * Keeps a name-keyed registry of loaded asset bundles and loads assets out of them on request.
 * Callers register a bundle with AddBundle, then fetch assets through GetAssetData or
 * GetPrefabInBundle. GetPrefabInBundle caches each prefab in the bundle's container so later calls
 * skip the load. Prefabs that come out of a bundle have their shaders rebound by name through
 * RefreshShader. The destroy and unload methods clear a container and set its dictionary entry to
 * null, so later lookups of that name find nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetBundleManager : MonoSingleton<AssetBundleManager>
{
    public static BundleControls bundleControls;

    public static int BundleNumber = 0;
    Dictionary<string, AssetBundleContainer> assetBundles = new Dictionary<string, AssetBundleContainer>();
    
    private void Start()
    {
        // Hides the manager's GameObject from the Hierarchy window.
        gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

    public void AddBundle(string bundleName, UnityEngine.AssetBundle assetBundle)
    {
        AssetBundleContainer bundle = new AssetBundleContainer();
        bundle.ThisAssetBundle = assetBundle;
        bundle.BundleName = bundleName;

        // Registering a name again replaces the earlier container in the dictionary rather than
        // adding a second entry.
        if (!assetBundles.ContainsKey(bundleName))
        {
            assetBundles.Add(bundleName, bundle);
        }
        else
        {
            assetBundles[bundleName] = bundle;
        }
    }

    public AssetBundleContainer GetAssetBundle(string bundleName)
    {
        AssetBundleContainer bundle = null;
        // Returns null both for names never added and for names whose entry was set to null by a
        // destroy call.
        assetBundles.TryGetValue(bundleName, out bundle);
        return bundle;
    }

    public void DestroyAssetBundle(string bundleName)
    {
        AssetBundleContainer bundle = null;
        assetBundles.TryGetValue(bundleName, out bundle);
        
        // bundle내의 Prefab - gameObject들을 모두 파괴한다.
        if (bundle != null)
        {
            foreach (KeyValuePair<string, GameObject> obj in bundle.BundleObjects)
            {
                if (obj.Value != null)
                {
                    TELSAVAN.Log("Obj.Value = " + obj.Key);
                }
            }

            bundle.BundleObjects.Clear();
            bundle.Unload(true);
            
            // The key stays in the dictionary with a null value, so AddBundle can later reuse the
            // name.
            assetBundles[bundleName] = null;
        }
    }

    public void DestroyAllBundles()
    {
        // Iterates over a copy because the loop assigns to assetBundles, and changing a dictionary
        // while enumerating it directly throws.
        foreach (KeyValuePair<string, AssetBundleContainer> pair in new List<KeyValuePair<string, AssetBundleContainer>>(assetBundles))
        {
            // Skips entries already emptied by an earlier destroy call.
            if (pair.Value == null)
            {
                continue;
            }

            foreach (KeyValuePair<string, GameObject> obj in pair.Value.BundleObjects)
            {
                GameObject.Destroy(obj.Value);
            }

            pair.Value.BundleObjects.Clear();
            pair.Value.Unload(true);
            
            assetBundles[pair.Key] = null;
        }
    }

    // 메모리에 올라온 Bundle Data를 제거한다.
    public void UnloadBundleData(string bundleName, bool option = true)
    {
        AssetBundleContainer bundle = GetAssetBundle(bundleName);

        if (bundle != null)
        {
            bundle.Unload(option);
        }
    }

    public Object GetAssetData(string assetName, string bundleName, System.Type type)
    {
        Object asset = null;
        AssetBundleContainer bundle = GetAssetBundle(bundleName);

        if (bundle != null)
        {
            // Drops everything from the first dot, so "Hero.prefab" becomes "Hero" before the
            // load.
            assetName = assetName.Split('.')[0];
            asset = bundle.ThisAssetBundle.Load(assetName, type);

            if (asset == null)
            {
                TELSAVAN.Log("load failed! asset : " + assetName);
            }
        }
        else
        {
            TELSAVAN.Log("not found assetBundle! : " + bundleName);
        }

        return asset;
    }
    
    public GameObject GetPrefabInBundle(string assetName, string bundleName)
    {
        GameObject gameObject = null;
        AssetBundleContainer bundle = GetAssetBundle(bundleName);

        if (bundle == null)
        {
            TELSAVAN.Log("AssetBundleContainer is Null!!!!");
            return null;
        }

        // 번들 내 Object 목록에서 발견되면 한번 로드한 에셋이기 때문에 바로 리턴한다.
        if ((gameObject = bundle.GetObject(assetName)) != null)
        {
            return gameObject;
        }

        // 번들에는 찾았지만 오브젝트에는 캐시되지 않은 경우 번들에서 로드 후 캐시한다.
        if (bundle != null)
        {
            // The first request for a name loads it from the bundle; on success it is renamed, its
            // shaders are refreshed and it is cached for later calls.
            gameObject = (GameObject)bundle.ThisAssetBundle.Load(assetName, typeof(GameObject));

            if (gameObject != null)
            {
                gameObject.name = assetName;
                RefreshShader(gameObject);

                bundle.AddObject(assetName, gameObject);
            }
            else
            {
                TELSAVAN.Log("load failed! gameObject : " + assetName);
            }
        }
        else
        {
            TELSAVAN.Log("not found assetBundle!");
        }

        return gameObject;
    }

    public static void RefreshShader(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        Renderer[] renderers1 = go.GetComponentsInChildren<Renderer>(true);

        // Includes inactive children, so renderers on disabled objects are also covered.
        for (int i = 0; i != renderers1.Length; ++i)
        {
            Material[] materials = renderers1[i].sharedMaterials;

            for (int j = 0; j < materials.Length; ++j)
            {
                if (materials[j] != null && materials[j].shader != null)
                {
                    string shaderName = materials[j].shader.name;
                    // Looks up a shader with the same name among those available at runtime and
                    // assigns it to the material; if none is found, the material keeps its current
                    // shader and the name is logged.
                    Shader shaderNew = Shader.Find(shaderName);

                    if (shaderNew != null)
                    {
                        renderers1[i].sharedMaterials[j].shader = shaderNew;
                    }
                    else
                    {
                        TELSAVAN.Log("shader not found!!! - " + shaderName);
                    }
                }
            }
        }
    }
}
