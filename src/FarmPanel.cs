/*
 * Opens the farm panel, building it from its prefab on first use and reusing the cached instance
 * later; Open runs on every call.
 */
using UnityEngine;

public class FarmPanel : Panel
{
	private static FarmPanel pnlFarm = null;
	
	public UIButton m_btnExpand;  // 확장버튼.
    public UIButton m_btnClose;   // 농사관리 버튼

    public static FarmPanel Create()
    {
        if (pnlFarm == null)
        {
            //FarmPanel 생성.
            var go = NGUIScene.AddChild("Prefabs/Farm/panelFarm");
            pnlFarm = go.GetComponent<FarmPanel>();
        }

        pnlFarm.Open();

        return pnlFarm;
    }
}
