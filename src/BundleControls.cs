using System.Collections.Generic;

[System.Serializable]
public class BundleContent
{
    public string bundleName;
    public int version;
    public List<string> assetsInBundle;
    public bool patch;
    public Build build;

    public BundleContent()
    {
    }

    // bundleName : 번들명
    // bundleVersion : 버전번호
    // bundleAssets : 번들에 포함되어 있는 에셋명
    public BundleContent(string bundleName, int bundleVersion, List<string> bundleAssets, Build build)
    {
        this.bundleName = bundleName;
        this.version = bundleVersion;
        this.assetsInBundle = bundleAssets;
        this.patch = false;
        this.build = build;

        // 추가되는 번들은 버전에 상관없이 로드하기 위해 체크한다.
        if (build == Build.Add)
        {
            patch = true;
        }
    }

    // the kinds of build state
    public enum Build
    {
        None = 0,
        Add = 1,
        Delete = 2,
        Update = 3,
    }
}

/// <summary>
/// BundleManager 내부적으로 사용되는 번들버전 체크용 클래스
/// </summary>
public class BundleControls
{
    public int build;
    public bool resetControl;
    public bool cleanCache;
    public int resizeCache;
    public List<BundleContent> bundleContents = new List<BundleContent>();

    /// <summary>
    /// Linear search that returns the first entry with a matching name, or null if there is none.
    /// </summary>
    public BundleContent GetBundleContent(string bundleName)
    {
        for (int i = 0; i < bundleContents.Count; i++)
        {
            if (bundleContents[i].bundleName == bundleName)
            {
                return bundleContents[i];
            }
        }

        return null;
    }
}
