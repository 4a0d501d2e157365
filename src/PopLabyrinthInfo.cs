/*
 * Stage detail popup. InitData fills the clear mark, difficulty bar, up to five enemy slots, the
 * reward preview and a ranking list from LabyrinthScene.CurLabyrinthInfo. The reward button sends
 * REQ_LabyrinthReward, and On_Reward hands the server's reply to a sequence per reward type.
 * Monster and item rewards fade out and close the lobby and labyrinth panels while a gacha effect
 * plays, then reopen them. m_GachaEff is shared between those sequences and the fade callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopLabyrinthInfo : Panel
{
    /// <summary>
    /// Pixel width per difficulty grade; grade 3 gives a 96-wide grade sprite.
    /// </summary>
    private int _size = 32;

    LabyrinthInfo _labyrinthInfo;
    int _labyrinth_id;
    bool _labyrinth_clear;
    bool _labyrinth_reward;
        
    public UISprite _sprClear;
    public UISprite _sprGrade;

    string showBoss;
    List<string> showMonsterList;
    public InvenCharacter[] _Monsters = new InvenCharacter[5];

    public GameObject _rewardGold;
    public GameObject _rewardCrystal;
    public GameObject _rewardMonster;
    public GameObject _rewardItem;
    public GameObject _rewardComplete;

    public UILabel _rewardCount;
    public UISprite _rewardCountBg;

    public GameObject _canReward;

    List<LabyrinthRankSlot> _rankList = new List<LabyrinthRankSlot>();

    public UIScrollView _scrollView;
    public UIGrid _scrollGrid;
    public GameObject btnEnterObj;

    private GachaEffect m_GachaEff;

    /// <summary>
    /// The back key closes the popup only while it is active; removing the handler in both
    /// OnDisable and OnDestroy keeps it from outliving the popup.
    /// </summary>
    void OnEnable()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, Close);
    }

    void OnDisable()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, Close);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, Close);
    }

    public void ClearReward(bool end_clear)
    {
        // Hides the enter button when end_clear is true and shows it otherwise.
        btnEnterObj.SetActive(!end_clear);
    }

    public string GetOriginalMonster(string monsterName)
    {
        if (monsterName.IsNullOrEmpty())
            return string.Empty;

        // Strips every "_1" to "_9" wherever they occur, so "Golem_3" becomes "Golem"; null or
        // empty input gives an empty string.
        return monsterName.Replace("_1", string.Empty).Replace("_2", string.Empty).Replace("_3", string.Empty).Replace("_4", string.Empty).Replace("_5", string.Empty).Replace("_6", string.Empty).Replace("_7", string.Empty).Replace("_8", string.Empty).Replace("_9", string.Empty);
    }

    public void InitData(int id, bool clear, bool reward, List<LabyrinthRankInfo> rankList)
    {
        EventManager.dispatchEvent("OnOpenPopLabyrinthInfo", null);
        _labyrinth_id = id;
        _labyrinth_clear = clear;
        _labyrinth_reward = reward;

        // Stage data comes from LabyrinthScene.CurLabyrinthInfo rather than a lookup by id, so the
        // caller must set it to the stage matching id first.
        _labyrinthInfo = LabyrinthScene.CurLabyrinthInfo;

        TELSAVAN.Log(id + " - " + clear + " - " + reward);
        //클리어 여부
        if (_labyrinth_clear)
            _sprClear.gameObject.SetActive(true);
        else
            _sprClear.gameObject.SetActive(false);

        //난이도
        _sprGrade.width = _size * _labyrinthInfo.Grade;
            
        //몬스터
        List<string> CharIds = new List<string>();
        // Ids from regular and boss monsters are merged, with duplicates kept once.
        foreach (LabyrinthInfo._Monster m in _labyrinthInfo.Monsters)
            CharIds.Add(m.Id);

        foreach (LabyrinthInfo._Monster b in _labyrinthInfo.Boss.Monsters)
            CharIds.Add(b.Id);

        IEnumerable<string> list = CharIds.Select(monster => monster).Distinct();

        showMonsterList = list.ToList();

        //보스
        showBoss = _labyrinthInfo.Boss.Id;

        //Box 초기화
        foreach (InvenCharacter invenChr in _Monsters)
            invenChr.gameObject.SetActive(false);

        int showMonsterNumber = showMonsterList.Count;
        // There are exactly five slots: a stage with fewer monsters hides the rest, and monsters
        // past the fifth are not shown. Slot 0 is tagged IsBoss in the stat data handed to the
        // slot.
        for (int i = 0; i < 5; ++i)
        {
            if (_labyrinthInfo.Monsters.Length <= i)
            {
                _Monsters[i].gameObject.SetActive(false);
                continue;
            }
            _Monsters[i].gameObject.SetActive(true);

            JSONObject statData = new JSONObject();
            statData.AddField("Grade", _labyrinthInfo.Monsters[i].Grade);
            statData.AddField("Level", _labyrinthInfo.Monsters[i].Level);
            if ( i == 0 ) 
                statData.AddField("IsBoss", true);
            else
                statData.AddField("IsBoss", false);

            _Monsters[i]._statData = statData;

            _Monsters[i].SetEnemyData(_labyrinthInfo.Monsters[i].Id, null, string.Empty);
            _Monsters[i].setGrade(_labyrinthInfo.Monsters[i].Grade);
            _Monsters[i].setTopString(_labyrinthInfo.Monsters[i].Level.ToString());
        }

        //보상
        _rewardGold.SetActive(false);
        _rewardCrystal.SetActive(false);
        _rewardMonster.SetActive(false);
        _rewardItem.SetActive(false);
        _rewardComplete.SetActive(false);
        _rewardCountBg.gameObject.SetActive(false);

        // A reward already collected shows only the complete marker; otherwise the popup shows the
        // icon for the reward type with its count. An unmatched RewardType shows the count
        // background with no icon and leaves _rewardCount's text unchanged.
        if (reward)
            RewardComplete();

        else
        {
            _rewardCountBg.gameObject.SetActive(true);
            switch (_labyrinthInfo.Reward.RewardType)
            {
                case "Gold":
                    _rewardGold.SetActive(true);
                    _rewardCount.text = _labyrinthInfo.Reward.Count.ToString();
                    break;
                case "Crystal":
                    _rewardCrystal.SetActive(true);
                    _rewardCount.text = _labyrinthInfo.Reward.Count.ToString();
                    break;
                case "Monster":
                    _rewardMonster.SetActive(true);
                    InvenCharacter invenChr = _rewardMonster.GetComponentInChildren<InvenCharacter>();
                    invenChr.SetMonsterData(_labyrinthInfo.Reward.Id, null, string.Empty);
                    _rewardCount.text = _labyrinthInfo.Reward.Count.ToString();
                    break;
                case "Material":
                    _rewardItem.SetActive(true);
                    InvenItemInfo invenIt = _rewardItem.GetComponentInChildren<InvenItemInfo>();
                    invenIt.SetData(_labyrinthInfo.Reward.Id, 0, null, string.Empty);
                    _rewardCount.text = _labyrinthInfo.Reward.Count.ToString();
                    break;
            }
        }

        //보상 버튼
        _canReward.SetActive(false);
        // The claim button appears only for a cleared stage whose reward is still uncollected.
        if (clear && !reward) // 클리어, 아직 안받은상태
            _canReward.SetActive(true);

        // 랭킹
        foreach (LabyrinthRankInfo rank in rankList)
            CreateRankSlot(rank);

        // Three blank rows follow the real ranking entries.
        for (int i = 0; i < 3; ++i)
            CreateRankSlot(null);

        this.StartCoroutine(UpdateGrid());
    }

    /// <summary>
    /// Each call instantiates a row under the grid, fills it and keeps it in _rankList.
    /// </summary>
    void CreateRankSlot(LabyrinthRankInfo rank)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Labyrinth/LabyrinthRankSlot", typeof(GameObject));
        prefab = NGUITools.AddChild(_scrollGrid.gameObject, prefab);

        LabyrinthRankSlot rankSlot = prefab.GetComponent<LabyrinthRankSlot>();
        rankSlot.SetData(rank);

        _rankList.Add(rankSlot);
    }

    IEnumerator UpdateGrid()
    {
        // Waits for the next physics step, then lays the rows out and pins the grid at y 42.
        yield return new WaitForFixedUpdate();

        _scrollGrid.Reposition();
        _scrollGrid.transform.localPosition = new Vector3(0, 42, 0);
    }

    /// <summary>
    /// Hides every reward part and clears the count before showing only the complete marker, so it
    /// gives the same result from any earlier state.
    /// </summary>
    void RewardComplete()
    {
        _rewardGold.SetActive(false);
        _rewardCrystal.SetActive(false);
        _rewardMonster.SetActive(false);
        _rewardItem.SetActive(false);
        _rewardComplete.SetActive(false);
        _rewardCountBg.gameObject.SetActive(false);
        _rewardCount.text = string.Empty;

        _rewardComplete.SetActive(true);
    }

    void On_Reward(int rcode, JSONObject data)
    {
        // rcode 0 means success. The key read from data follows the stage's RewardType: gold and
        // crystal are new totals, and monster and material are JSON objects.
        if (rcode == 0)
        {
            switch (_labyrinthInfo.Reward.RewardType)
            {
                case "Gold":
                    StartCoroutine(Seq_GoldReward((int)data["gold"].n));
                    break;
                case "Crystal":
                    int crystal = (int)data["crystal"].n;
                    int d_crystal = crystal - PlayerHeros.Crystal;
                    StartCoroutine(Seq_CrystalReward(crystal));
                    break;
                case "Monster":
                    StartCoroutine(Seq_MonsterReward(data["monster"]));
                    break;
                case "Material":
                    StartCoroutine(Seq_ItemReward(data["material"]));
                    break;
            }
        }
        else
        {
            // Any other rcode is only logged; the claim button stays hidden.
            TELSAVAN.LogError("reward failed! = " + data.ToString());
        }
    }

    public void OnClick_Close()
    {
        Close();
        // The popup is destroyed after closing, so each instance is shown once.
        UnityEngine.Object.Destroy(gameObject);
    }

    public void OnClick_Reward()
    {
        TELSAVAN.LogWarning("OnClick_Reward");
        //reward
        if (_labyrinth_clear)
        {
            // Only a cleared stage sends the request, and the button is hidden as soon as it is
            // sent, so no second request goes out before the reply.
            ClientNet.webServer.REQ_LabyrinthReward(_labyrinth_id, On_Reward);
            _canReward.SetActive(false);
        }
    }

    public void OnClick_Enter()
    {
        // Entering forwards this popup's stage id to the scene.
        LabyrinthScene.instance.OnEnter(_labyrinth_id);
    }

    // 보상 받는 시퀀스
    private IEnumerator Seq_GoldReward(int gold)
    {
        // The server sends the new total, so the gain is computed before it is stored. Holding 500
        // and receiving 800 shows 300; the crystal sequence works the same way.
        int d_gold = gold - PlayerHeros.Gold;
        PlayerHeros.Gold = gold;

        popMsgBox.Pop(LocalizeManager.Translate("골드 보상") + "  " + d_gold, "MT_OK");
        TELSAVAN.Log("REWARD GOLD = " + d_gold);
        RewardComplete();

        yield return null;
    }

    private IEnumerator Seq_CrystalReward(int crystal)
    {
        int d_crystal = crystal - PlayerHeros.Crystal;
        PlayerHeros.Crystal = crystal;

        popMsgBox.Pop(LocalizeManager.Translate("크리스탈 보상") + "  " + d_crystal, "MT_OK");
        TELSAVAN.Log("REWARD CRYSTAL = " + d_crystal);
        RewardComplete();

        yield return null;
    }

    private IEnumerator Seq_MonsterReward(JSONObject item)
    {
        // A null payload is logged and ends the sequence with no reward effect.
        if (item == null)
        {
            TELSAVAN.Log("ItemReward is null");
            yield break;
        }

        // The monster joins the owned list before any effect plays.
        AllyMonster allyMon = PlayerHeros.JsonToAllyMonster(item);
        PlayerAllyMonList.AddMon(allyMon);

        GameObject g = null;
        g = NGUIScene.AddChild("Prefabs/UI/GachaPrefab", true);
        m_GachaEff = g.GetComponent<GachaEffect>();
        m_GachaEff.setData(allyMon, false);
        m_GachaEff.gameObject.SetActive(false);

        // When the fade finishes it calls On_StartRewardEffect, and the wait indicator covers the
        // screen until then.
        AutoFade.StartFade(new Color(39, 32, 17), On_StartRewardEffect);
        WaitPrgs.show(true, false);

        TELSAVAN.Log("REWARD MONSTER = " + allyMon.Id);

        yield return null;
    }

    private IEnumerator Seq_ItemReward(JSONObject item)
    {
        if (item == null)
        {
            TELSAVAN.Log("ItemReward is null");
            yield break;
        }

        InvenItem invenItem = null;
        string item_type = item["type"].str;
        bool isUpdate = false;

        // The type picks the converter: Weapon, Armor, accessory types or material types, and only
        // materials are added with isUpdate true. Unknown types log and stop before the inventory
        // or quests change.
        if (item_type == "Weapon")
        {
            invenItem = PlayerHeros.JsonToWeaponItem(item);
        }
        else if (item_type == "Armor")
        {
            invenItem = PlayerHeros.JsonToArmorItem(item);
        }
        else if (AccessoryItem.isAccessoryType(item_type))
        {
            invenItem = PlayerHeros.JsonToAccessoryItem(item);
        }
        else if (MaterialItem.isMaterialType(item_type))
        {
            invenItem = PlayerHeros.JsonToMaterialItem(item);
            isUpdate = true;
        }
        else
        {
            Debug.LogWarning("unknown item type = " + item_type);
            yield break;
        }

        // The item enters the inventory before quests are refreshed and before the effect is
        // built.
        PlayerInventory.AddItemCheckQuest(invenItem, isUpdate);
        QuestManager.updateQuestWithTemporary(null);

        GameObject g = null;
        g = NGUIScene.AddChild("Prefabs/UI/GachaPrefab", true);
        m_GachaEff = g.GetComponent<GachaEffect>();
        m_GachaEff.setData(invenItem);
        m_GachaEff.gameObject.SetActive(false);

        AutoFade.StartFade(new Color(39, 32, 17), On_StartRewardEffect);
        WaitPrgs.show(true, false);

        TELSAVAN.Log("REWARD ITEM = " + item["id"].str);

        yield return null;
    }

    /// <summary>
    /// After the fade this marks the reward complete, hides the wait indicator and this popup,
    /// closes the lobby if present and the labyrinth panel, and then plays the gacha effect.
    /// </summary>
    private void On_StartRewardEffect()
    {
        RewardComplete();
        WaitPrgs.hide();
        gameObject.SetActive(false);

        LobbyMain lm = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (lm != null)
            lm.Close();

        LabyrinthPanel lp = (LabyrinthPanel)NGUIScene.GetPanel("LabyrinthPanel");
        lp.Close();

        m_GachaEff.ShowEffect(On_EndRewardEffect);
    }

    /// <summary>
    /// Reverses On_StartRewardEffect: reopens the labyrinth panel and the lobby with its Store item
    /// hidden, then shows this popup again.
    /// </summary>
    private void On_EndRewardEffect()
    {
        LabyrinthPanel lp = (LabyrinthPanel)NGUIScene.GetPanel("LabyrinthPanel");
        lp.Open();

        LobbyMain lm = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (lm != null)
        {
            lm.Open();
            lm.HideItem(UIType.Store);
        }
        gameObject.SetActive(true);
    }
}
