/*
 * Runs the two-slot monster compose popup. SetData checks an inventory monster and puts it in the
 * left slot, or in the right slot if the left is taken. Every frame, Update reads both slots and
 * moves compStep between Empty, OneEquip and CompReady, and the rate and cost labels refresh on
 * each change. A gold or crystal button checks funds and opens a confirm box. Its OK slides both
 * slots to the center, and the compose request goes out when the right slot's tween ends. A
 * success reply removes both source monsters, updates the currencies and plays a result effect,
 * which is handed OnRetryComp for a paid crystal retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopCompMonster : MonoBehaviour
{
	public enum CompStep
	{
		None,
		Empty,
		OneEquip,
		CompReady
	}

	/// <summary>
	/// Holds the rate and costs for one compose grade. The table constructor reads Price[0] as the
	/// gold cost and Price[1] as the crystal cost.
	/// </summary>
	public class CompInfo
	{
		public int Grade;

		public int SuccessRate;

		public int CompGold;

		public int CompCrystal;

		public CompInfo(ComposeMonsterInfo info)
		{
			this.Grade = info.Grade;
			this.SuccessRate = info.Rate;
			this.CompGold = info.Price[0].Value;
			this.CompCrystal = info.Price[1].Value;
		}

		public CompInfo(int grade, int rate, int gold, int crystal)
		{
			this.Grade = grade;
			this.SuccessRate = rate;
			this.CompGold = gold;
			this.CompCrystal = crystal;
		}
	}

	public UILabel _labelRate;

	public UILabel _labelCost;

	/// <summary>
	/// These are the label texts with "-" placeholders, shown while only one slot is filled.
	/// </summary>
	private string strLabelRate;

	private string strLabelCost;

	[HideInInspector]
	public int compGrade;

	[HideInInspector]
	public PopCompMonster.CompStep compStep;

	private List<PopCompMonster.CompInfo> compInfos = new List<PopCompMonster.CompInfo>();

	private PopCompMonster.CompInfo compInfo;

	private string compType = string.Empty;

	public GameObject _compSlotObj;

	public PopCompSlot _compSlot_l;

	public PopCompSlot _compSlot_r;

	public GameObject _compSlotEffect;

	private AllyMonster allyMon1;

	private CompEffect compEffect1;

	private AllyMonster allyMon2;

	private CompEffect compEffect2;

	private void Start()
	{
		UI_Tweener.TweenAlpha(base.gameObject, 0.7f, 0f, 1f, null);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, new Action(this.OnClickClose));
		this.strLabelRate = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", new object[]
		{
			"-"
		});
		this.strLabelCost = LocalizeManager.Translate("합성비용: [feb930]{0}[-]골드", new object[]
		{
			"-"
		});
		// compInfos is indexed by the result grade. Entries 0 and 1 are zero fillers, and entry g
		// comes from ComposeMonsterData grade g. Two grade-2 monsters read index 3. SetData
		// rejects grade 6 and up, so grade 5 reads the last entry, index 6.
		this.compInfos.Add(new PopCompMonster.CompInfo(0, 0, 0, 0));
		this.compInfos.Add(new PopCompMonster.CompInfo(0, 0, 0, 0));
		this.compInfos.Add(new PopCompMonster.CompInfo(ComposeMonsterData.GetData(2)));
		this.compInfos.Add(new PopCompMonster.CompInfo(ComposeMonsterData.GetData(3)));
		this.compInfos.Add(new PopCompMonster.CompInfo(ComposeMonsterData.GetData(4)));
		this.compInfos.Add(new PopCompMonster.CompInfo(ComposeMonsterData.GetData(5)));
		this.compInfos.Add(new PopCompMonster.CompInfo(ComposeMonsterData.GetData(6)));
		this.compGrade = 0;
		// None differs from every step that polling can produce. The CompStep0 call below
		// therefore does its work, setting Empty and resetting compGrade.
		this.compStep = PopCompMonster.CompStep.None;
		this.CompStep0();
	}

	private void OnDestroy()
	{
		// A new delegate for the same method and target compares equal to the one subscribed in
		// Start.
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, new Action(this.OnClickClose));
        CNPC.CameraSequence(CNPC.PCameraStep.Step2_r, null, true);
	}

	private void Update()
	{
		this.UpdateComp();
	}

	public void ResetComp()
	{
		this.compStep = PopCompMonster.CompStep.None;
		this.compGrade = 0;
		this._compSlot_l.Reset();
		this._compSlot_r.Reset();
		if (this._compSlotEffect != null)
		{
			UnityEngine.Object.Destroy(this._compSlotEffect);
			this._compSlotEffect = null;
		}
	}

	/// <summary>
	/// The step is derived only from slot occupancy: no filled slot gives step 0, both filled gives
	/// step 2, and exactly one filled gives step 1. Each step method returns early if it is already
	/// current, so its work runs once per change rather than every frame.
	/// </summary>
	private void UpdateComp()
	{
		if (!this._compSlot_l.IsCompMon() && !this._compSlot_r.IsCompMon())
		{
			this.CompStep0();
		}
		else if (this._compSlot_l.IsCompMon() && this._compSlot_r.IsCompMon())
		{
			this.CompStep2();
		}
		else
		{
			this.CompStep1();
		}
	}

	private void CompStep0()
	{
		if (this.compStep == PopCompMonster.CompStep.Empty)
		{
			return;
		}
		this.compStep = PopCompMonster.CompStep.Empty;
		// compGrade resets only when both slots are empty. A single remaining monster therefore
		// keeps restricting which grade can be added.
		this.compGrade = 0;
	}

	private void CompStep1()
	{
		if (this.compStep == PopCompMonster.CompStep.OneEquip)
		{
			return;
		}
		this.compStep = PopCompMonster.CompStep.OneEquip;
		this._compSlot_l.SetActiveEffect(false);
		this._compSlot_r.SetActiveEffect(false);
		this._labelRate.text = this.strLabelRate;
		this._labelCost.text = this.strLabelCost;
	}

	private void CompStep2()
	{
		if (this.compStep == PopCompMonster.CompStep.CompReady)
		{
			return;
		}
		this.compStep = PopCompMonster.CompStep.CompReady;
		this._compSlot_l.SetActiveEffect(true);
		this._compSlot_r.SetActiveEffect(true);
		// The rate and cost come from the entry one grade above the slotted monsters.
		this.compInfo = this.compInfos[this.compGrade + 1];
		this._labelRate.text = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", new object[]
		{
			this.GetCompRate()
		});
		this._labelCost.text = LocalizeManager.Translate("합성비용: [feb930]{0}[-]골드", new object[]
		{
			this.compInfo.CompGold
		});
	}

	public void SetData(InvenCharacter invenMon)
	{
		if (invenMon.isChecked())
		{
			popMsgBox.Pop(LocalizeManager.Translate("파티구성된 몬스터는 합성할 수 없습니다."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		if (!invenMon.isMaxLv())
		{
			popMsgBox.Pop(LocalizeManager.Translate("최대 레벨 몬스터만 합성 가능합니다."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		if (invenMon.getGrade() >= 6)
		{
			popMsgBox.Pop(LocalizeManager.Translate("현재 6성 이상은 합성할 수 없습니다."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		// A compGrade of 0 means no grade is locked yet. Otherwise the new monster must match the
		// locked grade.
		if (this.compGrade != 0 && this.compGrade != invenMon.getGrade())
		{
			popMsgBox.Pop(LocalizeManager.Translate("같은 등급끼리만 합성할 수 있습니다."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		// Picking a monster that is already in a slot empties that slot, so tapping it in the
		// inventory toggles it.
		if (this._compSlot_l.IsEqual(invenMon))
		{
			this._compSlot_l.Reset();
			return;
		}
		if (this._compSlot_r.IsEqual(invenMon))
		{
			this._compSlot_r.Reset();
			return;
		}
		if (this._compSlot_l.IsCompMon() && this._compSlot_r.IsCompMon())
		{
			popMsgBox.Pop(LocalizeManager.Translate("몬스터 합성이 활성화 되었습니다.\n교체를 원하시면 슬롯을 비워주세요."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		if (!this._compSlot_l.IsCompMon())
		{
			this._compSlot_l.SetData(invenMon);
		}
		else
		{
			this._compSlot_r.SetData(invenMon);
		}
		// Adding a monster locks the grade. The grade check above has already made sure it matches
		// any monster in the other slot.
		this.compGrade = invenMon.getGrade();
	}

	private int GetCompRate()
	{
		// The event multiplier applies only when it is above 1, and the result is capped at 100.
		// For example, a rate of 40 with a multiplier of 3 gives 120, which is shown as 100.
		int rate = 0;
		if (ComposeMonsterData.EventMultiple > 1)
		{
			rate = this.compInfo.SuccessRate * ComposeMonsterData.EventMultiple;
		}
		else
		{
			rate = this.compInfo.SuccessRate;
		}
		if (rate > 100)
		{
			rate = 100;
		}
		return rate;
	}

	private void ShowCompActiveEffect()
	{
		this._compSlotEffect = NGUIScene.AddChild("Prefabs/UI/etc/CompActiveEffect", true);
		this._compSlotEffect.transform.localPosition = new Vector3(-48f, 42f, 0f);
	}

	private void OnCompOK()
	{
		AllyMonster leftMonster = this._compSlot_l.GetAllyMonster();
		AllyMonster rightMonster = this._compSlot_r.GetAllyMonster();
		TELSAVAN.Log("[Compose] Start");
		TELSAVAN.Log("[Compose] Slot_L = " + leftMonster.Id + " - " + leftMonster.LV);
		TELSAVAN.Log("[Compose] Slot_R = " + rightMonster.Id + " - " + rightMonster.LV);
		// Both slots tween to local x 0 over 1.2 seconds. Only the right slot names an OnComplete,
		// and that slot's OnTweenComplete runs TweenCompEffectEnd, which sends the request.
		this._compSlot_l.gameObject.iMoveTo().Islocal(true).X(0f)
			.EaseType(iTween.EaseType.easeInOutExpo)
			.Time(1.2f)
			.Start();
		this._compSlot_r.gameObject.iMoveTo().Islocal(true).X(0f)
			.EaseType(iTween.EaseType.easeInOutExpo)
			.Time(1.2f)
			.OnComplete("OnTweenComplete")
			.Start();
		this._compSlot_r.OnTweenEffectEnd = new Action(this.TweenCompEffectEnd);
		CompEffect.FailRetry = false;
	}

	private void TweenCompEffectEnd()
	{
		// compType was set by whichever pay button opened the confirm box.
		ClientNet.webServer.REQ_AllyCompose(this.compType, this._compSlot_l.GetMonsterId(), this._compSlot_r.GetMonsterId(), new Action<int, JSONObject>(this.On_RecvCompose));
		this.ShowCompActiveEffect();
	}

	private void On_RecvCompose(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			base.StartCoroutine(this.ComposeOK(data));
		}
		else
		{
			TELSAVAN.LogError("[On_RecvCompose] rcode = " + rcode);
		}
	}

	private IEnumerator ComposeOK(JSONObject data)
	{
		// The wait indicator stays up until On_StartCompEffect hides it after the fade.
		WaitPrgs.show(true, false);
		// Source monsters are removed locally only after a success reply. The server's gold and
		// crystal totals overwrite the local values when they are present.
		PlayerAllyMonList.DelMon(this._compSlot_l.GetMonsterId());
		PlayerAllyMonList.DelMon(this._compSlot_r.GetMonsterId());
		if (data.HasField("gold"))
		{
			PlayerHeros.Gold = (int)data["gold"].n;
		}
		if (data.HasField("crystal"))
		{
			int crystal = (int)data["crystal"].n;
			PlayerHeros.Crystal = crystal;
		}
		GameObject compObj = NGUIScene.AddChild("Prefabs/UI/CompPrefab", true);
		this.compEffect1 = compObj.GetComponent<CompEffect>();
		// With no monster field, the effect is set up with false and a null monster.
		// On_EndCompEffect then adds nothing to the player's list.
		if (data.HasField("monster"))
		{
			this.allyMon1 = PlayerHeros.JsonToAllyMonster(data["monster"], null);
			this.compEffect1.setData(true, this.allyMon1, this.compInfo, new Action(this.OnRetryComp));
			this.compEffect1.gameObject.SetActive(false);
		}
		else
		{
			this.allyMon1 = null;
			this.compEffect1.setData(false, this.allyMon1, this.compInfo, new Action(this.OnRetryComp));
			this.compEffect1.gameObject.SetActive(false);
		}
		// After 0.7 seconds a fade starts, and its callback, On_StartCompEffect, shows the effect.
		yield return new WaitForSeconds(0.7f);
		AutoFade.StartFade(0f, 0.3f, 1f, new Color(39f, 32f, 17f), new Action(this.On_StartCompEffect));
		yield break;
	}

	public void OnRetryComp()
	{
		// The retry always shows 100% and charges the crystal price of the current compInfo,
		// checked against the current crystal balance.
		int successRate = 100;
		if (this.compInfo.CompCrystal <= PlayerHeros.Crystal)
		{
			popCompMsgBox popCompMsgBox = popCompMsgBox.Pop(null, null);
			popCompMsgBox._lblTitle.text = LocalizeManager.Translate("한번 더");
			popCompMsgBox._lblOkBtn.text = LocalizeManager.Translate("합성시작");
			popCompMsgBox._lblMsg1.text = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", new object[]
			{
				successRate
			});
			popCompMsgBox._lblPayType.text = LocalizeManager.Format("{0}:", "합성비용", new object[0]);
			popCompMsgBox._lblPayCount.text = this.compInfo.CompCrystal.ToString("N0");
			popCompMsgBox._sprPayIcon.spriteName = "icon_cristal";
			popCompMsgBox._lblMsg2.text = LocalizeManager.Translate("한번더합성 설명");
			popCompMsgBox._okFunc = delegate()
			{
				ClientNet.webServer.REQ_AllyRecompose(new Action<int, JSONObject>(this.On_RecvRecompose));
			};
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("합성에 필요한 크리스탈이 부족합니다."), popMsgBox.MT_OK, null, null, null);
		}
	}

	public void On_RecvRecompose(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			if (data.HasField("crystal"))
			{
				PlayerHeros.Crystal = (int)data["crystal"].n;
			}
			if (data.HasField("monster"))
			{
				GameObject compObj = NGUIScene.AddChild("Prefabs/UI/CompPrefab", true);
				this.compEffect2 = compObj.GetComponent<CompEffect>();
				this.allyMon2 = PlayerHeros.JsonToAllyMonster(data["monster"], null);
				this.compEffect2.setData(true, this.allyMon2, this.compInfo, null);
				this.compEffect2.gameObject.SetActive(false);
			}
			// This fade's callback swaps the first result for the retry result.
			AutoFade.StartFade(0f, 0.3f, 1f, new Color(39f, 32f, 17f), new Action(this.On_StartRetryCompEffect));
			WaitPrgs.show(true, false);
		}
		else
		{
			TELSAVAN.LogError("[On_RecvRecompose] rcode = " + rcode);
		}
	}

	private void On_StartCompEffect()
	{
		WaitPrgs.hide();
		base.gameObject.SetActive(false);
		LobbyMain lobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (lobbyMain != null)
		{
			lobbyMain.Close();
		}
		if (this._compSlotEffect != null)
		{
			UnityEngine.Object.Destroy(this._compSlotEffect);
			this._compSlotEffect = null;
		}
		this.compEffect1.ShowEffect(new Action<AllyMonster>(this.On_EndCompEffect));
	}

	private void On_StartRetryCompEffect()
	{
		// The first result's actor and effect are destroyed, so only the retry result is shown and
		// later added.
		WaitPrgs.hide();
		if (this.allyMon1 != null)
		{
			UnityEngine.Object.Destroy(this.allyMon1.Actor.gameObject);
		}
		if (this.compEffect2 != null)
		{
			UnityEngine.Object.Destroy(this.compEffect1.gameObject);
		}
		this.allyMon1 = null;
		this.compEffect1 = null;
		this.compEffect2.ShowEffect(new Action<AllyMonster>(this.On_EndCompEffect));
	}

	/// <summary>
	/// Receives the monster from the effect, which is null on failure. It reopens the lobby and the
	/// popup, clears the slots, and only then adds the monster to the player's list.
	/// </summary>
	private void On_EndCompEffect(AllyMonster allyMon)
	{
		LobbyMain lobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (lobbyMain != null)
		{
			lobbyMain.Open();
			lobbyMain.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);
		}
		base.gameObject.SetActive(true);
		this.ResetComp();
		if (allyMon != null)
		{
			PlayerAllyMonList.AddMon(allyMon);
		}
	}

	public void OnClickClose()
	{
		NPCDialogBox.eParam = string.Empty;
		this.ResetComp();
		// Closing moves the popup off-screen instead of deactivating it, so Update keeps polling
		// the now-empty slots.
		base.gameObject.transform.localPosition = new Vector3(-1280f, 0f, 0f);
	}

	public void OnBtnHelp()
	{
		Transform helpPanel = base.transform.Find("HelpPanel");
		if (helpPanel.gameObject.activeSelf)
		{
			helpPanel.gameObject.SetActive(false);
		}
		else
		{
			helpPanel.gameObject.SetActive(true);
		}
	}

	public void OnClick_GoldComp()
	{
		if (!this._compSlot_l.IsCompMon() || !this._compSlot_r.IsCompMon())
		{
			popMsgBox.Pop(LocalizeManager.Translate("합성에 필요한 몬스터가 필요합니다."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		this.compType = "Gold";
		// The affordability check uses the next grade's gold cost. The rate shown includes any
		// event multiplier.
		this.compInfo = this.compInfos[this.compGrade + 1];
		if (this.compInfo.CompGold <= PlayerHeros.Gold)
		{
			popCompMsgBox popCompMsgBox = popCompMsgBox.Pop(null, null);
			popCompMsgBox._lblTitle.text = LocalizeManager.Translate("합성");
			popCompMsgBox._lblOkBtn.text = LocalizeManager.Translate("합성시작");
			popCompMsgBox._lblMsg1.text = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", new object[]
			{
				this.GetCompRate()
			});
			popCompMsgBox._lblPayType.text = LocalizeManager.Format("{0}:", "합성비용", new object[0]);
			popCompMsgBox._lblPayCount.text = this.compInfo.CompGold.ToString("N0");
			popCompMsgBox._sprPayIcon.spriteName = "icon_gold";
			popCompMsgBox._lblMsg2.text = LocalizeManager.Translate("합성 설명");
			popCompMsgBox._okFunc = new Action(this.OnCompOK);
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("합성에 필요한 골드가 부족합니다."), popMsgBox.MT_OK, null, null, null);
		}
	}

	public void OnClick_CrystalComp()
	{
		if (!this._compSlot_l.IsCompMon() || !this._compSlot_r.IsCompMon())
		{
			popMsgBox.Pop(LocalizeManager.Translate("합성에 필요한 몬스터가 필요합니다."), popMsgBox.MT_OK, null, null, null);
			return;
		}
		this.compType = "Crystal";
		// The crystal path always shows 100%, unlike the table rate shown on the gold path.
		int successRate = 100;
		this.compInfo = this.compInfos[this.compGrade + 1];
		if (this.compInfo.CompCrystal <= PlayerHeros.Crystal)
		{
			popCompMsgBox popCompMsgBox = popCompMsgBox.Pop(null, null);
			popCompMsgBox._lblTitle.text = LocalizeManager.Translate("합성");
			popCompMsgBox._lblOkBtn.text = LocalizeManager.Translate("합성시작");
			popCompMsgBox._lblMsg1.text = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", new object[]
			{
				successRate
			});
			popCompMsgBox._lblPayType.text = LocalizeManager.Format("{0}:", "합성비용", new object[0]);
			popCompMsgBox._lblPayCount.text = this.compInfo.CompCrystal.ToString("N0");
			popCompMsgBox._sprPayIcon.spriteName = "icon_cristal";
			popCompMsgBox._lblMsg2.text = LocalizeManager.Translate("합성 설명");
			popCompMsgBox._okFunc = new Action(this.OnCompOK);
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("합성에 필요한 크리스탈이 부족합니다."), popMsgBox.MT_OK, null, null, null);
		}
	}
}
