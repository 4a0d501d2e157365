/*
 * Represents one node on the crusade map, which is either a battle stage or a reward chest, and
 * keeps its visuals matched to its type and state. Setting stageType or stageState stores the
 * value and then redraws through SetSpriteStage or SetSpriteChest. Clicks are routed by state and
 * type. Disabled chests and cleared chests show a reward preview, open chests request the reward
 * from the server, and other stages open a stage info popup.
 */
using UnityEngine;

public class CrusadeStage : MonoBehaviour {

	public UISprite _sprStage;
	public UISprite _sprOpen;
	public UISprite _sprClear;

	/// <summary>
	/// Stored as a float but cast to int for every request and data lookup, so any fractional part
	/// is dropped.
	/// </summary>
	public float CrusadeId;

	[HideInInspector]
	public StageType _stageType;
	[HideInInspector]
	public StageState _stageState;

	public CrusadeChestState chestState;

	public StageType stageType { 
		get{
			return _stageType;
		} 
		set{
			_stageType = value;

			switch(_stageType) {
			case CrusadeStage.StageType.Stage:
				SetSpriteStage();
				break;
			case CrusadeStage.StageType.chest:
				SetSpriteChest();
				break;
			}
		}
	}

	public StageState stageState { 
		get{
			return _stageState;
		} 
		set{
			_stageState = value;
			
			switch(_stageType) {
			case CrusadeStage.StageType.Stage:
				SetSpriteStage();
				break;
			case CrusadeStage.StageType.chest:
				SetSpriteChest();
				break;
			}
		}
	}

	
	private void SetSpriteStage() {
		string Postfix = string.Empty;

		_sprOpen.gameObject.SetActive(false);
		_sprClear.gameObject.SetActive(false);

		// Only Disable grays the base sprite. Open and Clear each show their own overlay, and any
		// other state leaves both overlays hidden.
		if(_stageState == StageState.Disable) {
			Postfix = "_gray";
		} else if(_stageState == StageState.Open) {
			_sprOpen.gameObject.SetActive(true);
		} else if(_stageState == StageState.Clear) {
			_sprClear.gameObject.SetActive(true);
		}

		_sprStage.spriteName = "cru_stage";

		if(Postfix == "_gray") {
			_sprStage.GrayScale(true);
		} else {
			_sprStage.GrayScale(false);
		}

	}

	void SetSpriteChest() {

		_sprOpen.gameObject.SetActive(false);
		_sprClear.gameObject.SetActive(false);
		
		if(_stageState == StageState.Disable) {
			chestState.Disable(this);
		} else if(_stageState == StageState.Open) {
			chestState.Enable(this);
		} else if(_stageState == StageState.Clear) {
			chestState.Clear(this);
		}
	}

	/// <summary>
	/// Type is assigned before state, and each setter redraws from both current fields, so the
	/// second redraw reflects the final pair.
	/// </summary>
	public void Init(float id, StageType type, StageState state, Vector3 pos) {
		CrusadeId = id;
		stageType = type;
		stageState = state;

		this.transform.localPosition = pos;
	}

	public void OnClick_Stage() {
		if(stageState == StageState.Disable) {

			if(stageType == StageType.chest) {
				PopCrusadeRewardInfo info = PopCrusadeRewardInfo.Create();
				info.InitData(CrusadeId);
			}

		} else if(stageType == StageType.chest) {

			if(stageState == StageState.Open) {
				ClientNet.webServer.REQ_CrusadeReward((int)CrusadeId, On_ChestReward);
			} else {
				PopCrusadeRewardInfo info = PopCrusadeRewardInfo.Create();
				info.InitData(CrusadeId);
			}
			
		} else {
			PopCrusadeStageInfo.Create(this, (int)CrusadeId);
		}
	}

	void On_ChestReward(int rcode, JSONObject data) {
		if(rcode == 0) {
			CrusadeManager.CruStage = this;
			CrusadeManager.Res_ChestReward(data);
			// The card selection popup opens only after the chest opening sequence calls back.
			chestState.Open(this, () => {
				TELSAVAN.LogWarning("On_RewardSeqEnd");
				CrusadeGachaCard info = CrusadeGachaCard.Create();
				info.InitData();
				info.On_EndSelectCard = (RewardCard selected) => {
					CrusadeManager.SelectedChestReward(selected.CardIndex);
					popItemGetList.popShowList(data, "reward", LocalizeManager.Translate("보상을 받았습니다."));
					UI_Utill.RecvReward(data, string.Empty);
					CrusadeMap.instance.SetOpenStage(true);
				};
			});
		}
	}

	public enum StageType {
		Stage,
		chest
	}

	public enum StageState {
		Disable,
		Open,
		Clear
	}

}
