/*
 * A stage preview popup that is created only after a successful search request for the crusade id,
 * with a new instance each time. InitData loads the rival team into CrusadeManager and shows the
 * rival's name and level, the stage number, and gold including any event bonus. It offers the
 * enter button unless the stage is cleared. Entering records the stage in CrusadeManager and opens
 * the party screen.
 */
using UnityEngine;

public class PopCrusadeStageInfo : Panel {
	public CrusadeStage m_cruStage;
	public CrusadeGroup m_rival;

	public UIButton _btnEnter;
	public UIButton _btnDisable;

	public UILabel _lblIdLv;
	public UILabel _lblStage;
	public UILabel _lblGold;

	public static void Create(CrusadeStage stage, int CrusadeId) {
		ClientNet.webServer.REQ_CrusadeSearch(CrusadeId, (rcode, data) => {
			if(rcode == 0) {
				var newPop = NGUIScene.AddChild("Prefabs/Crusade/PopCrusadeStageInfo", true);
				var pop = newPop.GetComponent<PopCrusadeStageInfo>();

				pop.InitData(stage, data);
				pop.Open();
			}
		});

	}

	public void InitData(CrusadeStage stage, JSONObject data) {
		EventManager.dispatchEvent("OnOpenPopCrusadeInfo");
		m_cruStage = stage;
		CrusadeManager.RivalData(data);
		m_rival.SetData(CrusadeManager.RivalBattleTeamInfo, 0);
		CrusadeManager.DeactivateRivalGroup();

		string nickname = CrusadeManager.RivalBattleTeamInfo.targetInfo.Name;
		int lv = CrusadeManager.RivalBattleTeamInfo.targetInfo.Lv;
		// The [ffff00] and [-] tags are NGUI color markup that draw the nickname in yellow.
		_lblIdLv.text = "[ffff00]" + nickname + "[-] Lv." + lv;

		_lblStage.text = m_cruStage.CrusadeId.ToString();

		var crusadeData = CrusadeData.GetData((int)m_cruStage.CrusadeId);
		int gold = crusadeData.Gold + CrusadeManager.GetGoldX2Event(crusadeData.Gold);
		_lblGold.text = gold.ToString("N0");
		if(m_cruStage.stageState == CrusadeStage.StageState.Clear) {
			_btnEnter.gameObject.SetActive(false);
			_btnDisable.gameObject.SetActive(true);
		} else {
			_btnEnter.gameObject.SetActive(true);
			_btnDisable.gameObject.SetActive(false);
		}

	}

	public void OnClick_Close() {
		Close();
	}

	public void OnClick_Enter() {
		Close();
		CrusadeManager.CruStage = m_cruStage;
		LobbyMain.instance.head_info.gameObject.SetActive(false);
		PopParty.OpenPartyInfo(true);

	}

}
