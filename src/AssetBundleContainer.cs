using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One loaded asset bundle with the prefabs already taken out of it, cached by asset name.
/// </summary>
public class AssetBundleContainer
{
    public string BundleName;
    public AssetBundle ThisAssetBundle;
    public Dictionary<string, GameObject> BundleObjects = new Dictionary<string, GameObject>();

    public void AddObject(string assetName, GameObject obj)
    {
        BundleObjects[assetName] = obj;
    }

    public GameObject GetObject(string assetName)
    {
        GameObject obj = null;
        BundleObjects.TryGetValue(assetName, out obj);
        return obj;
    }

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (ThisAssetBundle != null)
        {
            ThisAssetBundle.Unload(unloadAllLoadedObjects);
        }
    }
}
