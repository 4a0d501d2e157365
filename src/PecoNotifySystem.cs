/*
 * Keeps a static store of notification entries grouped by type in a sorted dictionary, so every
 * scan visits types in ascending enum order and each type's list in insertion order. The Collect
 * methods rebuild the quest and farm lists from game state and carry each old entry's read flag
 * onto an equal new entry. AddNotify appends single entries unless an equal one is already stored.
 * PopInfo, ReadNextInfo and GetNextInfo walk the store as one flattened sequence and mark entries
 * read as they are shown. Listeners get AddNotifyEvent for new or first entries, and
 * AllReadNotifyEvent once nothing unread, or nothing at all, remains.
 */
using System;
using System.Collections.Generic;

/// <summary>
///@brief   ペコ通知システム
/// </summary>
public class PecoNotifySystem
{
        /// <summary>
        /// Key order follows the enum's underlying values, which fixes the order in which types are
        /// shown; a key may map to an empty list after ClearNotify or a rebuild.
        /// </summary>
        private static SortedDictionary<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> notifyList = new SortedDictionary<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>>();

        /// <summary>
        /// Invoked with the entry to show when one is added or when a rebuild leaves unread
        /// entries; null means no listener.
        /// </summary>
        public static Action<PecoNotifyInfo> AddNotifyEvent = null;
        /// <summary>
        /// Invoked when the store has no unread entries, including when it is empty.
        /// </summary>
        public static Action AllReadNotifyEvent = null;
        public static PecoNotifyAction postAction = PecoNotifyAction.None;
        public static string moveNPC = string.Empty;

        /// <summary>
        /// クラスを生成します
        /// </summary>
        public PecoNotifySystem()
        {

        }

        /// <summary>
        /// 呟き情報の収集
        /// </summary>
        public static void CollectNotify()
        {
            // Quests are rebuilt before farm entries, and each rebuild fires its own event, so a
            // listener may be called twice per collection.
            CollectQuestNotify();
            CollectFarmNotify();
        }

        /// <summary>
        /// クエスト呟き情報の収集
        /// </summary>
        public static void CollectQuestNotify()
        {
            // Built fresh and swapped in at the end, so quests that are no longer complete or
            // acceptable drop out of the store.
            List<PecoNotifyInfo> m_notifyList = new List<PecoNotifyInfo>();

            // クエスト
            List<QuestInfoOngoing> completeQuestList = QuestManager.GetCompleteQuestInfos("Normal", string.Empty);
            foreach (QuestInfoOngoing ongoing in completeQuestList)
            {
                // Daily quests are left out of the notifications.
                if (ongoing.type == "Daily")
                    continue;

                QuestInfo tagInfo = QuestData.GetData(ongoing.id);
                // Complete entries carry the reward NPC as the fourth value, while acceptable ones
                // carry the quest NPC.
                PecoNotifyInfo info = new PecoNotifyInfo(PecoNotifyInfo.NotifyType.Quest, tagInfo.Id, "Complete", tagInfo.RewardNpc);
                m_notifyList.Add(info);
            }

            List<QuestInfo> acceptableQuestList = QuestManager.GetAcceptableQuestInfos(string.Empty, "Normal", string.Empty);
            foreach (QuestInfo tagInfo in acceptableQuestList)
            {
                PecoNotifyInfo info = new PecoNotifyInfo(PecoNotifyInfo.NotifyType.Quest, tagInfo.Id, "Acceptable", tagInfo.QuestNpc);
                m_notifyList.Add(info);
            }

            // Copies the read flag from each old entry to the first new entry it Equals, so a
            // quest the player already saw stays read after a rebuild; new quests start unread.
            if (notifyList.ContainsKey(PecoNotifyInfo.NotifyType.Quest))
            {
                foreach (PecoNotifyInfo userData in notifyList[PecoNotifyInfo.NotifyType.Quest])
                {
                    foreach (PecoNotifyInfo tagInfo in m_notifyList)
                    {
                        if (userData.Equals(tagInfo))
                        {
                            tagInfo.isRead = userData.isRead;
                            break;
                        }
                    }
                }
            }
            // Replaces the whole quest list, including any quest entries that were added through
            // AddNotify.
            notifyList[PecoNotifyInfo.NotifyType.Quest] = m_notifyList;

            // Checks the whole store, not just quests: if every entry is read the all-read event
            // fires; otherwise the listener gets GetFirst(), the first entry of the lowest type,
            // which may itself be a read one.
            if (IsEmpty() || IsAllRead())
            {
                if (AllReadNotifyEvent != null)
                {
                    AllReadNotifyEvent();
                }
            }
            else
            {
                if (AddNotifyEvent != null)
                {
                    AddNotifyEvent(GetFirst());
                }
            }
        }

