/*
 * Guild raid popup that shows a raid's server state and either enters or opens the raid. pop
 * fetches the raid info first and builds the popup only on a zero result code. setData
 * deserializes the reply and fills in the boss art, guild damage and rank, rewards and boss
 * progress, using an open or a closed layout. An open raid also starts a countdown listener, which
 * OnDestroy removes by tag. Opening a raid ends by calling setData again with fresh data.
 */
using System;
using UnityEngine;

public class recvRaidnfo {
    public string guild_id;
    public int damage;
    public int guild_rank;
    public string raid_id;
    public bool is_open;
    public string reset_time;
}

public class recvBossInfo {
    public int Hp;
    public int re_hp;
    public string reset_time;
}

public class recvGuildRaidInfo {
    public recvRaidnfo guild_info;
    public recvBossInfo boss_info;
}

public class PopRaid : MonoBehaviour {
    public RaidRewardUnit[] _rewards = new RaidRewardUnit[3];
    public UILabel _ourDmg;
    public UILabel _ourRank;
    public UILabel _lblRankObtained;
    public UISprite _sprRank;
    public UISprite _sprChar;
    public UILabel _lblName;
    public UILabel _lblDesc;
    public UILabel _lblTryCount;
    public UILabel _lblInitTime;
    public UISlider _prgsBar;
    public UILabel _lblPrgs;
    public UIButton _btnGo;

    recvGuildRaidInfo _recvInfo;
	int _nTryCount;
	int _nTryMaxCount;

    bool _isCleared;

    public static void pop(string id, int nTryCount, int nTryMaxCount, bool isCleared) {
        ClientNet.webServer.REQ_GuildRaidInfo(id, (rcode, data) => {
            // A nonzero result code creates nothing and gives the caller no signal.
            if ( rcode != 0 ) return;

            GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopRaid");
            PopRaid pop = obj.GetComponent<PopRaid>();
		    pop.setData(id, data, nTryCount, nTryMaxCount, isCleared);
        });
    }

	void Start() {
	}

	void OnDestroy() {
        EventManager.removeEventListenerByTag("SecTimer", this);
	}
	
