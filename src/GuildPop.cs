/*
 * Opens and runs the guild popup, which has three tabs: the player's own guild, the guild ranking
 * list and guild search. pop first loads guild data through GuildManager, then popInner creates
 * the prefab. The tab state is applied once Start runs, and each tab click switches which child
 * panel is active and has that panel load its data. Start also requests guild raid rewards when
 * the player is in a guild, and OnDestroy undoes Start's joystick and back-key changes.
 */
using UnityEngine;
using System.Collections.Generic;
using fastJSON;

public class GuildPop : MonoBehaviour {
	public UILabel _popupTitle;
	public UILabel _labelTitle;

	public MyGuild _myGuild;
	public GuildRank _guildRank;
	public GuildSearch _guildSearch;

	int _tabState = -1;

	public static void pop(string initslot = "") {

		// Without cached guild info, only the info refresh runs before the popup opens.
		if (GuildManager._myGuildInfo == null) {
			GuildManager.GuildInfoUpdate(() => {
				popInner(initslot);
			});
			return;
		}

		// Both callbacks share cnt, so the popup opens when the second of them finishes, in either
		// order: 2 → 1 → 0.
		int cnt = 2;

		GuildManager.GetGuildMemberList(() => {
			--cnt;
			if (cnt == 0) {
				popInner(initslot);
			}
		});

		GuildManager.GuildInfoUpdate(() => {
			--cnt;
			if (cnt == 0) {
				popInner(initslot);

			}
		});



	}

	private static System.Action<int, JSONObject> bkp;

	private static void popInner(string initslot) {
		var pop = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/GuildPop", true);
		var guildPop = pop.GetComponent<GuildPop>();

		// _tabState is still -1 here, so setData shows no tab. Start, which Unity runs later, sets
		// it to 0 and shows the own-guild tab. setSlot writes the static MyGuild.slotType before
		// that happens.
		guildPop.setData();
		guildPop.setSlot(initslot);

		if (TutorialManager.ms_State != TutorialState.Complete) {
			TutorialManager.StartTutorial(TutorialCondition.GuildEnter);
		}
	}

	public void SetMyGuild() {
		this._guildRank.gameObject.SetActive(false);
		this._guildSearch.gameObject.SetActive(false);
		this._myGuild.gameObject.SetActive(true);

		_myGuild.setData();
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
		MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
	}

	void SetGuildList() {
		GuildManager.request_list.Clear();

		_myGuild.HideAll();

		this._guildSearch.gameObject.SetActive(false);

		this._guildRank.gameObject.SetActive(true);

		_guildRank.setData();
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
	}

	void SetGuildSearch() {
		_myGuild.HideAll();

		this._guildRank.gameObject.SetActive(false);
		this._guildSearch.gameObject.SetActive(true);

		_guildSearch.setData();
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
	}

	void Start() {

		if (LobbyMain._btnEfftsList.Contains("Guild")) {
			LobbyMain._btnEfftsList.Remove("Guild");
		}

		AnalyticsManager.Get().SendView("GuildPop", string.Empty);


		// This subscription is released in OnDestroy, which also re-enables the joystick.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

		PlayerControlManager.ActivateJoystick(false);

		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);

		_tabState = 0;
		setData();

		if (GuildManager._myGuildInfo != null) {
			ClientNet.webServer.REQ_GuildRaidReward(delegate (int rcode, JSONObject data) {
				if (rcode != 0) {
					return;
				}

				// The reward popup appears only if the reply has a currency field or a non-empty
				// material list.
				if (data.HasField("crystal") || data.HasField("gold") || data.HasField("guild_coin") || data.HasField("guild_point")
					|| (data.HasField("material") && data["material"].Count > 0))
				{
					popItemGetList.pop(data, LocalizeManager.Translate("길드 레이드 보상을 받았습니다."));
					UI_Utill.RecvReward(data, string.Empty);
				}

				if (data.HasField("guild_raid_count")) {
					JSONObject guild_raid_count = data["guild_raid_count"];

					for (int i = 0; i < guild_raid_count.Count; i++) {
						string raid_id = guild_raid_count[i]["raid_id"].str;
						int count = (int)guild_raid_count[i]["count"].n;
						int max = (int)guild_raid_count[i]["max_count"].n;
						int reset_time = (int)guild_raid_count[i]["reward_reset_time"].n;

						if (guild_raid_count[i].HasField("damage")) {
							int damage = (int)guild_raid_count[i]["damage"].n;
						}
					}
				}
			});
		}

	}

	void OnDestroy() {
		PlayerControlManager.ActivateJoystick(true);

		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

		TemporaryPlayerMgr.ClearTmpChildPlayer();
	}

	public void OnClickMyGuild(GameObject btn) {
		UIToggle toggle = UI_Utill.GetComponentRecursively<UIToggle>(btn, false);
		AudioLive.PlayClip("U_tab", true);
		// The toggle also fires when it is unchecked, so value must be true. The _tabState check
		// avoids reloading the tab already shown. The other two tab handlers work the same way.
		if (toggle.value && _tabState != 0) {
			_tabState = 0;
			SetMyGuild();
		}
	}

	public void OnClickGuildList(GameObject btn) {
		UIToggle toggle = UI_Utill.GetComponentRecursively<UIToggle>(btn, false);
		AudioLive.PlayClip("U_tab", true);
		if (toggle.value && _tabState != 1) {
			_tabState = 1;
			SetGuildList();
		}
	}

	public void OnClickGuildSearch(GameObject btn) {
		UIToggle toggle = UI_Utill.GetComponentRecursively<UIToggle>(btn, false);
		AudioLive.PlayClip("U_tab", true);
		if (toggle.value && _tabState != 2) {
			_tabState = 2;
			SetGuildSearch();
		}
	}

	public void OnClickGuildCreate() {
		GuildManager.CreateGuild();
	}

	public void OnClickClose() {
		// With an NPCDialogBox in the scene, the popup closes behind a black fade and the box
		// returns to the lobby; otherwise the popup is destroyed at once.
		var box = UI_Utill.GetComponentFromRoot<NPCDialogBox>(false);
		if (box == null) {
			NGUITools.Destroy(this.gameObject);
		} else {
			AutoFade.StartFade(Color.black, () => { NGUITools.Destroy(this.gameObject); box.On_CloseToLobby(); });
		}
	}

	/// <summary>
	/// guildWasDeleted forces the own-guild tab and checks its toggle so the tab strip matches. A
	/// _tabState outside 0 to 2 shows nothing.
	/// </summary>
	public void setData(bool guildWasDeleted = false) {
		if (guildWasDeleted) {
			_tabState = 0;
			GameObject myGuildTab = UI_Utill.findGameObjectRecursively(this.gameObject, "checkMyGuild");
			UIToggle myGuildToggle = myGuildTab.GetComponent<UIToggle>();
			myGuildToggle.value = true;
		}

		if (_tabState == 0) {
			SetMyGuild();
		} else if (_tabState == 1) {
			SetGuildList();
		} else if (_tabState == 2) {
			SetGuildSearch();
		}
	}

	public void setSlot(string initSlot) {
		MyGuild.slotType = initSlot;
	}


}