        /// <summary>
        /// 畑呟き情報の収集
        /// </summary>
        public static void CollectFarmNotify()
        {
            // 畑開放
            if (!LevelLimitData.IsOpen("Farm", false))
                return;

            // Rebuilt from the yard data each time and swapped in at the end, as with quests; when
            // the farm is not open the method returns before this point, so the old farm list
            // stays as it is.
            List<PecoNotifyInfo> m_notifyList = new List<PecoNotifyInfo>();

            // Stays true only if no yard has a seed, and a player with zero yards counts as empty
            // too.
            bool isEmpty = true;
            // 収穫
            foreach (MyYardData data in FarmData.ms_MyYardData)
            {
                if (string.IsNullOrEmpty(data.seed_id))
                    continue;

                // A yard whose timer has reached zero or below is ready. Yards with the same seed
                // share one Harvest entry, so yards A ready, A ready and B growing give just one
                // entry, for A.
                if (data.left_time <= 0)
                {
                    bool cont = false;
                    foreach (PecoNotifyInfo notify in m_notifyList)
                    {
                        if (notify.value2 == data.seed_id)
                        {
                            cont = true;
                            break;
                        }
                    }

                    if (cont)
                        continue;

                    // Harvest entries keep the seed id in value2, which is the field the duplicate
                    // checks here and in AddFarmHarvestNotify compare.
                    PecoNotifyInfo info = new PecoNotifyInfo(PecoNotifyInfo.NotifyType.Farm, "Harvest", data.seed_id, string.Empty);
                    m_notifyList.Add(info);
                }

                if (!string.IsNullOrEmpty(data.seed_id))
                    isEmpty = false;
            }

            // 空いている畑
            if (isEmpty)
            {
                PecoNotifyInfo info = new PecoNotifyInfo(PecoNotifyInfo.NotifyType.Farm, "Empty", string.Empty, string.Empty);
                m_notifyList.Add(info);
            }

            // 拡張
            FarmExpansionData expData = FarmData.GetExpansionData(FarmData.ms_MyYardData.Count);
            // The expansion data is looked up by the current yard count, and an Upgrade entry is
            // added when its MaxFarm differs from that count, e.g. 3 yards with MaxFarm 4.
            if (expData != null && expData.MaxFarm != FarmData.ms_MyYardData.Count)
            {
                PecoNotifyInfo info = new PecoNotifyInfo(PecoNotifyInfo.NotifyType.Farm, "Upgrade", string.Empty, string.Empty);
                m_notifyList.Add(info);
            }

            // Same read-flag carry-over as for quests, so harvest, empty and upgrade entries that
            // were already seen stay read.
            if (notifyList.ContainsKey(PecoNotifyInfo.NotifyType.Farm))
            {
                foreach (PecoNotifyInfo userData in notifyList[PecoNotifyInfo.NotifyType.Farm])
                {
                    foreach (PecoNotifyInfo tagInfo in m_notifyList)
                    {
                        if (userData.Equals(tagInfo))
                        {
                            tagInfo.isRead = userData.isRead;
                            break;
                        }
                    }
                }
            }
            notifyList[PecoNotifyInfo.NotifyType.Farm] = m_notifyList;

            // Same store-wide check and events as at the end of CollectQuestNotify.
            if (IsEmpty() || IsAllRead())
            {
                if (AllReadNotifyEvent != null)
                {
                    AllReadNotifyEvent();
                }
            }
            else
            {
                if (AddNotifyEvent != null)
                {
                    AddNotifyEvent(GetFirst());
                }
            } 
        }

        /// <summary>
        /// 呟き情報に追加します
        /// </summary>
        /// <param name="type">NotifyType</param>
        /// <param name="value1">名前解釈はNotifyTypeによって変化</param>
        /// <param name="value2">名前解釈はNotifyTypeによって変化</param>
        public static void AddNotify(PecoNotifyInfo.NotifyType type, string value1 = "", string value2 = "", string NPCName = "")
        {
            // Builds the entry from its parts and hands it to the entry overload, which does the
            // duplicate check and fires the event.
            PecoNotifyInfo notifyInfo = new PecoNotifyInfo(type, value1, value2, NPCName);
            AddNotify(notifyInfo);
        }

        /// <summary>
        /// 呟き情報に追加します
        /// </summary>
        /// <param name="info">呟き情報</param>
        public static void AddNotify(PecoNotifyInfo info)
        {
            // An entry that Equals one already stored under its type is dropped silently, with no
            // event.
            if (IsIncludeInList(info))
            {
                return;
            }

            // Creates the type's list on first use.
            if (!notifyList.ContainsKey(info.type))
            {
                notifyList.Add(info.type, new List<PecoNotifyInfo>());
            }

            notifyList[info.type].Add(info);

            if (AddNotifyEvent != null)
            {
                // Listeners get the new entry itself, even if other unread entries are waiting
                // ahead of it.
                AddNotifyEvent(info);
            }
        }