	void setData(string id, JSONObject data, int nTryCount, 
		int nTryMaxCount, bool isCleared ) {
        _isCleared = isCleared;
        _recvInfo = JSONSerializer.Deserialize<recvGuildRaidInfo>(data.ToString());

		GuildRaidInfo GuildRaidInfo = GuildRaidInfoData.GetData(id);
		UI_Utill.setTexture(_sprChar, string.Empty, "raid_info_mon" + GuildRaidInfo.Boss.IconPostFix, true);
		
		_ourDmg.text = _recvInfo.guild_info.damage.ToString();
		_ourRank.text = _recvInfo.guild_info.guild_rank.ToString();

		_lblName.text = GuildRaidInfo.Name;
		_lblDesc.text = GuildRaidInfo.Desc.ToString();

		_nTryCount = nTryCount;
		_nTryMaxCount = nTryMaxCount;

		//오픈 시 랭크 보상 표시 안함
		_lblRankObtained.gameObject.SetActive( false );
		_sprRank.gameObject.SetActive( false );

		if ( _recvInfo.guild_info.is_open == true ) {
			var label = UI_Utill.GetComponentRecursively<UILabel>(_btnGo.gameObject);
			label.text = LocalizeManager.Translate("도전");

			SetRemainTime(_recvInfo.guild_info.reset_time);

			//시도 횟수 표시
            if ( nTryCount == 0 )  _lblTryCount.text 
                = LocalizeManager.Format("{0} : {1}", "도전기회", LocalizeManager.Translate("모두소진"));
            else _lblTryCount.text 
                = LocalizeManager.Format("{0} : {1}/{2}", "도전기회", nTryCount, nTryMaxCount);

			// Rewards are walked from the end of the shared list. Only Damage entries whose Id
			// contains this raid id are kept, and they fill slots 0, 1 and 2 in that order. The
			// first entry whose Rank.Min the guild damage reaches picks the medal by its slot;
			// later entries are skipped because the label is active by then. Example: minimums
			// listed as 1000, 5000, 10000 fill the slots with 10000, 5000, 1000, and damage 6000
			// matches 5000 in slot 1, giving medal 2.
			int nSlotIndx = 0;
			for ( int j = ( GuildRaidRewardInfoData.GuildRaidRewardInfoList.Count-1 ) ; j >= 0 ; j-- ) {
				GuildRaidRewardInfo RewardInfo = GuildRaidRewardInfoData.GuildRaidRewardInfoList[j];
				//던전 만큼 만든다
				if ( RewardInfo.Id.Contains( id ) == true ) {
					//데미지 보상만
					if ( RewardInfo.Type != "Damage" )continue;

					_rewards[nSlotIndx].SetData( RewardInfo );

					//보상 중 최대 랭크 넘으면 스킵
					//보상 순으로 정렬되어 있기때문
					if ( _lblRankObtained.gameObject.activeSelf == false && 
						RewardInfo.Rank.Min <= _recvInfo.guild_info.damage ) {
						_lblRankObtained.gameObject.SetActive( true );
						_sprRank.gameObject.SetActive( true );

						if ( nSlotIndx == 0 ) UI_Utill.setTexture( _sprRank, string.Empty, "guildraid_medal1", true );
						else if ( nSlotIndx == 1 ) UI_Utill.setTexture( _sprRank, string.Empty, "guildraid_medal2", true );
						else if ( nSlotIndx == 2 ) UI_Utill.setTexture( _sprRank, string.Empty, "guildraid_medal3", true );
					}

					nSlotIndx++;
				}
			}
		}
		else {
			var label = UI_Utill.GetComponentRecursively<UILabel>(_btnGo.gameObject);
			label.text = LocalizeManager.Translate("열기");

			// A closed raid shows no countdown. The try-count label is reused for the required
			// guild points and turns red when the guild has fewer points than that.
			_lblInitTime.text = string.Empty;
			_lblTryCount.text = string.Empty;

			//필요 길드 포인트
			_lblTryCount.text = LocalizeManager.Translate("필요 길드 포인트 : {0}", GuildRaidInfo.ReqGuildPoint );

			//필요 길드 포인트 있는지 없으면 빨강 색으로 표시.
			if( GuildRaidInfo.ReqGuildPoint > GuildManager._myGuildInfo.point ) _lblTryCount.color = Color.red;

			// Same reward walk as above, without the medal.
			int nSlotIndx = 0;
			for ( int j = ( GuildRaidRewardInfoData.GuildRaidRewardInfoList.Count-1 ) ; j >= 0 ; j-- ) {
				GuildRaidRewardInfo RewardInfo = GuildRaidRewardInfoData.GuildRaidRewardInfoList[j];
				//던전 만큼 만든다
				if ( RewardInfo.Id.Contains( id ) == true ) {
					//데미지 보상만
					if ( RewardInfo.Type != "Damage" )continue;

					_rewards[nSlotIndx].SetData( RewardInfo );
					nSlotIndx++;
				}
			}
		}

		// Progress is (Hp - re_hp) / Hp, clamped to 0–1. Example: Hp 1000 and re_hp 250 give 0.75,
		// shown as 75%.
		float nPercent = ( ( float ) ( _recvInfo.boss_info.Hp - _recvInfo.boss_info.re_hp ) / ( float ) _recvInfo.boss_info.Hp );
		if ( nPercent < 0 ) nPercent = 0;
		if ( nPercent > 1 ) nPercent = 1;

		_prgsBar.value = nPercent;
		if ( _lblPrgs != null ) _lblPrgs.text = ( ( int ) ( nPercent * 100 ) ).ToString() + "%";

		if(isCleared)
	        UI_Utill.ButtonEnable(_btnGo.gameObject, false);
	}

	void SetRemainTime( string reset_time ) {
		// reset_time must be a numeric timestamp string, because int.Parse throws otherwise. Its
		// gap to the local clock gives the starting seconds.
		DateTime serverTime = Utils.TimeStampToDate( int.Parse( reset_time ) );
		DateTime nowTime = DateTime.Now;

		TimeSpan remainTime = serverTime.Subtract( nowTime );
		double remainSec = remainTime.TotalSeconds;

		SetRemainTimeText( remainSec );

		// Each SecTimer event subtracts its payload from the remaining seconds. At zero the
		// listener removes itself and the label stays at zero. Tagging the listener with this lets
		// OnDestroy remove it if the popup closes first.
		EventManager.addEventListener("SecTimer", (e) => {
			remainSec -= ( int ) e._data;
			if ( remainSec <= 0 ) {
				remainSec = 0;
				EventManager.removeEventListener(e);
			}
			SetRemainTimeText( remainSec );
		}, this);
	}

