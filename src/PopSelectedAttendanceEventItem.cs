/*
 * Shows the result of an attendance roulette spin: an icon inside a get or fail effect, a
 * description and, after a short delay, the buttons. ShowPopup creates the prefab, fades its panel
 * in and calls SetData. SetData picks the icon sprite and atlas from the reward type and starts
 * the ShowIcon coroutine. Closing through the back key or On_BtnClose asks the server for the
 * reward tied to the random string and destroys the popup only on success. The mega paths instead
 * tell PopAttendanceEvent to reset its items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// 해당아이템에 룰렛이 걸렸습니다! 팝업 이미지!
public class PopSelectedAttendanceEventItem : MonoBehaviour
{
	public UISprite Bg;
	public UISprite Icon;
	public UILabel descLabel;
	public UILabel megaDescLabel;
	public GameObject _btnRoot;
	public UIButton _btnRecv;
	public UIButton _btnMega;
	public UIButton _btnDimmed;

	string _randStr;

	bool _isMega;
	//===========================================================================
	public static void ShowPopup(DailyRewardInfo info, string randStr, bool isMega)
	{
		GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/PopSelectedAttendanceEventItem");

		UIPanel uiPanel = obj.GetComponent<UIPanel>();
		// Alpha starts at 0 so that TweenAlpha fades the panel in over 0.5 seconds.
		uiPanel.alpha = 0f;
		TweenAlpha.Begin(obj, 0.5f, 1);
		obj.GetComponent<PopSelectedAttendanceEventItem>().SetData(info, randStr, isMega);
	}

	//===========================================================================
	void Awake()
	{
		Bg.gameObject.SetActive(false);		
		Icon.gameObject.SetActive(false);
		_btnRoot.gameObject.SetActive(false);
		// The dimmed button stays disabled until ShowIcon enables it for a mega result. For any
		// other result, the button row stays hidden until ShowIcon shows it.
		_btnDimmed.enabled = false;
	}

	void Start()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	//===========================================================================
	public void SetData(DailyRewardInfo info, string randStr, bool isMega)
	{
		_isMega = isMega;		
		_randStr = randStr;

		string texture = string.Empty;
		string desc = string.Empty;

		string atlasName = "LobbyAtlas";	// 디폴트는 LobbyAtlas

		// A reward type not listed here leaves texture empty and the atlas at LobbyAtlas.
		switch (info.Reward.RewardType)
		{
			case "Gold":
				texture = "icon_gold2";
				break;
			case "Crystal":
				texture = "icon_cristal";
				break;
			case "Material":
				Icon.atlas = NGUIScene.GetAtlas("IconMaterial");
				atlasName = "IconMaterial";
				texture = MaterialData.GetData(info.Reward.Id).Icon;
				break;
			case "Friend":
				texture = "icon_friendship";
				break;
			case "GuildCoin":
				texture = "icon_guildcoin";
				atlasName = "Guild";
				break;
			case "ArenaPoint":
				texture = "icon_coin";
				atlasName = "Arena";
				break;
			case "CrusadePoint":
				texture = "icon_cru_coin";
				break;
			case "Stamina":
				texture = "icon_shop_stamina";
				atlasName = "pubAtlas";
				break;
			case "Fail":
				texture = "icon_oops";
				break;
		}

		// 실패일 경우 표기 하지 않음
		if (info.Reward.RewardType != "Fail")
		{
			desc = info.Desc;
			descLabel.text = string.Format(LocalizeManager.Translate("[[ffff00]{0}[-]] 획득하였습니다."), desc);

			// The megaDesc text is set only for a non-mega result, which matches ShowIcon showing
			// the button row only in that case.
			if (_isMega)
			{
				megaDescLabel.text = string.Empty;
			}
			else
			{
				megaDescLabel.text = string.Format(LocalizeManager.Translate("megaDesc"), desc);
			}
		}
		else
		{
			descLabel.text = string.Empty;
			megaDescLabel.text = string.Empty;
		}

		GameObject obj = null;
		if (info.Reward.RewardType == "Fail")
		{
			obj = Resources.Load("Prefabs/_Effects/Roulette_Fail", typeof(GameObject)) as GameObject;
		}
		else
		{
			obj = Resources.Load("Prefabs/_Effects/Roulette_Get", typeof(GameObject)) as GameObject;
		}

		obj = NGUITools.AddChild(gameObject, obj);
		obj.transform.localScale = new Vector3(200, 200, 0);

		// 창이 있을테니까..
		UI_Utill.setRenderQ(obj, 4700);

		// The sprite is hidden here and shown by ShowIcon 0.45 seconds later. If the effect has no
		// UISprite, ShowIcon gets null and skips that step.
		UISprite sprIcon = obj.GetComponentInChildren<UISprite>();
		if (sprIcon != null)
		{
			UI_Utill.setTexture(sprIcon, atlasName, texture);
			sprIcon.gameObject.SetActive(false);
		}

		StartCoroutine(ShowIcon(info, sprIcon, texture));
	}

	//=================================================
	IEnumerator ShowIcon(DailyRewardInfo info, UISprite spr, string texture)
	{
		yield return new WaitForSeconds(0.45f);
		if (spr != null)
		{
			spr.gameObject.SetActive(true);
		}

		if (_isMega)	// 메가 룰렛이면?
		{
			_btnDimmed.enabled = true;
		}
		else
		{
			// 메가 버튼은 하트가 없으면 비활성 시킵니다.
			if (PlayerHeros.RouletteCoin == 0)
			{
				UI_Utill.ButtonEnable(_btnMega, false);
			}

			_btnRoot.gameObject.SetActive(true);

			// 알파값 조정...
			UI_Tweener.TweenAlpha(_btnRoot.gameObject, 1, 0, 1, null);
		}
	}

	//===========================================================================
	// 나가기
	public void On_BtnJustClose()
	{
		if (_isMega)
		{
			PopAttendanceEvent baseWindow = UI_Utill.GetComponentFromRoot<PopAttendanceEvent>(false);
			baseWindow.InitItem(false);
		}
		Destroy(gameObject);
	}

	//===========================================================================
	// 나가기
	public void On_BtnClose()
	{
		// On a nonzero rcode the callback returns and the popup stays open, so the reward is
		// applied and the popup closed only once the server reports success.
		ClientNet.webServer.REQ_RouletteReward(_randStr, (rcode, data) =>
		{
			if (rcode != 0)
			{
				return;
			}

			// 보상
			PopAttendanceEvent baseWindow = UI_Utill.GetComponentFromRoot<PopAttendanceEvent>(false);
			baseWindow.ApplyGift(data);
			Destroy(gameObject);
		});
	}

	//===========================================================================
	// 메가 룰렛 선택
	public void On_BtnMegaRoulette()
	{
		// Unity defers Destroy to the end of the frame, so the lines after it still run.
		Destroy(gameObject);
		PopAttendanceEvent baseWindow = UI_Utill.GetComponentFromRoot<PopAttendanceEvent>(false);
		baseWindow.InitItem(true);
	}
}
