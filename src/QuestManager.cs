/*
 * Tracks the player's quests on the client: a static list of ongoing quests is rebuilt from server
 * responses and joined to static quest definitions from QuestData, then queried to decide which
 * quests an NPC offers or can turn in. Progress is reported in two ways. Item pickups and monster
 * kills are buffered in temporary lists and flushed in one batch by updateQuestWithTemporary,
 * while updateQuestEvent sends one event type at once. Both post through REQ_QuestUpdate and share
 * one pending callback slot that OnQuestUpdate consumes after rebuilding the list. Starting a
 * quest and claiming its reward use separate server calls that patch the local list directly, and
 * nothing counts as acceptable until a full list has arrived.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestManager
{
    /// <summary>
    /// Item ids picked up since the last flush; duplicates are kept on purpose, since each entry
    /// adds one to the matching goal's count in updateQuestWithTemporary.
    /// </summary>
    static public List<string> temporaryGetItemList = new List<string>();
    /// <summary>
    /// Monster ids killed since the last flush, counted the same way as the item list; both lists
    /// are emptied by clearTemporary.
    /// </summary>
    static public List<string> temporaryKillMonsterList = new List<string>();

    /// <summary>
    /// Set by updateAllQuestFromSrv and never reset here; while false, checkAcceptable rejects
    /// every quest, so an NPC offers nothing before the first full list arrives.
    /// </summary>
    static bool isRecvData = false;

    /// <summary>
    /// Client copy of the server's quest list; entries carry a state string ("Progress" or
    /// "Complete" in this code) and a data link to the static QuestInfo.
    /// </summary>
    static public List<QuestInfoOngoing> quest_list = new List<QuestInfoOngoing>();
    static Action<int, JSONObject> On_Recv = null;

    /// <summary>
    /// Per-item pickup counts for the current dungeon, cleared by OnDungeonStart and used only to
    /// phrase progress alerts, not to report progress.
    /// </summary>
    static public Dictionary<string, int> _inTempDungeonItem = new Dictionary<string, int>();

    /// <summary>
    /// Starts the chapter's quest on the server and only logs the outcome; a null chapter is logged
    /// and ignored.
    /// </summary>
    public static void RegisterTutorialQuest( TutorialChapter chapterInfo )
    {
        if ( chapterInfo == null )
        {
            TELSAVAN.LogError( "chapterInfo is null" );
            return;
        }

        QuestManager.StartQuest( chapterInfo.QuestId, ( int rcode, JSONObject data ) =>
        {
            if ( rcode == 0 )
            {
                TELSAVAN.LogWarning( "Start! Quest = " + chapterInfo.QuestId );
            }
            else
            {
                TELSAVAN.LogError( "Failed! Quest = " + chapterInfo.QuestId );
            }
        }
        );
    }

    /// <summary>
    /// Reports one event of the chapter's clear type and, only if that succeeds, claims the quest
    /// reward; onCallback runs after both server calls succeed, and not at all if either fails.
    /// </summary>
    public static void CompleteTutorialQuest( TutorialChapter chapterInfo, Action onCallback = null )
    {
        if ( chapterInfo == null )
        {
            TELSAVAN.LogError( "chapterInfo is null" );
            return;
        }

        QuestManager.updateQuestEvent(
              chapterInfo.QuestClearType, 1, string.Empty,
              ( int rcode, JSONObject data ) =>
              {
                  if ( rcode == 0 )
                  {
                      TELSAVAN.LogWarning( "OK updateQuestEvent = " + chapterInfo.QuestId );

                      RecvReward( chapterInfo.QuestId,
                        ( int rcode2, JSONObject data2 ) =>
                        {
                            if ( rcode2 == 0 )
                            {
                                TELSAVAN.LogWarning( "OK Reward = " + chapterInfo.QuestId );
                                if ( onCallback != null )
                                {
                                    onCallback();
                                    // Clears the captured variable so that a repeated invocation
                                    // of this lambda cannot run the callback a second time.
                                    onCallback = null;
                                }
                            }
                            else
                            {
                                TELSAVAN.LogError( "Failed! Reward = " + chapterInfo.QuestId );
                            }
                        }
                      );
                  }
                  else
                  {
                      TELSAVAN.LogError( "Failed! updateQuestEvent = " + chapterInfo.QuestId );
                  }
              }
            );
    }

    /// <summary>
    /// Gathers the static quests the player may accept now, optionally limited to one NPC (an empty
    /// npcName matches every NPC). qType is tested with Contains, so a string naming several types
    /// enables all of them, for example "Normal Daily" lets both pass. Types other than the five
    /// named here pass the type filter whatever qType says.
    /// </summary>
    static public List<QuestInfo> GetAcceptableQuestInfos( string npcName, string qType, string param = "" )
    {
        List<QuestInfo> list = new List<QuestInfo>();

        for ( int i = 0; i < QuestData.QuestInfoList.Count; i++ )
        {
            QuestInfo questInfo = QuestData.QuestInfoList[i];

            // Tutorial quests need both "Tutorial" in qType and an exact id match with param, so
            // at most the one requested tutorial is returned.
            if ( questInfo.Type == "Tutorial" )
            {
                if ( !qType.Contains( "Tutorial" ) )
                    continue;
                if ( questInfo.Id != param )
                    continue;
            }
            if ( questInfo.Type == "Facebook" && !qType.Contains( "Facebook" ) )
                continue;
            if ( questInfo.Type == "Daily" )
            {
                if ( !qType.Contains( "Daily" ) )
                    continue;
                // Daily quests stay hidden until the player's level reaches ShowLevel; with
                // ShowLevel 10, a level 9 player skips it.
                if ( questInfo.ShowLevel > PlayerHeros.Player.Status.LV )
                    continue;
            }
            if ( questInfo.Type == "VIP" )
            {
                if ( !qType.Contains( "VIP" ) )
                    continue;
                // VIP quests compare ShowLevel with the VIP level instead of the player level.
                if ( questInfo.ShowLevel > VIP_Manager.vip_lv )
                    continue;
            }

            if ( questInfo.Type == "Normal" && !qType.Contains( "Normal" ) )
                continue;

            if ( npcName.Length > 0 && questInfo.QuestNpc != npcName )
                continue;

            // checkAcceptable applies the remaining rules: open level, stage clear, data received,
            // not already taken and predecessor finished.
            if ( checkAcceptable( questInfo ) )
                list.Add( questInfo );
        }

        // Second pass looks at quests already marked Complete and offers the follow-up reached
        // from each through getUncompleteNext, under the same NPC filter and checkAcceptable test.
        for ( int i = 0; i < quest_list.Count; i++ )
        {
            if ( quest_list[i].state == "Complete" )
            {
                QuestInfo showableQuestInfo = QuestData.GetData( quest_list[i].id );

                if ( showableQuestInfo == null || npcName.Length > 0 && showableQuestInfo.QuestNpc != npcName )
                    continue;

                QuestInfo info = getUncompleteNext( showableQuestInfo );
                if ( info != null && checkAcceptable( info ) )
                {
                    for ( int j = 0; j < list.Count; j++ )
                    {
                        if ( list[j].Id == info.Id )
                        {
                            break;
                        }
                    }

                    if ( i == list.Count )
                    {
                        list.Add( info );
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Returns ongoing quests that are not yet marked Complete but whose goals report completion,
    /// that is, quests ready to turn in. Unlike the acceptable search, the NPC match uses
    /// RewardNpc, the NPC who pays out, and any type other than the four named ones needs "Normal"
    /// in qType.
    /// </summary>
    static public List<QuestInfoOngoing> GetCompleteQuestInfos( string qType, string npcName = "" )
    {
        List<QuestInfoOngoing> list = new List<QuestInfoOngoing>();

        for ( int i = 0; i < quest_list.Count; i++ )
        {
            QuestInfoOngoing questInfo = quest_list[i];

            if ( questInfo.state != "Complete" )
            {
                // Entries whose id has no static definition are skipped, since their type cannot
                // be checked.
                QuestInfo questData = QuestData.GetData( questInfo.id );
                if ( questData == null )
                {
                    continue;
                }

                if ( questData.Type == "Tutorial" )
                {
                    if ( !qType.Contains( "Tutorial" ) )
                        continue;
                }
                else if ( questData.Type == "Facebook" )
                {
                    if ( !qType.Contains( "Facebook" ) )
                        continue;
                }
                else if ( questData.Type == "Daily" )
                {
                    if ( !qType.Contains( "Daily" ) )
                        continue;
                    if ( questData.ShowLevel > PlayerHeros.Player.Status.LV )
                        continue;
                }
                else if ( questData.Type == "VIP" )
                {
                    if ( !qType.Contains( "VIP" ) )
                        continue;
                    if ( questData.ShowLevel > VIP_Manager.vip_lv )
                        continue;
                }
                else if ( !qType.Contains( "Normal" ) )
                    continue;

                if ( npcName.Length > 0 && questInfo.data.RewardNpc != npcName )
                    continue;

                if ( questInfo.isComplete() )
                    list.Add( questInfo );
            }
        }

        return list;
    }

    /// <summary>
    /// Lists every static Daily quest whose ShowLevel is at or below lv, whether or not the player
    /// has taken it.
    /// </summary>
    static public List<QuestInfo> GetShowableDailyQuestInfos(int lv)
    {
        List<QuestInfo> list = new List<QuestInfo>();

        for ( int i = 0; i < QuestData.QuestInfoList.Count; i++ )
        {
            QuestInfo questInfo = QuestData.QuestInfoList[i];
            if ( questInfo.Type == "Daily" && questInfo.ShowLevel <= lv )
            {
                list.Add( questInfo );
            }
        }

        return list;
    }

    /// <summary>
    /// Picks the marker state for one NPC as an eNPCQuestState cast to int. Offering a quest
    /// (Question) wins over a quest ready to turn in (Exclamation); None is returned when neither
    /// applies. Daily quests are left out of the first scan, so they never raise a Question marker
    /// there.
    /// </summary>
    static public int CheckNPC_Quest(string npcName)
    {
        for (int i = 0; i < QuestData.QuestInfoList.Count; i++)
        {
            QuestInfo info = QuestData.QuestInfoList[i];

            if (info.Type == "Daily")
                continue;

            if (npcName.Length > 0 && info.QuestNpc != npcName)
                continue;

            if (checkAcceptable(info)) // 수락 상태 NPC.
                return (int)eNPCQuestState.Question;
        }

        // Follow-ups of completed quests can also make the NPC show a Question marker.
        for (int i = 0; i < quest_list.Count; i++)
        {
            if (quest_list[i].state == "Complete")
            {
                QuestInfo info = QuestData.GetData(quest_list[i].id);

                if (info == null || npcName.Length > 0 && info.QuestNpc != npcName)
                    continue;

                QuestInfo nextInfo = getUncompleteNext(info);
                if (nextInfo != null && checkAcceptable(nextInfo))
                    return (int)eNPCQuestState.Question;
            }
        }

        // Only reached when nothing is offered; a quest ready to hand in to this NPC as RewardNpc
        // shows Exclamation.
        for ( int i = 0; i < quest_list.Count; i++ )
        {
            QuestInfoOngoing questInfo = quest_list[i];

            if (questInfo.state != "Complete")
            {
                if (questInfo.data == null || npcName.Length > 0 && questInfo.data.RewardNpc != npcName)
                    continue;

                if (questInfo.isComplete())
                    return (int)eNPCQuestState.Exclamation;
            }
        }

        return (int)eNPCQuestState.None;
    }

    /// <summary>
    /// Walks the Next links of the static data, recursing while the linked quest is present in
    /// quest_list with state Complete; an empty Next, an unknown id, a quest not in the list or a
    /// Progress state ends the walk.
    /// </summary>
    static QuestInfo getUncompleteNext(QuestInfo info)
    {
        if (info.Next.Length > 0)
        {
            QuestInfo strNext = QuestData.GetData( info.Next );
            if (strNext != null)
            {
                QuestInfoOngoing qInfo = getQuest(strNext.Id);
                if (qInfo != null)
                {
                    if (qInfo.state == "Complete")
                    {
                        return getUncompleteNext(strNext);
                    }
                    else if (qInfo.state == "Progress")
                    {
                        return null;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Tests are ordered from cheapest to list lookups: player level against OpenLevel, a required
    /// stage clear if Stage is set, the received-data flag, then a quest lookup. A quest already in
    /// quest_list in any state is rejected, so a finished quest is never offered again. When Before
    /// is set, that quest must be in the list and marked Complete; merely being in progress is not
    /// enough.
    /// </summary>
    static bool checkAcceptable(QuestInfo questInfo)
    {
        if (PlayerHeros.Player.Status.LV < questInfo.OpenLevel)
            return false;

        if (!string.IsNullOrEmpty( questInfo.Stage ) && !PlayerHeros.IsStageClear( questInfo.Stage ))
            return false;

        if (isRecvData == false)
            return false;

        QuestInfoOngoing data = getQuest(questInfo.Id);
        if (data != null)
            return false;

        if (questInfo.Before.Length > 0)
        {
            QuestInfoOngoing beforeQuest = getQuest(questInfo.Before);
            if ( beforeQuest == null )
                return false;

            if (beforeQuest.state != "Complete")
                return false;
        }

        return true;
    }

    /// <summary>
    /// First Normal quest ready to turn in to this NPC, or null; the order is that of quest_list.
    /// </summary>
    static public QuestInfoOngoing GetNpcCompleteQuest(string npcName)
    {
        List<QuestInfoOngoing> questInfoList = GetCompleteQuestInfos( "Normal", npcName );

        if ( questInfoList.Count == 0 )
        {
            return null;
        }

        return questInfoList[0];
    }

    /// <summary>
    /// First Normal quest this NPC can offer, or null; static entries come before follow-ups
    /// because of the scan order in GetAcceptableQuestInfos.
    /// </summary>
    static public QuestInfo GetNpcAcceptableQuest(string npcName)
    {
        List<QuestInfo> acceptableQuestInfos = GetAcceptableQuestInfos( npcName, "Normal" );

        if (acceptableQuestInfos.Count == 0)
        {
            return null;
        }

        return acceptableQuestInfos[0];
    }

    /// <summary>
    /// Requests the full list and rebuilds local state on success; on a nonzero code the callback
    /// is not called at all.
    /// </summary>
    static public void UpdateQuestFromSrv( Action<int, JSONObject> On_RecvCall = null )
    {
        ClientNet.webServer.REQ_QuestList( (rcode, data) =>
        {
            if (rcode == 0)
            {
                updateAllQuestFromSrv(data);

                if (On_RecvCall != null)
                {
                    On_RecvCall(rcode, data);
                }
            }
        } );
    }

    /// <summary>
    /// Applies a partial list from a server response. Each entry is linked to its static data and
    /// replaces the local entry with the same id through UpdateQuest; ids not already in quest_list
    /// are not added. Missing goal or reward definitions raise a message box but do not stop the
    /// update.
    /// </summary>
    static public void updateSomeQuestFromSrv(JSONObject data)
    {
        if (data == null)
            return;

		if ( !data.HasField( "quest_list" ) )
		{
			return;
		}

        SomeQuest questInfo = JSONSerializer.Deserialize<SomeQuest>(data.ToString());

        // An empty list returns before the UI refresh below.
        if ( questInfo.quest_list.Count == 0 )
            return;

        for ( int i = 0; i < questInfo.quest_list.Count; ++i )
        {
            QuestInfoOngoing item = questInfo.quest_list[ i ];
            QuestInfo quest = QuestData.GetData( questInfo.quest_list[ i ].id );

            // Set even when the lookup fails, so an entry with an unknown id is stored with null
            // data.
            questInfo.quest_list[ i ].data = quest;

            for ( int j = 0; quest != null && j < item.quest.Count; ++j )
            {
                QuestGoalOngoing goal = item.quest[ j ];
                // Goals are resolved only when the quest has static data.
                goal.data = quest.GetGoal( goal.clear_id );

                if ( goal.data == null )
                {
                    popMsgBox.Pop( "can`t find quest goal ! " + goal.clear_id, "MT_OK", null, null, null );
                }
            }

            for ( int j = 0; quest != null && j < item.reward.Count; ++j )
            {
                QuestRewardOngoing reward = item.reward[ j ];
                reward.data = quest.GetReward( reward.id );

                if ( reward.data == null )
                {
                    popMsgBox.Pop( "can`t find quest reward ! " + reward.id, "MT_OK", null, null, null );
                }
            }

            // Replacing the whole object means the new entry's state and counts come straight from
            // the server.
            UpdateQuest( item );
        }

        // UI refresh after the list changes: NPC markers, notifications and red dots all read
        // quest_list.
        LobbyScene.UpdateNpcIcon();
        PecoNotifySystem.CollectQuestNotify();
        
        updateDailyQuestCount();
        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(null);
    }

    static public void updateDailyQuestCount()
    {
    }

    /// <summary>
    /// Rebuilds quest_list from a full server response. The flag is raised first, so acceptability
    /// checks work from here on. The loop then links every entry in quest_list to its static data,
    /// goals and rewards; entries with no static definition are kept but left unlinked.
    /// </summary>
    static void updateAllQuestFromSrv(JSONObject data)
    {
        isRecvData = true;

        // Cleared before deserializing so no stale entry survives a rebuild.
        quest_list.Clear();

        TELSAVAN.Log("CurrQuestData = " + data.ToString());

        JSONSerializer.Deserialize<QuestManager>(data.ToString());

        for ( int i = 0; i < quest_list.Count; ++i )
        {
            QuestInfoOngoing questInfoOngoing = quest_list[ i ];
            QuestInfo quest = QuestData.GetData( quest_list[ i ].id );
            if (quest == null)
                continue;

            quest_list[ i ].data = quest;

            for ( int j = 0; j < questInfoOngoing.quest.Count; ++j )
            {
                QuestGoalOngoing goal = questInfoOngoing.quest[ j ];
                goal.data = quest.GetGoal( goal.clear_id );

                if ( goal.data == null )
                {
                    popMsgBox.Pop( "can`t find quest goal ! " + goal.clear_id, "MT_OK", null, null, null );
                }
            }

            for ( int j = 0; j < questInfoOngoing.reward.Count; ++j )
            {
                QuestRewardOngoing reward = questInfoOngoing.reward[ j ];
                reward.data = quest.GetReward( reward.id );

                if ( reward.data == null )
                {
                    popMsgBox.Pop( "can`t find quest reward ! " + reward.id, "MT_OK", null, null, null );
                }
            }
        }

        LobbyScene.UpdateNpcIcon();
        PecoNotifySystem.CollectQuestNotify();

        updateDailyQuestCount();
        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(null);
    }

    /// <summary>
    /// Linear search returning the first entry with this id, or null; cost grows with the list
    /// size.
    /// </summary>
    static public QuestInfoOngoing getQuest( string id )
    {
        for ( int i = 0; i < quest_list.Count; i++ )
        {
            if ( quest_list[ i ].id == id )
            {
                return quest_list[ i ];
            }
        }

        return null;
    }

    /// <summary>
    /// Replaces the first entry with the same id; when no entry matches, nothing changes and the
    /// new entry is dropped.
    /// </summary>
    static public void UpdateQuest( QuestInfoOngoing info )
    {
        for ( int i = 0; i < quest_list.Count; i++ )
        {
            if ( quest_list[ i ].id == info.id )
            {
                quest_list[ i ] = info;
                return;
            }
        }
    }

    protected static void QuestSetter()
    {
    }

    /// <summary>
    /// Empty ids are ignored so they can never match a goal.
    /// </summary>
    static public void addKillMonsterTemporary(string monId)
    {
        if (monId.Length == 0)
            return;

        temporaryKillMonsterList.Add(monId);
    }

    static public void addItemTemporary(string itemID)
    {
        if (itemID.Length == 0)
            return;

        temporaryGetItemList.Add(itemID);
    }

    static public void clearTemporary()
    {
        temporaryGetItemList.Clear();
        temporaryKillMonsterList.Clear();
    }

    /// <summary>
    /// Resets the per-dungeon pickup counts; call on entering a dungeon so alert counts start at
    /// zero.
    /// </summary>
    static public void OnDungeonStart()
    {
        _inTempDungeonItem.Clear();
    }

    /// <summary>
    /// Shows a speech bubble over the player when a picked-up item feeds an unfinished material
    /// goal. nCount is how many of this item were already picked up in this dungeon, so the alert
    /// shows nCount + 1: the third pickup reads 2 from the dictionary and passes 3 to getPrgsStr.
    /// The counter is raised after the message is built, and whether or not any goal matched.
    /// </summary>
    static public void QuestInformTemporaryInDungeon(string itemID)
    {
        int nCount = 0;
        if (_inTempDungeonItem.ContainsKey(itemID))
        {
            nCount = _inTempDungeonItem[itemID];
        }
        string strAlertMesg = string.Empty;

        for (int i = 0; i < quest_list.Count; i++)
        {
            QuestInfoOngoing info = quest_list[i];

            // 완료된 quest라면 alert에서 제외.
            if (info.state == "Complete")
                continue;

            // Quests whose goals already report completion get no alert.
            if (info.isComplete(true))
                continue;

            for (int j = 0; j < info.quest.Count; j++)
            {
                // Only material-type goals are matched against item ids; monster goals are ignored
                // here.
                if (MaterialItem.isMaterialType(info.quest[j].clear_type))
                {
                    if (info.quest[j].isComplete(true))
                        continue;

                    if (itemID == info.quest[j].clear_id)
                    {
                        // Several matching goals add their texts separated by spaces into one
                        // bubble.
                        strAlertMesg += info.getPrgsStr(info.quest[j].clear_id, nCount + 1);
                        strAlertMesg += " ";
                    }
                }
            }
        }

        if (_inTempDungeonItem.ContainsKey(itemID))
        {
            _inTempDungeonItem[itemID]++;
        }
        else
        {
            _inTempDungeonItem[itemID] = 1;
        }

        if (strAlertMesg.Length > 0)
        {
            // The bubble's sprites are tinted one blue tone while its text stays black.
            Color color = new Color(0.27f, 0.48f, 1f);

            GameObject obj = NGUIScene.AddChild("Prefabs/SpeechBubble", true);
            SpeechBubble ballon = obj.GetComponent<SpeechBubble>();

            UISprite[] sprites = ballon.GetComponentsInChildren<UISprite>();

            for ( int i = 0; i < sprites.Length; ++i )
            {
                sprites[ i ].color = color;
            }

            ballon.Text(PlayerHeros.Player, strAlertMesg, Color.black);
        }
    }

    /// <summary>
    /// Flushes the buffered pickups and kills as one progress request. Each pair of ongoing quest
    /// and goal becomes one JSON entry keyed by quest id plus clear id, for example "Q1" with goal
    /// "G7" gives "Q1G7", so two quests needing the same item get separate entries. Each matching
    /// buffer entry adds one, so the buffer "A","A","B" gives count 2 for a goal on "A". Returns
    /// the posted JSON, or null when nothing was sent.
    /// </summary>
    static public JSONObject updateQuestWithTemporary( Action<int, JSONObject> On_RecvCall = null )
    {
        // With empty buffers no request is made and the callback gets -1 with null data; callers
        // must treat -1 as nothing sent, not as a server error.
        if (temporaryGetItemList.Count == 0 && temporaryKillMonsterList.Count == 0)
        {
            if (On_RecvCall != null)
            {
                On_RecvCall(-1, null);
            }
            On_RecvCall = null;

            clearTemporary();

            return null;
        }

        Dictionary<string, JSONObject> upgrades = new Dictionary<string, JSONObject>();

        for (int i = 0; i < quest_list.Count; i++)
        {
            QuestInfoOngoing info = quest_list[i];

            // 완료된 quest라면 진행도 체크 제외.
            if (info.state == "Complete")
                continue;

            // Quests whose goals report completion are skipped, so counts are not pushed past what
            // a quest needs.
            if (info.isComplete())
                continue;

            for (int j = 0; j < info.quest.Count; j++)
            {
                if (MaterialItem.isMaterialType(info.quest[j].clear_type))
                {
                    if (info.quest[j].isComplete())
                        continue;

                    for (int k = 0; k < temporaryGetItemList.Count; k++)
                    {
                        if (temporaryGetItemList[k] == info.quest[j].clear_id)
                        {
                            JSONObject json;

                            string data = info.id + info.quest[j].clear_id;
                            if (upgrades.ContainsKey(data) == false)
                            {
                                json = JSONObject.obj;

                                json.AddField("quest_id", info.id);
                                json.AddField("update_id", info.quest[j].clear_id);
                                json.AddField("update_type", info.quest[j].clear_type);
                                json.AddField("count", 1);

                                upgrades.Add(data, json);
                            }
                            else
                            {
                                json = upgrades[data];
                                json.SetField("count", json["count"].f + 1);
                            }
                        }
                    }
                }
                else if (info.quest[j].clear_type == "Monster")
                {
                    if (info.quest[j].isComplete())
                        continue;

                    for (int k = 0; k < temporaryKillMonsterList.Count; k++)
                    {
                        if (temporaryKillMonsterList[k] == info.quest[j].clear_id)
                        {
                            JSONObject json;

                            string data = info.id + info.quest[j].clear_id;
                            if (upgrades.ContainsKey(data) == false)
                            {
                                json = JSONObject.obj;

                                json.AddField("quest_id", info.id);
                                json.AddField("update_id", info.quest[j].clear_id);
                                json.AddField("update_type", info.quest[j].clear_type);
                                json.AddField("count", 1);

                                upgrades.Add(data, json);
                            }
                            else
                            {
                                json = upgrades[data];
                                json.SetField("count", (int)json["count"].n + 1);
                            }
                        }
                    }
                }
            }
        }
        
        // Items or kills that matched no goal are discarded here, and the callback again gets -1.
        if (upgrades.Count == 0)
        {
            if ( On_RecvCall != null )
            {
                On_RecvCall( -1, null );
            }
            
            On_RecvCall = null;

            clearTemporary();

            return null;
        }

        JSONObject arrJson = JSONObject.arr;
        foreach ( var item in upgrades )
        {
            arrJson.Add( item.Value );
        }

        JSONObject resultJson = JSONObject.obj;
        resultJson.AddField( "data", arrJson );

        // The callback waits in the single shared slot for OnQuestUpdate; a second request made
        // before the response replaces it.
        On_QuestUpdateRecv = On_RecvCall;
        ClientNet.webServer.REQ_QuestUpdate( resultJson.ToString(), OnQuestUpdate );

        // Buffers are cleared once the request is sent, without waiting for the response.
        clearTemporary();

        return resultJson;
    }

    /// <summary>
    /// Reports nCount occurrences of one event type to every ongoing quest with a goal of that
    /// clear type. Daily-type quests are excluded. For "Stage" goals the goal's clear_id must also
    /// equal subType. The first goal for a key starts at nCount; each further goal with the same
    /// quest and clear id adds one.
    /// </summary>
    static public void updateQuestEvent(string clearType, int nCount = 1, string subType = "", Action<int, JSONObject> On_RecvCall = null)
    {
        Dictionary<string, JSONObject> upgrades = new Dictionary<string, JSONObject>();

        for (int i = 0; i < quest_list.Count; i++)
        {
            QuestInfoOngoing info = quest_list[i];

            if (info.state == "Complete")
                continue;

            if (info.type == "Daily")
                continue;

            for (int j = 0; j < info.quest.Count; j++)
            {
                if (info.quest[j].clear_type == clearType)
                {
                    if (clearType == "Stage")
                    {
                        if (info.quest[j].clear_id == subType)
                        {
                            JSONObject json;

                            string data = info.id + info.quest[j].clear_id;
                            if (upgrades.ContainsKey(data) == false)
                            {
                                json = JSONObject.obj;

                                json.AddField("quest_id", info.id);
                                json.AddField("update_id", info.quest[j].clear_id);
                                json.AddField("update_type", info.quest[j].clear_type);
                                json.AddField("count", nCount);

                                upgrades.Add(data, json);
                            }
                            else
                            {
                                json = upgrades[data];
                                json.SetField("count", (int)json["count"].n + 1);
                            }
                        }
                    }
                    else
                    {
                        JSONObject json;

                        string data = info.id + info.quest[j].clear_id;
                        if (upgrades.ContainsKey(data) == false)
                        {
                            json = JSONObject.obj;

                            json.AddField("quest_id", info.id);
                            json.AddField("update_id", info.quest[j].clear_id);
                            json.AddField("update_type", info.quest[j].clear_type);
                            json.AddField("count", nCount);

                            upgrades.Add(data, json);
                        }
                        else
                        {
                            json = upgrades[data];
                            json.SetField("count", (int)json["count"].n + 1);
                        }
                    }
                }
            }
        }
        
        // When no quest had a matching goal, the callback gets code 0 with null data and no
        // request is sent, unlike updateQuestWithTemporary, which reports -1.
        if (upgrades.Count == 0)
        {
            if (On_RecvCall != null)
            {
                On_RecvCall(0, null);
            }
            On_RecvCall = null;
            return;
        }
        
        JSONObject arrJson = JSONObject.arr;
        foreach ( var item in upgrades )
        {
            arrJson.Add( item.Value );
        }

        JSONObject resultJson = JSONObject.obj;
        resultJson.AddField( "data", arrJson );

        // Shares the pending-callback slot with updateQuestWithTemporary; whichever call came last
        // gets the response.
        On_QuestUpdateRecv = On_RecvCall;
        ClientNet.webServer.REQ_QuestUpdate( resultJson.ToString(), OnQuestUpdate );
    }

    /// <summary>
    /// Holds the callback of the latest progress request until OnQuestUpdate consumes it.
    /// </summary>
    static Action<int, JSONObject> On_QuestUpdateRecv = null;
    /// <summary>
    /// Response handler for REQ_QuestUpdate: on success the full list in the response replaces
    /// local state before the stored callback runs. On a nonzero code the stored callback is
    /// neither called nor cleared.
    /// </summary>
    static public void OnQuestUpdate( int rcode, JSONObject data )
    {
        if ( rcode == 0 )
        {
            updateAllQuestFromSrv( data );

            if ( On_QuestUpdateRecv != null )
            {
                On_QuestUpdateRecv( rcode, data );
            }

            On_QuestUpdateRecv = null;
        }
    }

    /// <summary>
    /// Builds a new Progress entry from static data: every goal starts at count 0 with its target
    /// in clear_count, and reward counts are copied. The data fields point at the same static goal
    /// and reward objects, not copies.
    /// </summary>
    static public QuestInfoOngoing MakeQuest(string questID)
    {
        QuestInfoOngoing resultData = new QuestInfoOngoing();

        QuestInfo questData = QuestData.GetData(questID);
        
        resultData.id = questData.Id;
        resultData.type = questData.Type;
        resultData.state = "Progress";

        resultData.data = questData;

        foreach (QuestGoal goal in questData.Quest)
        {
            QuestGoalOngoing goalData = new QuestGoalOngoing();
            goalData.clear_id = goal.Id;
            goalData.clear_type = goal.ClearType;
            goalData.count = 0;
            goalData.clear_count = goal.Count;

            goalData.data = goal;

            resultData.quest.Add(goalData);
        }

        foreach (QuestReward reward in questData.Reward)
        {
            QuestRewardOngoing rewardData = new QuestRewardOngoing();
            rewardData.id = reward.Id;
            rewardData.reward_type = reward.RewardType;
            rewardData.count = reward.Count;

            rewardData.data = reward;

            resultData.reward.Add(rewardData);
        }

        return resultData;
    }

    /// <summary>
    /// Asks the server to start a quest. On success the entry is built locally with MakeQuest and
    /// appended, instead of fetching the list again, then NPC markers and red dots are refreshed.
    /// The callback runs on success and on failure, after the local update.
    /// </summary>
    static public void StartQuest(string questID, Action<int, JSONObject> On_RecvCall = null)
    {
        ClientNet.webServer.REQ_QuestStart(questID,
            (rcode, data) =>
            {
                if (rcode == 0)
                {
                    AudioLive.PlayClip( "UI_QuestGet", true );

                    QuestInfoOngoing resultData = MakeQuest(questID);
                    quest_list.Add( resultData );

                    LobbyScene.UpdateNpcIcon();
                    PecoNotifySystem.CollectQuestNotify();

                    MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>( false ));
                }

                if (On_RecvCall != null)
                {
                    On_RecvCall( rcode, data );
                }
            }
        );
    }

    /// <summary>
    /// Claims a quest's reward. On a nonzero code it returns without calling the callback. On
    /// success it removes the items that material-type goals consumed and, for a Daily quest,
    /// reports a DailyQuestClear event. It then applies the character values from char_info, marks
    /// the local entry Complete, refreshes the UI and finally calls the callback.
    /// </summary>
    static public void RecvReward( string questID, Action<int, JSONObject> On_RecvCall = null )
    {
      ClientNet.webServer.REQ_QuestEnd(
        questID,
        (rcode, data) =>
        {
            if (rcode != 0)
                return;

            AnalyticsManager.Get().LogEvent("UserAction", "QuestComplete", questID, 1);

            QuestInfo questInfo = QuestData.GetData(questID);

            for (int i = 0; i < questInfo.Quest.Count; ++i)
            {
                if (MaterialItem.isMaterialType(questInfo.Quest[i].ClearType))
                {
                    // The consumed amount is the goal's target Count from static data, not the
                    // count the player actually holds.
                    PlayerInventory.RemoveMaterialItemByID(questInfo.Quest[i].Id, questInfo.Quest[i].Count);
                }
            }

            if (questInfo.Type == "Daily")
            {
                updateQuestEvent("DailyQuestClear", 1);
            }

            // 현재상태 변경.
            UI_Utill.RecvReward(data, string.Empty);
            JSONObject char_info = data["char_info"];
            // -1 marks a field absent from char_info, so only values the server sent overwrite the
            // player's crystal, gold and experience.
            int nCrystal = -1, nGold = -1;
            int nExp = -1, nLV = -1;
            if (char_info.HasField("crystal"))
            {
                nCrystal = (int)char_info["crystal"].n;
            }
            if (char_info.HasField("gold"))
            {
                nGold = (int)char_info["gold"].n;
            }
            if (char_info.HasField("exp"))
            {
                nExp = (int)char_info["exp"].n;
            }
            if (char_info.HasField("level"))
            {
                nLV = (int)char_info["level"].n;
            }
            if (nCrystal >= 0)
            {
                PlayerHeros.Crystal = nCrystal;
            }
            if (nGold >= 0)
                PlayerHeros.Gold = nGold;
            if (nExp >= 0)
                PlayerHeros.EXP = nExp;
            // The level-up popup is shown only for a positive level that differs from the current
            // one; the level value itself is not assigned here.
            if ( nLV > 0 && nLV != PlayerHeros.Player.Status.LV )
                PopLevelUp.pop( char_info );
                
            // 상태변화 -> Complete.
            QuestInfoOngoing info = getQuest(questID);
            if ( info != null )
            {
              // Marked locally so later checks on this quest see Complete without a new list from
              // the server.
              info.state = "Complete";
            }

            LobbyScene.UpdateNpcIcon();
            PecoNotifySystem.CollectQuestNotify();
            MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>( false ));

            if (On_RecvCall != null)
            {
                On_RecvCall(rcode, data);
            }
        }
      );
    }

    /// <summary>
    /// True when no Daily quest in the list is still open; an empty list, or one without Daily
    /// quests, also gives true.
    /// </summary>
    static public bool IsClearDailyQuest()
    {
        for (int i = 0; i < quest_list.Count; i++)
        {
            if (quest_list[i].type == "Daily" && quest_list[i].state != "Complete")
            {
                return false;
            }
        }

        return true;
    }
}