	void SetRemainTimeText( double nSec ) {
		// The first three entries of the split time fill the day, hour and minute slots, inside a
		// red NGUI color tag.
		int[] arrTime = UI_Utill.SecToTimeDim(nSec, true);

		_lblInitTime.text = LocalizeManager.Translate("초기화 시간");
		_lblInitTime.text += " : [ff0000]";
        _lblInitTime.text += LocalizeManager.Translate("{0}일 {1}시 {2}분",
                arrTime[0], arrTime[1], arrTime[2]);
		_lblInitTime.text += "[-]";
	}

	/////////////////////Action/////////////////
	public void OnBtnClose() {
		Destroy(this.gameObject);
	}

	public void OnBtnChallenge() {
        string ID = _recvInfo.guild_info.raid_id;

		GuildRaidInfo raidInfo = GuildRaidInfoData.GetData(ID);
		// The guild-level limit is checked against the raid id from the reply, before both the
		// enter path and the open path.
		if (raidInfo.Limit == "GuildLevel" && raidInfo.LimitValue > GuildManager._myGuildInfo.level) {
			string msg = LocalizeManager.Translate("길드 {0}레벨 이상 도전 가능.", raidInfo.LimitValue);
			popMsgBox.Pop(msg, "MT_OK", null);
			return;
		}

		//던전이 이미 열렸다면 바로 입장 
		if ( _recvInfo.guild_info.is_open == true ) {
			//도전 횟수 0이면 바로 리턴
			if ( _nTryCount == 0 ) {
				string msg = LocalizeManager.Translate("오늘 도전 기회를 소진 하였습니다.", raidInfo.LimitValue);
				popMsgBox.Pop(msg, "MT_OK", null);
				return;
			}

			// RaidId is set before the scene load starts. When the load starts from the Lobby
			// scene, the load callback saves the player's position as LastLobbyPosition.
			GuildRaidManager.RaidId = ID;
			if (Application.loadedLevelName == "Lobby") {
                AutoFade.LoadLevelAdditive("GuildRaid", Color.black, () => {
                    PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
                });
			} else {
                AutoFade.LoadLevelAdditive("GuildRaid", Color.black);
			}
		}
		else {
			//던전 오픈 
			ClientNet.webServer.REQ_GuildRaidOpen( ID, "Crystal", (rcode, data) => {
				// Opening pays with the Crystal option. On success the try count is taken from the
				// reply when present, and the required points are subtracted from the local guild
				// info without refetching it.
				if ( rcode != 0 ) return;

                if (data.HasField("guild_raid_count"))
				    _nTryCount = (int)data["guild_raid_count"].n;

                GuildManager._myGuildInfo.point -= raidInfo.ReqGuildPoint;


                // Next, the raid list is reloaded to refresh any open guild panel, and this raid's
                // count and maximum are looked up among the per-raid entries in the open reply.
                ClientNet.webServer.REQ_GuildRaidList((rcode1, data1) =>
                {
					if (rcode1 != 0) return;

					MyGuild _myGuild = UI_Utill.GetComponentFromRoot<MyGuild>();
					if (_myGuild != null) {
						_myGuild._guildRaid.setData(data1);
					}

                    JSONObject countdata = data["guild_raid_count"];
					for(int i=0; countdata != null && i<countdata.Count; i++){
						string raidId = countdata[i]["raid_id"].str;
						if(raidId == ID){
							_nTryCount = (int)countdata[i]["count"].n;
							_nTryMaxCount = (int)countdata[i]["max_count"].n;
						}
					}

                    // Finally, the raid info is fetched again and setData redraws this popup with
                    // the updated counts.
                    ClientNet.webServer.REQ_GuildRaidInfo(ID, (rcode2, data2) =>
                    {
						if (rcode2 != 0) return;

						setData(ID, data2, _nTryCount, _nTryMaxCount, _isCleared);
					});
				}); // GuildRaidList
			}); // GuildRaidOpen
		}
	}
}
