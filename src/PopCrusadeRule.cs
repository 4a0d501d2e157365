/*
 * A rule popup that Create reuses as a single instance and refreshes on every open. SetData starts
 * with a blank line, joins the localized texts cruRule1 through cruRule11 one per line, and then
 * scrolls back to the top.
 */
using UnityEngine;

public class PopCrusadeRule : Panel {
	private static PopCrusadeRule pop = null;
	public static PopCrusadeRule Create() {
		if(pop == null) {
			var newPop = NGUIScene.AddChild("Prefabs/Crusade/PopCrusadeRule", true);
			pop = newPop.GetComponent<PopCrusadeRule>();
		}

		pop.SetData();

		pop.Open();

		return pop;
	}

	public TELSAVANScrollView _scroll;
	public UILabel _lblDesc;

	public void OnClick_Close() {
		Close();
	}

	/// <summary>
	/// The text is rebuilt through Translate on each call, so it follows the current localization.
	/// </summary>
	public void SetData() {
		string desc = string.Empty;
		desc += "\n";
		desc += LocalizeManager.Translate("cruRule1") + "\n";
		desc += LocalizeManager.Translate("cruRule2") + "\n";
		desc += LocalizeManager.Translate("cruRule3") + "\n";
		desc += LocalizeManager.Translate("cruRule4") + "\n";
		desc += LocalizeManager.Translate("cruRule5") + "\n";
		desc += LocalizeManager.Translate("cruRule6") + "\n";
		desc += LocalizeManager.Translate("cruRule7") + "\n";
		desc += LocalizeManager.Translate("cruRule8") + "\n";
		desc += LocalizeManager.Translate("cruRule9") + "\n";
		desc += LocalizeManager.Translate("cruRule10") + "\n";
		desc += LocalizeManager.Translate("cruRule11") + "\n";

		_lblDesc.text = desc;
		
		_scroll.ToZeroPoint();
	}
}