        /// <summary>
        /// すでに呟き情報のリストにあるかチェック
        /// </summary>
        /// <param name="info">アイテム</param>
        /// <returns>ある場合はtrue</returns>
        public static bool IsIncludeInList(PecoNotifyInfo info)
        {
            // Only the entry's own type list is searched, using its Equals.
            if (!notifyList.ContainsKey(info.type))
            {
                return false;
            }

            foreach (PecoNotifyInfo tempInfo in notifyList[info.type])
            {
                if (info.Equals(tempInfo))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 呟き情報の抽出
        /// </summary>
        /// <returns>呟き情報</returns>
        public static PecoNotifyInfo PopInfo()
        {
            // Returns null on an empty store; otherwise it returns the first unread entry in
            // key-then-list order, now marked read.
            if (IsEmpty())
            {
                return null;
            }

            PecoNotifyInfo popInfo = null;
            bool IsReadFind = false;
            foreach (KeyValuePair<PecoNotifyInfo.NotifyType,List<PecoNotifyInfo>> dicInfo in notifyList)
            {
                if (dicInfo.Value == null || dicInfo.Value.Count <= 0)
                {
                    continue;
                }

                foreach (PecoNotifyInfo info in dicInfo.Value)
                {
                    if (!info.isRead)
                    {
                        popInfo = info;
                        popInfo.isRead = true;
                    
                        IsReadFind = true;
                        break;
                    }
                }

                if (IsReadFind)
                {
                    break;
                }
            }

            //まだ未読がみつかっていない場合
            if (!IsReadFind)
            {
                // With everything read it falls back to the very first entry and returns it
                // without changing any flag, so the cycle restarts from the top.
                foreach (KeyValuePair<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> dicInfo in notifyList)
                {
                    if (dicInfo.Value == null || dicInfo.Value.Count <= 0)
                    {
                        continue;
                    }

                    popInfo = dicInfo.Value[0];

                    break;
                }
            }

            // Fires the all-read event when this pop took the last unread entry, and again on
            // every later pop while all entries stay read.
            if (IsAllRead())
            {
                if (AllReadNotifyEvent != null)
                {
                    AllReadNotifyEvent();
                }
            }

            return popInfo;
        }

        /// <summary>
        /// 次の呟き情報を読みます
        /// </summary>
        /// <param name="prevInfo">前回の呟き情報</param>
        /// <returns>呟き情報</returns>
        public static PecoNotifyInfo ReadNextInfo(PecoNotifyInfo prevInfo)
        {
            if (IsEmpty())
            {
                return null;
            }

            // Advances by position and then marks the result read; the all-read event fires only
            // when this read turned the last unread entry.
            PecoNotifyInfo nextInfo = GetNextInfo(prevInfo);

            if (nextInfo != null)
            {
                if (!nextInfo.isRead)
                {
                    nextInfo.isRead = true;

                    if (IsAllRead())
                    {
                        if (AllReadNotifyEvent != null)
                        {
                            AllReadNotifyEvent();
                        }
                    }
                }
            }

            return nextInfo;
        }

        /// <summary>
        /// 次情報を取得します
        /// </summary>
        /// <param name="prevInfo">前回の呟き情報</param>
        /// <returns>呟き情報</returns>
        public static PecoNotifyInfo GetNextInfo(PecoNotifyInfo prevInfo)
        {
            if (IsEmpty())
            {
                return null;
            }

            bool nextFlag = false;
            PecoNotifyInfo nextInfo = null;
            foreach (KeyValuePair<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> dicInfo in notifyList)
            {
                if (dicInfo.Value == null || dicInfo.Value.Count <= 0)
                {
                    continue;
                }

                foreach (PecoNotifyInfo info in dicInfo.Value)
                {
                    if (nextFlag)
                    {
                        nextInfo = info;
                        break;
                    }

                    // Matching is by reference, not Equals, so prevInfo must be the stored
                    // instance; an entry held from before a rebuild matches nothing.
                    if ((object)info == (object)prevInfo)
                    {
                        nextFlag = true;
                    }
                }

                // The entry after prevInfo may sit in a later type's list, because nextFlag
                // carries over from one type to the next.
                if (nextInfo != null)
                {
                    return nextInfo;
                }
            }

            // Wraps to the first entry when prevInfo was last, not found or null; e.g. with
            // entries Q1 and F1 and prevInfo F1, the result is Q1.
            foreach (KeyValuePair<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> dicInfo in notifyList)
            {
                if (dicInfo.Value == null || dicInfo.Value.Count <= 0)
                {
                    continue;
                }

                nextInfo = dicInfo.Value[0];
                return nextInfo;
            }
            return null;
        }

        /// <summary>
        /// 空かどうかを返します
        /// </summary>
        /// <returns>空の場合はtrue</returns>
        public static bool IsEmpty()
        {
            // Counts entries, so a store holding only empty lists is empty.
            return (GetCount() <= 0);
        }

        /// <summary>
        /// 呟き情報保存数を返します
        /// </summary>
        /// <returns>保存数</returns>
        public static int GetCount()
        {
            int count = 0;
            foreach (KeyValuePair<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> info in notifyList)
            {
                if (info.Value == null)
                {
                    continue;
                }

                count += info.Value.Count;
            }

            return count;
        }

        /// <summary>
        /// Returns the first entry of the lowest-ordered type that has any entries, read or not,
        /// and null when there is none.
        /// </summary>
        public static PecoNotifyInfo GetFirst() 
        {
            foreach (KeyValuePair<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> info in notifyList)
            {
                if (info.Value == null)
                {
                    continue;
                }

                if (info.Value.Count > 0)
                    return info.Value[0];
            }
            return null;
        }

        /// <summary>
        /// 全ての呟き情報が既に読まれているかどうか
        /// </summary>
        /// <returns>全て既読の場合はtrue</returns>
        public static bool IsAllRead()
        {
            // True as well for an empty store, since there is nothing unread to find.
            foreach (KeyValuePair<PecoNotifyInfo.NotifyType, List<PecoNotifyInfo>> dicInfo in notifyList)
            {
                if (dicInfo.Value == null)
                {
                    continue;
                }

                foreach (PecoNotifyInfo info in dicInfo.Value)
                {
                    if (!info.isRead)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds one Harvest entry per seed. It is skipped when the farm is closed or when any farm
        /// entry already has this seed id in value2; AddNotify then fires AddNotifyEvent.
        /// </summary>
        public static void AddFarmHarvestNotify(MyYardData data) 
        {
            if(!LevelLimitData.IsOpen("Farm", false))
                return;

            if (notifyList.ContainsKey(PecoNotifyInfo.NotifyType.Farm))
            {
                foreach (PecoNotifyInfo info in notifyList[PecoNotifyInfo.NotifyType.Farm])
                {
                    if (info.value2 == data.seed_id)
                        return;
                }
            }
            PecoNotifyInfo Pinfo = new PecoNotifyInfo(PecoNotifyInfo.NotifyType.Farm, "Harvest", data.seed_id, string.Empty);
            AddNotify(Pinfo);
        }

        static void ClearFarmHarvestNotify(MyYardData data) 
        {
            // Clears every farm entry, including Empty and Upgrade entries, not only this yard's
            // harvest.
            ClearNotify(PecoNotifyInfo.NotifyType.Farm);
        }

        static void ClearNotify(PecoNotifyInfo.NotifyType notifyType) 
        {
            if (!notifyList.ContainsKey(notifyType))
                return;

            // The key stays with an empty list, so IsContain reports false and GetNotify returns
            // the empty list.
            notifyList[notifyType].Clear();

            // Fires the all-read event only when the whole store ended up empty, not when the
            // remaining entries are merely read.
            if (IsEmpty() && AllReadNotifyEvent != null) {
                AllReadNotifyEvent();
            }
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes show up in the store; returns
        /// null when the type was never added.
        /// </summary>
        public static List<PecoNotifyInfo> GetNotify(PecoNotifyInfo.NotifyType notifyType) 
        {
            if (!notifyList.ContainsKey(notifyType))
                return null;

            return notifyList[notifyType];
        }

        static void ClearThiefNotify(MyYardData data)
        {
            ClearNotify(PecoNotifyInfo.NotifyType.Thief);
        }

	public static void RemoveNotification(PecoNotifyInfo info)
	{
	    // Removes the first entry List.Remove finds equal by Equals; no event fires, even if the
	    // store becomes empty or all read.
	    if (!notifyList.ContainsKey(info.type))
		return;

	    var list = notifyList[info.type];
	    list.Remove(info);
	}

        /// <summary>
        /// 指定した種類の通知が含んでいるか
        /// </summary>
        public static bool IsContain(PecoNotifyInfo.NotifyType type)
        {
	    // False both when the type was never added and when its list was cleared.
	    if (!notifyList.ContainsKey(type))
		return false;

            if (notifyList[type].Count <= 0)
                return false;

            return true;
        }
}
