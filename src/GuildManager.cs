/*
 * Keeps the player's guild state in static fields and runs guild actions against the server. Most
 * actions follow one path: a confirmation or input popup, then a ClientNet.webServer request whose
 * callback treats rcode 0 as success. The callback updates the static state, then refreshes an
 * open panel, dispatches an EventManager event or calls the caller's callback. Apart from
 * GuildInit, which clears it, SetMyGuildInfo is the only place that assigns _myGuildInfo, and it
 * keeps the player's GuildName and nickname in step. Joining and leaving are also sent through
 * ClientNet.webSocket after the web request succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GuildManager
{
    /// <summary>
    /// Null means the player has no guild. GuildExit, GuildDestroy, GuildLevelUp, OnLevelUp and the
    /// success paths of ChangeNotice, MakeMaster and GuildBuffResearch read it without a null
    /// check, so call them only while it is set.
    /// </summary>
    public static GuildDataInfo _myGuildInfo;
    /// <summary>
    /// Holds the last value from GuildInfoUpdate; it is reset to 0 when the response lacks
    /// "cheer_gold".
    /// </summary>
    public static int _cheerGold = 0;

#region MyGuild
    /// <summary>
    /// Local copy of the member list. Ban, accept, create and the grade changes edit it in place
    /// instead of reloading it, and GetGuildMemberInfo searches it.
    /// </summary>
    public static List<GuildMemberInfo> guild_people_list = new List<GuildMemberInfo>();
    public static List<GuildMemberRequestInfo> request_list = new List<GuildMemberRequestInfo>();

    /// <summary>
    /// Null clears the guild; otherwise the JSON text is deserialized into a new GuildDataInfo. The
    /// player's GuildName and nickname are updated only when PlayerHeros.Player exists, and the new
    /// value is returned.
    /// </summary>
    public static GuildDataInfo SetMyGuildInfo(JSONObject data)
    {
        if( data == null ) {
            _myGuildInfo = null;
            if(PlayerHeros.Player != null) {
                PlayerHeros.Player.Status.GuildName = string.Empty;
            }
        }
        else
        {
            string str = data.ToString();
            _myGuildInfo = JSONSerializer.Deserialize<GuildDataInfo>(str);
            if(PlayerHeros.Player != null) {
                PlayerHeros.Player.Status.GuildName = _myGuildInfo.guild_name;
            }
        }
        if(PlayerHeros.Player != null) {
            PlayerHeros.Player.UpdateNickname();
        }
        return _myGuildInfo;
    }

    /// <summary>
    /// Local reset after leaving or disbanding. Unlike SetMyGuildInfo(null) it also empties the
    /// member list and refreshes an open GuildPop, and it expects PlayerHeros.Player to exist.
    /// </summary>
    static void GuildInit()
    {
        _myGuildInfo = null;
        guild_people_list.Clear();
        PlayerHeros.Player.Status.GuildName = string.Empty;
        PlayerHeros.Player.UpdateNickname();

        GuildPop pop = UI_Utill.GetComponentFromRoot<GuildPop>(false);
        if(pop != null)
        {
            pop.setData(true);
        }
    }

    /// <summary>
    /// A non-zero rcode changes nothing and onRecv is not called.
    /// </summary>
    public static void GuildInfoUpdate(Action onRecv)
    {
        ClientNet.webServer.REQ_GuildInfo((rcode, data) =>
        {
            if(rcode == 0)
            {
                if( data != null && data.HasField("guild_info") ) {
                    bool bFirst = false;
                    // Whether the player had no guild is captured before SetMyGuildInfo replaces
                    // it. The socket join is therefore sent only on the change from no guild to a
                    // guild, not on each refresh.
                    if(_myGuildInfo == null)
                    {
                        bFirst = true;
                    }
                    JSONObject jdata = data["guild_info"];
                    SetMyGuildInfo(jdata);


                    // 첫번째 조인일때만 Join요청.
                    if(bFirst)
                    {
                        ClientNet.webSocket.REQ_GuildJoin();
                    }
                }
                else {
                    SetMyGuildInfo(null);
                }

                if(data != null && data.HasField("cheer_gold")) {
                    // The numeric field is cast to int, dropping any fraction.
                    _cheerGold = (int)data["cheer_gold"].n;
                }
                else {
                    _cheerGold = 0;
                }

                if(onRecv != null)
                {
                    onRecv();
                }

            }
        });
    }

    public static void GuildBan(GuildMemberInfo info, Action onComplete)
    {
        string msg = LocalizeManager.Translate("{0}님을 길드에서 강퇴 시키겠습니까?", info.nick_name);
        // The member is passed as the popup's data object and cast back in the callback.
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, (msgData)=>
        {
            GuildMemberInfo banMember = (GuildMemberInfo)msgData;
            ClientNet.webServer.REQ_GuildForceExit(banMember.char_id, (rcode, data) =>
            {
                // On failure no message is shown and onComplete isn't called.
                if(rcode == 0)
                {
                    ClientNet.webSocket.REQ_GuildForceLeave(PlayerHeros.Player.Status.CHARID, banMember.char_id);
                    msg = LocalizeManager.Translate("{0}님이 길드에서 강퇴 되었습니다.", banMember.nick_name);
                    popMsgBox.Pop(msg, popMsgBox.MT_NO_BTN, null);

                    for(int i=0; i<guild_people_list.Count; i++)
                    {
                        GuildMemberInfo kinfo = guild_people_list[i];
                        if(kinfo.char_id == banMember.char_id)
                        {
                            // Removing inside the loop is fine because the loop breaks right
                            // after, so only the first matching entry goes.
                            guild_people_list.Remove(kinfo);
                            break;
                        }
                    }

                    if(onComplete != null)
                    {
                        onComplete();
                    }
                }
            });

        }, null, info);
    }

    /// <summary>
    /// Only a successful reply adds a local member, with grade "Normal" and point and last_time
    /// left at 0; request_list is not changed here. The event carries rcode and is dispatched on
    /// failure too, so listeners must check it.
    /// </summary>
    public static void GuildRequestAccept(GuildMemberRequestInfo info)
    {
        string msg = LocalizeManager.Translate("{0}님의 가입 신청을 허락 하시겠습니까?", info.nick_name);
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, (data)=>
        {
            ClientNet.webServer.REQ_GuildRequestOK(info.request_id, "Ok", (rcode, kData) =>
            {
                if(rcode == 0)
                {
                    GuildMemberInfo jinfo = new GuildMemberInfo();
                    jinfo.char_id = info.char_id;
                    jinfo.nick_name = info.nick_name;
                    jinfo.grade = "Normal";
                    guild_people_list.Add(jinfo);
                }
                EventManager.dispatchEvent("RecvGuildAccept", new ZEvent(rcode));
            });
        });
    }

    /// <summary>
    /// Local state isn't changed. The "RecvGuildRefuse" event carries rcode whether or not the
    /// request succeeded.
    /// </summary>
    public static void GuildRequestRefuse(GuildMemberRequestInfo info)
    {
        string msg = LocalizeManager.Translate("{0}님의 가입 신청을 거절 하시겠습니까?", info.nick_name);
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, (mdata)=>
        {
            ClientNet.webServer.REQ_GuildRequestOK(info.request_id, "Cancel", (rcode, data) =>
            {
                if(rcode == 0)
                {
                }
                EventManager.dispatchEvent("RecvGuildRefuse", new ZEvent(rcode));
            });
        });
    }

    /// <summary>
    /// On failure the member list is emptied; onRecv runs in both cases.
    /// </summary>
    public static void GetGuildMemberList(System.Action onRecv)
    {
        ClientNet.webServer.REQ_GuildMemberList((rcode, data) =>
        {
            if(rcode == 0)
            {
                string str = data.ToString();
                JSONSerializer.Deserialize<GuildManager>(str);
            }
            else
            {
                guild_people_list.Clear();
            }

            if(onRecv != null)
            {
                onRecv();
            }
        });
    }

    /// <summary>
    /// On success the server's point, crystal and buff fields overwrite local values, each only
    /// when present. Level and value are written into the passed info object itself, so if it came
    /// from a buff_list, that entry changes too. The GuildBuff panel's slot is then refreshed.
    /// onRecv runs whatever the rcode.
    /// </summary>
    public static void GuildBuffResearch(GuildOwnBuffInfo info, string type, System.Action onRecv)
    {
        ClientNet.webServer.REQ_GuildBuff(info.id, type, (rcode, data) =>
        {
            if(rcode == 0)
            {
                if(data.HasField("point"))
                {
                    _myGuildInfo.point = (int)data["point"].n;
                }
                if(data.HasField("crystal"))
                {
                    PlayerHeros.Crystal = (int)data["crystal"].n;
                }
                if(data.HasField("buff_info"))
                {
                    JSONObject jdata = data["buff_info"];
                    string id = jdata["id"].str;
                    info.level = (int)jdata["level"].n;
                    info.value = (int)jdata["value"].n;

                    GuildBuff pop = UI_Utill.GetComponentFromRoot<GuildBuff>(false);
                    pop.UpdateSlot(info);
                }
            }
            if(onRecv != null)
            {
                onRecv();
            }
        });
    }

    /// <summary>
    /// On failure request_list is emptied. "recvRequestList" is dispatched with no data in both
    /// cases.
    /// </summary>
    public static void GuildRequestList()
    {
        ClientNet.webServer.REQ_GuildRequestList((rcode, data) =>
        {
            if(rcode == 0)
            {
                string str = data.ToString();
                JSONSerializer.Deserialize<GuildManager>(str);
            }
            else
            {
                request_list.Clear();
            }

            EventManager.dispatchEvent("recvRequestList", null);
        });
    }

    public static void GuildExit()
    {
        // The guild name is wrapped in NGUI color markup for the popup text.
        string str = "[00ffff]" + _myGuildInfo.guild_name +"[-]";
        string msg = LocalizeManager.Translate ("{0} 길드에서 탈퇴 하시겠습니까?", str);
        // Confirming calls OnGuildExitOk; the OK button gets its own translated label.
        popMsgBox pop = popMsgBox.Pop( msg, popMsgBox.MT_OK_CANCEL, OnGuildExitOk, null, null);
        pop.SetOkButtonLabel(LocalizeManager.Translate("길드탈퇴"));
    }
    /// <summary>
    /// Runs only after confirmation. On success GuildInit resets the local state before the socket
    /// leave is sent; a failure is silent.
    /// </summary>
    static void OnGuildExitOk(object mdata)
    {
        ClientNet.webServer.REQ_GuildExit((rcode, data) =>
        {
            if(rcode == 0)
            {
                popMsgBox.Pop(LocalizeManager.Translate("길드에서 탈퇴 되었습니다."), popMsgBox.MT_NO_BTN, null);
                GuildInit();
                ClientNet.webSocket.REQ_GuildLeave();
            }
        });
    }


    public static void GuildDestroy()
    {
        // Goes on only when the stored guild's char_id, which MakeMaster sets to the new master,
        // equals the player's id. Otherwise nothing happens and no message is shown.
        if(_myGuildInfo.char_id == PlayerHeros.Player.Status.CHARID)
        {
            popMsgBox.Pop(LocalizeManager.Translate("길드를 해체 하시겠습니까?"), popMsgBox.MT_OK_CANCEL, (mdata)=>
            {
                ClientNet.webServer.REQ_GuildGone((rcode, data) =>
                {
                    if(rcode == 0)
                    {
                        popMsgBox.Pop(LocalizeManager.Translate("길드가 해체 되었습니다."), popMsgBox.MT_NO_BTN, null);
                        GuildInit();
                    }
                });
            });    
        }
    } 
    
    /// <summary>
    /// Looks up data for the next level: e.g. level 2 asks for level 3 and shows its Level and
    /// Point cost. When GetData returns null, no popup opens.
    /// </summary>
    public static void GuildLevelUp()
    {
        GuildLevelInfo info = GuildLevelInfoData.GetData(_myGuildInfo.level + 1);
        if(info != null)
        {
            string msg = LocalizeManager.Translate("길드 레벨을 [ff0000]{0}레벨[-]로 업그레이드 하시겠습니까? \n길드포인트 : [ffff00]{1} 소모[-]", info.Level, info.Point);
            popMsgBox pop = popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, OnLevelUp);
            pop.SetOkButtonLabel(LocalizeManager.Translate("길드레벨업"));
            
        }
    }

    public static void OnLevelUp(object mdata)
    {
        // Next-level data is read again here because the popup passes no data. The point check
        // runs locally, so a shortfall shows a message without sending any request.
        GuildLevelInfo info = GuildLevelInfoData.GetData(_myGuildInfo.level + 1);
        if(_myGuildInfo.point < info.Point)
        {
            popMsgBox.Pop(LocalizeManager.Translate("길드 포인트가 부족합니다."), "MT_OK");
            return;
        }
        ClientNet.webServer.REQ_GuildLevelUp((rcode, data) =>
        {
            if(rcode == 0)
            {
                JSONObject jdata = data["guild_info"];
                // The server's guild_info replaces the whole local record, so level, max_people
                // and point come from the reply.
                SetMyGuildInfo(jdata);

                // The new level fills both {0} and {2}, so the research cap shown equals the guild
                // level.
                string msg = LocalizeManager.Translate("축하합니다!\n길드 레벨이 [ffff00]{0}레벨[-]이 되었습니다.\n\n\n\n\n길드원수:[ff0000]{1}명까지[-]\n길드버프 : [ff0000]{2}레벨까지 연구가능[-]", _myGuildInfo.level, _myGuildInfo.max_people ,_myGuildInfo.level);
                popMsgBox pop = popMsgBox.Pop(msg, "MT_OK");
                pop.SetBoardSize(550);
                AudioLive.PlayClip("UI_LvUp_Guild");

                // The level icon is added to the popup, raised 83 units and scaled 2.5 times.
                UISprite spr = UI_Utill.AddSprite(pop.gameObject, "Guild", "icon_glv" + _myGuildInfo.level, 5);
                Vector3 pos = spr.gameObject.transform.localPosition;
                pos.y += 83f;
                spr.gameObject.transform.localPosition = pos;
                spr.gameObject.transform.localScale = new Vector3(2.5f, 2.5f, 1);

                // The guild panel is refreshed only if it is open.
                GuildInfo guildInfo = UI_Utill.GetComponentFromRoot<GuildInfo>(false);
                if(guildInfo != null)
                {
                    guildInfo.setData(_myGuildInfo, "myGuild");
                }
            }
        });
    }

    public static void ChangeNotice(string strDefault)
    {        
        // strDefault prefills the input box.
        popInputBox.Pop(LocalizeManager.Translate("공지를 입력하세요."), strDefault, (strData)=>
        {
            ClientNet.webServer.REQ_GuildNotification(strData, (rcode, data) =>
            {
                if(rcode == 0)
                {
                    // The stored notice is the text the server returns, not the typed text.
                    string str = data["notification"].str;
                    _myGuildInfo.notification = str;
                    GuildInfo guildInfo = UI_Utill.GetComponentFromRoot<GuildInfo>(false);
                    if(guildInfo != null)
                    {
                        guildInfo.setData(_myGuildInfo, "myGuild");
                    }
                }                
            });
        });
    }
    /// <summary>
    /// Gold is checked against the level 1 Price before any input: e.g. with Price 1000 and Gold
    /// 800 only the message appears. The name box starts with the player's own name.
    /// </summary>
    public static void CreateGuild()
    {
        GuildLevelInfo info = GuildLevelInfoData.GetData(1);
        if(PlayerHeros.Gold < info.Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("길드창설에는 {0}골드가 필요합니다.", info.Price), popMsgBox.MT_NO_BTN, null);
            return;
        }


        popInputBox.Pop(LocalizeManager.Translate("길드명을 입력하세요."), PlayerHeros.Player.Status.NAME, OnCreateGuildName);
    }
    static void OnCreateGuildName(string str)
    {
        GuildLevelInfo info = GuildLevelInfoData.GetData(1);
        string msg = LocalizeManager.Translate("[00ffff]{0}[-] 길드를 창설 하시겠습니까?\n\n 창설비용 : [ffff00]{1}[-]", str, info.Price);
        // The typed name travels as the popup's data object to OnCreateGuildOK.
        var pop = popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, OnCreateGuildOK, null, str);
        pop.SetOkButtonLabel(LocalizeManager.Translate("길드창설"));
    }

    static void OnCreateGuildOK(object mdata)
    {
        string gName = mdata as string;

        ClientNet.webServer.REQ_GuildCreate(gName, (rcode, data) =>
        {
            if(rcode == 0)
            {
                // Gold is taken from the reply rather than subtracted locally.
                PlayerHeros.Gold = (int)data["gold"].n;

                JSONObject jdata = data["guild_info"];
                SetMyGuildInfo(jdata);
                PlayerHeros.Player.Status.GuildName = _myGuildInfo.guild_name;

                popMsgBox.Pop(LocalizeManager.Translate("{0} 길드가 창설되었습니다.", _myGuildInfo.guild_name), popMsgBox.MT_NO_BTN, null);

                // The creator is added to the local member list as Master, so grade checks work
                // without reloading the list.
                GuildMemberInfo kinfo = new GuildMemberInfo();
                kinfo.char_id = PlayerHeros.Player.Status.CHARID;
                kinfo.nick_name = PlayerHeros.Player.Status.NAME;
                kinfo.grade = "Master";
                guild_people_list.Add(kinfo);

                GuildPop pop = UI_Utill.GetComponentFromRoot<GuildPop>(false);
                pop.SetMyGuild();

                // The socket join follows the local update, as with the first join in
                // GuildInfoUpdate.
                ClientNet.webSocket.REQ_GuildJoin();

                AnalyticsManager.Get().LogEvent("Create Guild", false);
                AnalyticsManager.Get().LogEvent("Join Guild", false);

                AudioLive.PlayClip("UI_GuildOpen");
            }
        });
    }

    public static void GuildJoin(GuildDataInfo info)
    {
        // A non-empty status guild name blocks the request.
        if(PlayerHeros.Player.Status.GuildName.Length > 0)
        {
            string msg = LocalizeManager.Translate("현재 길드에서 탈퇴 하셔야 합니다.", info.guild_name);
            popMsgBox.Pop(msg, popMsgBox.MT_NO_BTN, null);
            return;
        }


        string strMsg = LocalizeManager.Translate("{0} 길드에 가입신청 하시겠습니까?", info.guild_name);
        popMsgBox.Pop(strMsg, popMsgBox.MT_OK_CANCEL, OnJoinOk, null, info);
    }

    /// <summary>
    /// Only files a join request for guild_id. _myGuildInfo is not changed here, and a failure is
    /// silent.
    /// </summary>
    public static void OnJoinOk(object mdata)
    {
        GuildDataInfo data = mdata as GuildDataInfo;
        ClientNet.webServer.REQ_GuildRequest(data.guild_id, (rcode, tdata) =>
        {
            if(rcode == 0)
            {
                string msg = LocalizeManager.Translate("길드에 가입신청 완료!");
                popMsgBox.Pop(msg, popMsgBox.MT_NO_BTN, null);
            }
        });
    }

    /// <summary>
    /// On success the guild's char_id becomes charID. The loop demotes any member graded Master to
    /// Normal and promotes the member with charID: e.g. A Master and B ViceMaster with charID B end
    /// as A Normal and B Master. A failure changes nothing and skips onRecv.
    /// </summary>
    public static void MakeMaster(string charID, System.Action onRecv)
    {
        ClientNet.webServer.REQ_GuildMaster(charID, (rcode, data) =>
        {
            if(rcode != 0)
            {
                return;
            }
            _myGuildInfo.char_id = charID;
            
            for(int i=0; i<guild_people_list.Count; i++)
            {
                GuildMemberInfo kinfo = guild_people_list[i];
                if(kinfo.grade == "Master")
                {
                    kinfo.grade = "Normal";
                }
                else if(kinfo.char_id == charID)
                {
                    kinfo.grade = "Master";
                }
            }
            if(onRecv != null)
            {
                onRecv();
            }
        });
    }

    /// <summary>
    /// On success the first member with charID becomes ViceMaster; nothing here limits how many
    /// ViceMasters the local list holds. A failure skips onRecv.
    /// </summary>
    public static void MakeViceMaster(string charID, System.Action onRecv)
    {
        ClientNet.webServer.REQ_GuildViceMaster(charID, (rcode, data) =>
        {
            if(rcode != 0)
            {
                return;
            }
            
            for(int i=0; i<guild_people_list.Count; i++)
            {
                GuildMemberInfo kinfo = guild_people_list[i];
                if(kinfo.char_id == charID)
                {
                    kinfo.grade = "ViceMaster";
                    break;
                }
            }
            if(onRecv != null)
            {
                onRecv();
            }
        });
    }
    /// <summary>
    /// Same pattern as MakeViceMaster, but sets the first matching member back to Normal.
    /// </summary>
    public static void RemoveViceMaster(string charID, System.Action onRecv)
    {
        ClientNet.webServer.REQ_GuildViceMasterRemove(charID, (rcode, data) =>
        {
            if(rcode != 0)
            {
                return;
            }
            
            for(int i=0; i<guild_people_list.Count; i++)
            {
                GuildMemberInfo kinfo = guild_people_list[i];
                if(kinfo.char_id == charID)
                {
                    kinfo.grade = "Normal";
                    break;
                }
            }
            if(onRecv != null)
            {
                onRecv();
            }
        });
    }
    /// <summary>
    /// Linear search of the local list. Returns null when the id isn't present or the list hasn't
    /// been loaded.
    /// </summary>
    public static GuildMemberInfo GetGuildMemberInfo(string charID)
    {
        for(int i=0; i<guild_people_list.Count; i++)
        {
            GuildMemberInfo kinfo = guild_people_list[i];
            if(kinfo.char_id == charID)
            {
                return kinfo;
            }
        }
        return null;
    }
#endregion
}
