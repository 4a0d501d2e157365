/*
 * Holds the level and free-slot toggles of the guild search conditions and turns their state into
 * the request string GuildSearch sends. setData finds the toggles by object name and labels them.
 * GetPacketStr reads them, so the arrays must be filled before it runs.
 */
using UnityEngine;

public class GuildSearchCondition : MonoBehaviour {
	public UIToggle[] _lvToggles = new UIToggle[6];
	public UIToggle[] _roomToggles = new UIToggle[2];

	void Start() {

	}

	void OnDestroy() {
	}

	public void setData() {
		GameObject gd;
		UILabel lbl;

		for (int i = 0; i < 6; i++) {
			gd = UI_Utill.findGameObjectRecursively(this.gameObject, "checkLv" + (i + 1));
			_lvToggles[i] = gd.GetComponent<UIToggle>();
			lbl = UI_Utill.GetComponentRecursively<UILabel>(gd, false);

			lbl.text = (i + 1) + " " + LocalizeManager.Translate("레벨");
			if (i == 5) {
				lbl.text = lbl.text + " " + LocalizeManager.Translate("이상");
			}
		}

		gd = UI_Utill.findGameObjectRecursively(this.gameObject, "checkRoom1");
		_roomToggles[0] = gd.GetComponent<UIToggle>();
		lbl = UI_Utill.GetComponentRecursively<UILabel>(gd, false);
		lbl.text = LocalizeManager.Translate("자리있는 길드만");

		gd = UI_Utill.findGameObjectRecursively(this.gameObject, "checkRoom2");
		_roomToggles[1] = gd.GetComponent<UIToggle>();
		lbl = UI_Utill.GetComponentRecursively<UILabel>(gd, false);
		lbl.text = LocalizeManager.Translate("모든 길드");

	}

	public string GetPacketStr() {
		JSONObject conditions = new JSONObject();
		conditions.AddField("conditions", true);

		// Only the first checked level counts, so the third toggle gives level 3. With no level
		// checked, no level field is sent.
		for (int i = 0; i < 6; i++) {
			if (_lvToggles[i].value) {
				conditions.AddField("level", i + 1);
				break;
			}
		}
		// people is true only when the first room toggle is checked.
		if (_roomToggles[0].value) {
			conditions.AddField("people", true);
		} else {
			conditions.AddField("people", false);
		}

		conditions.AddField("guild_name", string.Empty);

		var packetMain = new JSONObject();
		packetMain.AddField("data", conditions);

		return packetMain.ToString();
	}
}
