/*
 * Holds process-wide settings as static fields and fills the connection URLs at startup. Init runs
 * once. It resets the debug flags, then LoadConnectURL reads the "ConnectURL" text resource as a
 * JSON array and copies the three URLs of the entry whose "service" matches ConnectServer.
 * ForceFrameRate then applies or clears a frame-rate cap on the AFPSCounter singleton.
 * ConnectServer must be set before Init, because Init reads it.
 */
using UnityEngine;

public class GameSetting
{
    /// <summary>
    /// Its enum name, lowercased, is the key matched against each entry's "service" field. Change
    /// it before Init, or call LoadConnectURL again after changing it.
    /// </summary>
    public static ServerConnect ConnectServer = ServerConnect.Service_ZQ;
    /// <summary>
    /// These three URLs stay empty until LoadConnectURL finds a matching entry.
    /// </summary>
    public static string ConnectPatchURL = string.Empty;
    public static string ConnectUploadURL = string.Empty;
    public static string ConnectWebURL = string.Empty;
    public static CnChannelType apkChannelType;

    public static int ApkBuildNumber;
    public static int ApkBuildDate = 1512241448;

    /// <summary>
    /// Init sets this back to true, so a value assigned before Init does not survive.
    /// ForceFrameRate is private and called only from Init, so a change made after Init has no
    /// effect on the counter.
    /// </summary>
    public static bool IsForceFrameRate = true;

    public static bool IsFPS;
    public static bool IsTEST;
    public static bool IsEffectToolScene;

    public static bool IsDungeonTest;
    public static bool Battle_Auto;
    public static float Battle_Speed = 1f;

    public static bool Dungeon_Auto;
    public static float Dungeon_Speed = 1f;

    public static float Distance = 11f;
    public static float Vertical = 30f;
    public static MoveSyncType MoveSyncType;
    /// <summary>
    /// Guards Init so that a second call returns at once and neither reloads the URLs nor reapplies
    /// the frame rate.
    /// </summary>
    static bool isInit = false;
    public static void Init()
    {
        if(isInit == true)
        {
            return;
        }
        isInit = true;

        IsFPS = false;
        IsTEST = false;
        IsForceFrameRate = true;
        IsEffectToolScene = false;

        LoadConnectURL();
        ForceFrameRate();
    }
    /// <summary>
    /// Returns true when an entry matched. For ConnectServer Service_ZQ the key is "service_zq".
    /// The comparison is exact and case-sensitive, so the resource must store the service name in
    /// lowercase.
    /// </summary>
    public static bool LoadConnectURL()
    {
        // A missing resource logs an error and returns false, leaving the URL fields as they were.
        TextAsset txtAsset = Resources.Load("ConnectURL") as TextAsset;
        if(txtAsset == null) {
            TELSAVAN.LogError("Load Failed!!! = not found ConnectURL");
            return false;
        }

        bool isFind = false;
        string s = string.Empty;
        string strConnect = ConnectServer.ToString();
        strConnect = strConnect.ToLower();

        JSONObject jdata = new JSONObject(txtAsset.text);
        // The first matching entry wins; later entries with the same service are never read.
        for( int i=0; i<jdata.Count; i++ )
        {
            jdata[i].GetField(ref s, "service");
            if(strConnect == s)
            {
                jdata[i].GetField(ref ConnectPatchURL, "patch_url");
                jdata[i].GetField(ref ConnectUploadURL, "upload_url");
                jdata[i].GetField(ref ConnectWebURL, "web_url");
                isFind = true;
                TELSAVAN.LogWarning("ConnectPatchURL = " + ConnectPatchURL);
                TELSAVAN.LogWarning("ConnectUploadURL = " +ConnectUploadURL);
                TELSAVAN.LogWarning("ConnectWebURL = " +ConnectWebURL);
                break;
            }
        }
        if( !isFind )
        {
            TELSAVAN.LogError("not found Connect URL ");
        }

        return isFind;
    }

    static void ForceFrameRate()
    {
        // With no counter instance at Init time nothing is applied, and since Init runs only once
        // the cap is not retried.
        if(CodeStage.AdvancedFPSCounter.AFPSCounter.Instance == null)
        {
            return;
        }

        if(IsForceFrameRate == true)
        {
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForceFrameRate = true;
            // Caps the rate at 30 frames per second; the else branch turns forcing off and stores
            // -1.
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = 30;
        }
        else
        {
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForceFrameRate = false;
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = -1;
        }
    }
}
