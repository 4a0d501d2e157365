/*
 * Shows a debug overlay with frame rate, memory and device readings from the AdvancedFPSCounter
 * singleton, refreshed every frame. It also has a control panel whose buttons set the counter's
 * forced frame rate. The panel is a single shared instance: Create builds it from a prefab on
 * first use and opens it on each call. Toggle switches the info view on and off through the static
 * isOpenGameInfo flag. The frame-rate buttons only change AFPSCounter settings; the panel's own
 * isForceRate flag feeds the VSync text on the label.
 */
using UnityEngine;

public class GameInfoPanel : Panel
{
    public GameObject pnlInfos;
    public GameObject pnlControl;

    public UILabel lbl_FpsCount;
    public UILabel lbl_MemoryInfo;
    public UILabel lbl_DeviceInfo;
    public UILabel lbl_ForceRate;

    /// <summary>
    /// Shared instance and its open state. Both persist across calls, so Toggle alternates between
    /// showing and hiding.
    /// </summary>
    private static GameInfoPanel pnlGameInfo = null;
    private static bool isOpenGameInfo = false;

    bool isForceRate = false;
    string forceRate = string.Empty;
    string vsync = string.Empty;

    public static GameInfoPanel Create()
    {
        // Built once. Later calls reuse the same instance and only reopen it, and the open flag is
        // reset only on first creation.
        if (pnlGameInfo == null)
        {
            GameObject panel = NGUIScene.AddChild("Prefabs/_Panels/panelGameInfo", true);
            pnlGameInfo = panel.GetComponent<GameInfoPanel>();
            isOpenGameInfo = false;
        }

        pnlGameInfo.Open();
        return pnlGameInfo;
    }

    public static void Toggle()
    {
        GameInfoPanel gamePanel = Create();

        if (isOpenGameInfo == false)
        {
            gamePanel.OpenInfo();
            isOpenGameInfo = true;
        }
        else
        {
            gamePanel.CloseInfo();
            isOpenGameInfo = false;
        }
    }

    /// <summary>
    /// Rebuilds every label each frame from the counter's latest values.
    /// </summary>
    void Update()
    {
        // FPS
        int avg = CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.lastAverageValue;

        lbl_FpsCount.text = "FPS: " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.lastValue + 
                            "  AVG: " + avg + 
                            "\nMIN: " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.lastMinimumValue +
                            "  MAX: " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.lastMaximumValue;

        // memory
        if(CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.PreciseValues)
        {
            lbl_MemoryInfo.text =   "Memory(Total):  " + (float)CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.lastTotalValue / 1048576f +
                                    "\nMemory(Alloc):  " + (float)CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.lastAllocatedValue / 1048576f +
                                    "\nMemory(Mono):  " + (float)CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.lastMonoValue / 1048576f;
        }
        else
        {
            lbl_MemoryInfo.text =   "Memory(Total):  " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.lastTotalValue +
                                    "\nMemory(Alloc):  " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.lastAllocatedValue +
                                    "\nMemory(Mono):  " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.lastMonoValue;
        }

        // device
        lbl_DeviceInfo.text = CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.deviceInfoCounter.lastValue;

        // force rate
        if (isForceRate)
        {
            vsync = "OFF";
        }
        else
        {
            vsync = "ON";
        }
        lbl_ForceRate.text = " VSync " + vsync + ",   " + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.lastValue + " fps";
    }

    public void OpenInfo()
    {
        pnlInfos.SetActive(true);
        pnlControl.SetActive(false);
    }

    /// <summary>
    /// Hides both the readings and the control panel, so reopening the info view starts with the
    /// controls closed.
    /// </summary>
    public void CloseInfo()
    {
        pnlInfos.SetActive(false);
        pnlControl.SetActive(false);
    }

    public void OnClick_OpenControl()
    {
        pnlControl.SetActive(true);
    }

    public void OnClick_CloseControl()
    {
        pnlControl.SetActive(false);
    }

    /// <summary>
    /// Toggles whether the counter enforces ForcedFrameRate; the rate buttons below only pick the
    /// value.
    /// </summary>
    public void OnClick_BtnForceRate()
    {
        isForceRate = !isForceRate;
        CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForceFrameRate = isForceRate;
    }

    public void OnClick_BtnDefault()
    {
        // -1 is the value the default button sets, as opposed to the fixed 15, 20, 25 and 30
        // rates.
        CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = -1;
    }

    public void OnClick_BtnFps15()
    {
        CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = 15;
    }

    public void OnClick_BtnFps20()
    {
        CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = 20;
    }

    public void OnClick_BtnFps25()
    {
        CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = 25;
    }

    public void OnClick_BtnFps30()
    {
        CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.ForcedFrameRate = 30;
    }


    public void OnClick_ChangeShaderTreeAlpha()
    {
        TELSAVAN.Log("OnClick_ChangeShaderTreeAlpha");
    }
    /// <summary>
    /// Walks every renderer under the object named "Lobby", inactive ones included, and logs each
    /// material's shader name. For shaders whose name contains "2side", it assigns
    /// "Transparent/Diffuse" if Shader.Find locates it, and otherwise logs that it was not found.
    /// </summary>
    void ChangeShaderTreeAlpha() {
        
        GameObject lobbyObj = GameObject.Find("Lobby");
        Renderer[] allRenderers = lobbyObj.GetComponentsInChildren<Renderer>(true);
       
        for(int i=0 ; i<allRenderers.Length ; ++i){
            Material[] mats = allRenderers[i].sharedMaterials;
            for(int j=0 ; j<mats.Length ; ++j ) {
                // Empty material slots and materials without a shader are skipped.
                if(mats[j] != null && mats[j].shader != null) {

                    TELSAVAN.Log("  = " + mats[j].shader.name);

                    if(mats[j].shader.name.Contains("2side")) {
                        string shaderName = mats[j].shader.name;
                        Shader diffuseTransShader = Shader.Find("Transparent/Diffuse");
                        if(diffuseTransShader != null) {

                            TELSAVAN.Log("change shader!!! - " + shaderName );
                            allRenderers[i].sharedMaterials[j].shader = diffuseTransShader;

                        } else {

                            TELSAVAN.Log("shader not found!!! - " + shaderName );

                        }
                    }

                }
            }
        }
    }

}
