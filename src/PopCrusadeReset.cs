/*
 * A popup for resetting the crusade. A successful reset request refreshes VIP info, and that
 * callback then updates this label, the scene's count and CrusadeManager's state.
 */
using UnityEngine;

public class PopCrusadeReset : Panel {
	private static PopCrusadeReset pop = null;
	public static PopCrusadeReset Create() {
		if(pop == null) {
			var newPop = NGUIScene.AddChild("Prefabs/Crusade/PopCrusadeReset", true);
			pop = newPop.GetComponent<PopCrusadeReset>();
		}

		pop.Open();

		return pop;
	}

	public UILabel _lblTryCount;
	
	void OnEnable() {
		SetTryCount();
	}

	public void OnClick_Close() {
		Close();
	}

	public void OnClick_Reset() {
		ClientNet.webServer.REQ_CrusadeReset((rcode, data) => {
			if(rcode == 0) {
				VIP_Manager.GetVipInfo(On_Reset, true, true); //리셋 후 리셋카운트가 리필되어 보임
				Close();
			}
		});
	}

	void On_Reset() {
		SetTryCount();
		CrusaderScene.SetTryCount();
		CrusadeManager.Reset();
	}

	void SetTryCount() {
		_lblTryCount.text = CrusadeManager.GetTodayCrusadeCountString();
	}
}
