/*
 * Runs a popup where the player feeds material items to an ally monster to raise its experience.
 * Start fills a grid with every inventory material that carries experience, and selections pass
 * through AddItem and RemoveItem into the material panel. UpdatePrgs then recomputes the projected
 * gain, applies the guild "MonsterGrow" percentage and caps the result at the player's level.
 * OnClickReinforce merges the filled slots into a JSON request. On success, On_Recv starts
 * ShowEffect, which animates the bars, deducts the spent items and rebuilds the monster from the
 * response. SetData must run before any selection, because UpdatePrgs and canAddMaterial read
 * _monInfo, addExp and isLevelup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopAllyMonReinforce : MonoBehaviour
{
    public UIButton m_btnReinforce;
    public UIButton m_btnClose;
    public InvenCharacter _charIcon;
    public UILabel _title;
    /// <summary>
    /// Text is "Lv." plus a level; its TweenAlpha pulses while a level-up is projected.
    /// </summary>
    public UILabel _level;            // mon level
    public UILabel _attribute;
    /// <summary>
    /// Shows the remaining experience followed by a localized suffix, or "MAX" when capped, or
    /// nothing.
    /// </summary>
    public UILabel _nextExp;
    public UISprite _disablePanel;
    /// <summary>
    /// Fraction of the current level already earned; ShowEffect fills it toward _prgsBar during the
    /// animation.
    /// </summary>
    public UIProgressBar _currentPrgsBar;
    /// <summary>
    /// Projected fraction after the selected materials; forced to 1.0 when the projected level
    /// would pass the player's level.
    /// </summary>
    public UIProgressBar _prgsBar;
    public AllyMonReinforceMaterial _reinforceMaterial;
    public AllyMonReinforceResult _reinforceResult;
    public UIWidget      _guildBuff;
    public BuffIcon      _guildBuffIcon;

    //---------------------------------------------
    public List<InvenItemInfo> _InvenItemUIList = new List<InvenItemInfo>();
    public UIGrid _scrollGrid;

    /// <summary>
    /// Set only by SetBasicData; null until SetData is called.
    /// </summary>
    AllyMonster _monInfo;
    public static PopAllyMonReinforce g_Inst;
    /// <summary>
    /// Stays false until Start has filled the grid; Awake resets it for each new popup.
    /// </summary>
    static public bool InitListData = false;
    /// <summary>
    /// True from a successful server response until ShowEffect finishes; while true,
    /// OnClickReinforce ignores clicks.
    /// </summary>
    bool b_EffectProgress = false;
    /// <summary>
    /// Written by UpdatePrgs whenever the projected level differs from the monster's level; read by
    /// On_Recv and ShowEffect.
    /// </summary>
    bool isLevelup = false;

    /// <summary>
    /// Set after any successful reinforce; nothing here clears it.
    /// </summary>
    public static bool IsReinforce = false;

    /// <summary>
    /// Linear search by Id, not UID, so the first stack with that Id wins; returns null when none
    /// matches.
    /// </summary>
    public InvenItemInfo GetInvenItem(string id)
    {
        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            if (_InvenItemUIList[i]._invenItem.Id == id)
                return _InvenItemUIList[i];
        }
        return null;
    }

    void Awake()
    {
        g_Inst = this;
        InitListData = false;
    }

	void Start ()
	{
        UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0.0f, 1.0f);	

		//inventory init
		for(int i=0 ; i < PlayerInventory.InvenItemList.Count ; i++)
		{
            // Only material items with nonzero Exp are listed; other inventory items are skipped.
            MaterialItem item = PlayerInventory.InvenItemList[i] as MaterialItem;
            if (item != null && item.Exp != 0)
                AddItem(item);
		}

        _scrollGrid.Reposition();

        _reinforceResult.gameObject.SetActive(false);
        _reinforceMaterial.gameObject.SetActive(true);
        _disablePanel.gameObject.SetActive(false);

        InitListData = true;

        // Hides PopCharInfo while this popup is open; OnDestroy shows it again and undoes the
        // back-key subscription.
        UI_Utill.SetActive<PopCharInfo>(false);
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
        UI_Utill.SetActive<PopCharInfo>(true);
        g_Inst = null;
    }

    public void OnClickCancel()
    {
        OnClickClose();
    }

    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        NGUITools.Destroy(this.gameObject);
    }

    public void OnBtnHelp()
    {
        // Toggles the help panel found at a fixed child path.
        Transform trans = transform.Find("leftPop/HelpPanel");

        if (trans.gameObject.activeSelf)
            trans.gameObject.SetActive(false);
        else
            trans.gameObject.SetActive(true);
    }

	public void AddItem( MaterialItem info ){

        // Loads the item prefab, creates it under the grid, shrinks it to 0.7 scale and registers
        // it in _InvenItemUIList.
        GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        prefab = NGUITools.AddChild(_scrollGrid.gameObject, prefab);
        InvenItemInfo go = prefab.GetComponent<InvenItemInfo>();
        go.SetData(info, this.gameObject, "allyMonReinforceInven");
		go.setEquip(false);
        Vector3 newScale = go.transform.localScale;
        newScale.x = 0.7f;
        newScale.y = 0.7f;
        go.transform.localScale = newScale;
        _InvenItemUIList.Add(go);
	}

    
    /// <summary>
    /// Hides the result view and rebuilds the panel through SetData, using the _monInfo that
    /// ShowEffect already replaced.
    /// </summary>
    public void OnClickResultConfirm()
    {
        TELSAVAN.Log("OnClickResultConfirm");

        _disablePanel.gameObject.SetActive(false);

        MonsterAllyInfo data = MonsterAllyData.GetData(_monInfo.Id);

        _reinforceResult.gameObject.SetActive(false);

        SetData(_monInfo);
    }

    public void OnClickReinforce()
    {
        if (b_EffectProgress)
            return;

        JSONObject kiJson = new JSONObject();
        JSONObject kiArray = new JSONObject(JSONObject.Type.ARRAY);
        Dictionary<string, JSONObject> dicUsedItem = new Dictionary<string, JSONObject>();
        // Scans the first ten material slots and skips inactive ones. Slots sharing a UID merge
        // into one entry, so slots A, A, B become [{item_id:A,count:2},{item_id:B,count:1}].
        for (int i = 0; i < 10; i++)
        {
            InvenItemInfo item = _reinforceMaterial._needItems[i];
            if (!UI_Utill.IsActive(item.gameObject))
                continue;

            JSONObject matItem = null;
            if (dicUsedItem.ContainsKey(item._invenItem.UID))
            {
                matItem = dicUsedItem[item._invenItem.UID];
                matItem["count"].n += 1;
            }
            else
            {
                matItem = new JSONObject(JSONObject.Type.OBJECT);
                matItem.AddField("item_id", item._invenItem.UID);
                matItem.AddField("count", 1);
                dicUsedItem[item._invenItem.UID] = matItem;
            }
        }

        // With no filled slot, no request is sent.
        if (dicUsedItem.Count == 0)
            return;
        foreach(KeyValuePair<string, JSONObject> e in dicUsedItem)
        {
            kiArray.Add(e.Value);
        }
        kiJson.AddField("data", kiArray);

		// Sends the monster UID and the serialized material list; On_Recv handles the reply.
		ClientNet.webServer.REQ_AllyGrow (_monInfo.UID, kiJson.ToString(), On_Recv);
    }

    #region Method
    /// <summary>
    /// Animates from the old experience to the new one, then applies the consumed items and the
    /// server's monster data.
    /// </summary>
    IEnumerator ShowEffect(JSONObject mob)
    {
        _reinforceResult.SetBeforeData(_monInfo);

        int StartLevel = _monInfo.LV;

        MonsterAllyInfo info = MonsterAllyData.GetData(_monInfo.Id);
        float fValue = 0.0f;
        int nMin = 0, nMax = 0;

        UI_Utill.CaclMonsterExp(_monInfo.EXP, out fValue, out nMin, out nMax);
        _currentPrgsBar.value = fValue;

        // Local copy of isLevelup. When a level-up is expected, the target is a full bar first,
        // and later levels are stepped through inside the loop.
        bool bLevelUp = isLevelup;
        if (bLevelUp)
            _prgsBar.value = 1.0f;   
        int nLeft = nMax - _monInfo.EXP;
        _nextExp.text = nLeft.ToString() + LocalizeManager.Translate(" 남음");

        int nRange = nMax - nMin;

        // Each frame adds deltaTime*2, so one full bar takes about half a second.
        while (true)
        {
            yield return null;
            
            _currentPrgsBar.value += Time.deltaTime * 2f;
			
            // On reaching the target while levelling, the overflow wraps into the next bar, the
            // shown level rises, and the tween and sound play.
            if (_currentPrgsBar.value >= _prgsBar.value)
            {
                if (bLevelUp)
                {
                    _currentPrgsBar.value -= _prgsBar.value;
                    StartLevel++;

                    _level.gameObject.GetComponent<TweenScale>().enabled = true;
                    _level.gameObject.GetComponent<TweenScale>().ResetToBeginning();
                    _level.gameObject.GetComponent<TweenScale>().PlayForward();

                    AudioLive.PlayClip("UI_LvUp_Monster");

                    if (StartLevel == 0)
                    {
                        _level.text = string.Empty;
                        _nextExp.text = string.Empty;
                        break;
                    }
                    else
                    {
                        _level.text = "Lv." + StartLevel.ToString();

                        UI_Utill.CaclMonsterExpMinMax(StartLevel, out nMin, out nMax);
                        // If the total experience fits below the next level's maximum, the bar
                        // switches to its final partial target. If the shown level has reached the
                        // player's level, it stops full. Otherwise _prgsBar stays 1.0 and another
                        // full level animates.
                        if (_monInfo.EXP + addExp < nMax)
                        {
                            nRange = nMax - nMin;
                            bLevelUp = false;

                            UI_Utill.CaclMonsterExp(_monInfo.EXP + addExp, out fValue, out nMin, out nMax);
                            _prgsBar.value = fValue;

                            // The remainder comes from the bar fraction; for example, a range of
                            // 100 at 0.25 shows 75.
                            nLeft = Mathf.FloorToInt(nRange * (1 - _currentPrgsBar.value));
                            _nextExp.text = string.Format("{0}{1}", nLeft.ToString(), LocalizeManager.Translate(" 남음"));
                        }
                        else if (StartLevel >= PlayerHeros.Player.Status.LV)
                        {
                            bLevelUp = false;
                            _currentPrgsBar.value = 1.0f;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a level-up, the bar snaps to its target and shows the exact
                    // remainder from the real numbers.
                    _currentPrgsBar.value = _prgsBar.value;
                    nLeft = nMax - (_monInfo.EXP + addExp);
                    _nextExp.text = string.Format("{0}{1}", nLeft.ToString(), LocalizeManager.Translate(" 남음"));
                    break;
                }
            }
            else
            {
                nLeft = Mathf.FloorToInt(nRange * (1 - _currentPrgsBar.value));
                _nextExp.text = string.Format("{0}{1}", nLeft.ToString(), LocalizeManager.Translate(" 남음"));
            }
        }
        // Every checked entry loses its selected count in both the grid and PlayerInventory. An
        // empty entry is destroyed and removed, and k-- keeps the next entry from being skipped.
        for (int k = 0; k < _InvenItemUIList.Count; k++)
        {

            InvenItemInfo item = _InvenItemUIList[k];
            if (item.isChecked() )
            {
                item.setCount(item.getCount() - item.getSelectCount());
                PlayerInventory.RemoveMaterialItem(item._invenItem.UID, item.getSelectCount());
                item.setCheck(false);
                item.setSelectCount(0);
               
                if (item.getCount() <= 0) {
                    NGUITools.Destroy(item.gameObject);
                    _InvenItemUIList.RemoveAt(k);
                    k--;
                }
            }
        }

		// Finds the owned monster by the response's item_id, overwrites it from the JSON and
		// recomputes its stats.
		AllyMonster mon = PlayerAllyMonList.GetMon (mob ["item_id"].str,false);
		mon =PlayerHeros.JsonToAllyMonster (mob,mon);
		mon.UpdateStat ();	mon.Actor.CalcEquipedStat ();

        PopCharInfo infoPop = UI_Utill.GetComponentFromRoot<PopCharInfo>();
        if (infoPop != null)
        {
            infoPop.SetData(mon);
        }

		// Captured before SetData, because SetData reaches UpdatePrgs, which rewrites isLevelup.
		bool levelup = isLevelup;
        {
            SetData(mon);
			if(levelup){
            _charIcon.SetAllyData(mon, gameObject, "icon");
            _reinforceResult.SetAfterData(mon);
            _reinforceResult.gameObject.SetActive(true);
            _reinforceMaterial.gameObject.SetActive(false);
            isLevelup = false;
			}
        }

        // Clears the slots, unlocks the reinforce button, refreshes the party popup and red dots,
        // and hides the wait indicator that On_Recv showed.
        _reinforceMaterial.init();
        _scrollGrid.Reposition();
        b_EffectProgress = false;

        PopPartyManager popParty = UI_Utill.GetComponentFromRoot<PopPartyManager>();
        if (popParty != null)
			popParty.UpdateData();
        
        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopPartyManager>());
        WaitPrgs.hide();
        yield return null;
    }

    /// <summary>
    /// Only rcode 0 is handled; any other code does nothing and leaves b_EffectProgress false.
    /// </summary>
    public void On_Recv(int rcode, JSONObject data)
    {
        if(rcode == 0)
        {
            b_EffectProgress = true;

            // On a level-up, the disable panel blocks input until OnClickResultConfirm, and the
            // label shows the old level without pulsing.
            if (isLevelup)
            {
                _disablePanel.gameObject.SetActive(true);
                _level.text = "Lv." + _monInfo.LV.ToString();
                _level.gameObject.GetComponent<TweenAlpha>().enabled = false;
                _level.gameObject.GetComponent<UIWidget>().alpha = 1f;
                _level.color = Color.white;

                QuestManager.updateQuestEvent("MonsterUp", 1);
            }

            JSONObject mob = data["monster"];

            // Stops the flicker on the bar's first child so the animation displays steadily.
            _prgsBar.transform.GetChild(0).gameObject.GetComponent<TweenAlpha>().enabled = false;
            _prgsBar.transform.GetChild(0).gameObject.GetComponent<UIWidget>().alpha = 1f;
            WaitPrgs.show();
            StartCoroutine(ShowEffect(mob));

            IsReinforce = true;
        }
    }

    void SetBasicData(AllyMonster monInfo)
    {
        _monInfo = monInfo;
        _charIcon.SetAllyData(monInfo ,gameObject, "icon");
        MonsterAllyInfo data = MonsterAllyData.GetData(monInfo.Id);

        if (data != null)
        {
            _title.text = data.Name;
            _attribute.text = UI_Utill.translateClass(data.Class);
        }

        UpdatePrgs();
    }

    /// <summary>
    /// Guild-boosted experience of the current selection; UpdatePrgs recomputes it and ShowEffect
    /// reads it.
    /// </summary>
    int addExp = 0;
    /// <summary>
    /// Totals the selected experience plus one more addItem, then applies the guild multiplier. It
    /// refuses only when the resulting level would pass the player's level and the projected bar is
    /// already full.
    /// </summary>
    public bool canAddMaterial(MaterialItem addItem)
    {
        int exp = 0;
        float fValue = 0.0f;
        int nMin = 0, nMax = 0;

        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            if (_InvenItemUIList[i].isChecked() )
            {
                MaterialItem item = _InvenItemUIList[i]._invenItem as MaterialItem;
                exp += item.Exp * _InvenItemUIList[i].getSelectCount();
            }
        }
        exp += addItem.Exp;

        float fGuildAddValue = 1.0f;
        if (GuildManager._myGuildInfo != null)
        {
            GuildOwnBuffInfo ownBuff = GuildManager._myGuildInfo.GetBuff("MonsterGrow");
            if (ownBuff != null && ownBuff.level > 0)
            {
                // A buff value of 20 gives a multiplier of 1.2, so 250 experience becomes 300
                // after rounding.
                fGuildAddValue = 1.0f + ownBuff.value / 100f;
            }
        }

        exp = Mathf.RoundToInt(exp * fGuildAddValue);

        int iLevel = UI_Utill.CaclMonsterExp(_monInfo.EXP + exp, out fValue, out nMin, out nMax);

        if( ( iLevel > PlayerHeros.Player.Status.LV ) && ( _prgsBar.value == 1.0f )  )
        {
            return false;
        }

        return true;
    }

    public void UpdatePrgs()
    {
        addExp = 0;

        float fValue = 0.0f;
        int nMin = 0, nMax = 0;

        int originLevel = UI_Utill.CaclMonsterExp2(_monInfo.EXP, out fValue, out nMin, out nMax);
        _currentPrgsBar.value = fValue;

        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            if (_InvenItemUIList[i].isChecked() )
            {
                MaterialItem item = _InvenItemUIList[i]._invenItem as MaterialItem;
                addExp += item.Exp * _InvenItemUIList[i].getSelectCount() ;
            }
        }

        float fGuildAddValue = 1.0f;
        if (GuildManager._myGuildInfo != null)
        {
            GuildOwnBuffInfo ownBuff = GuildManager._myGuildInfo.GetBuff("MonsterGrow");
            if(ownBuff != null && ownBuff.level > 0)
            {
                fGuildAddValue = 1.0f + ownBuff.value / 100f;
            }
        }

        addExp = Mathf.RoundToInt(addExp * fGuildAddValue);

        int iLevel = originLevel;
        // Past the current level's maximum, the level and fraction are recomputed. Otherwise the
        // fraction stays in the current band: min 100, max 200, EXP 120 and addExp 30 give
        // (150-100)/100 = 0.5.
        if (_monInfo.EXP + addExp > nMax)
        {
            iLevel = UI_Utill.CaclMonsterExp2(_monInfo.EXP + addExp, out fValue, out nMin, out nMax);
        }
        else
            fValue = (float)(_monInfo.EXP + addExp - nMin) / (float)(nMax - nMin);

        // The projection never shows a level above the player's; the bar is pinned full instead.
        if (iLevel > PlayerHeros.Player.Status.LV)
        {
            iLevel = PlayerHeros.Player.Status.LV;
            _prgsBar.value = 1.0f;
        }
        else
            _prgsBar.value = fValue;

        {
            // A projected level change empties the current bar, so only the projected bar is
            // visible, and the level label pulses.
            if (_monInfo.LV != iLevel)
            {
                isLevelup = true;
                _currentPrgsBar.value = 0.0f;
                _level.gameObject.GetComponent<TweenAlpha>().enabled = true;
            }
            else
            {
                isLevelup = false;
                _level.gameObject.GetComponent<TweenAlpha>().enabled = false;
                _level.gameObject.GetComponent<UIWidget>().alpha = 1f;
            }
            _level.text = "Lv." + iLevel.ToString();
            int nLeft = nMax - _monInfo.EXP - addExp;

            // "MAX" appears only when the bar is pinned full at exactly the player's level.
            if (_prgsBar.value == 1.0f && PlayerHeros.Player.Status.LV == iLevel)
                _nextExp.text = "MAX";
            else
                _nextExp.text = string.Empty;
        }

    }

    /// <summary>
    /// Shows the guild buff badge only when a guild exists and its "MonsterGrow" buff has level
    /// above zero, and returns to the materials view. The material panel is set before
    /// SetBasicData, which stores _monInfo and runs UpdatePrgs.
    /// </summary>
    public void SetData(AllyMonster monInfo)
    {
        if (GuildManager._myGuildInfo != null)
        {
            GuildOwnBuffInfo ownBuff = GuildManager._myGuildInfo.GetBuff("MonsterGrow");
            if (ownBuff != null && ownBuff.level > 0)
            {
                _guildBuff.gameObject.SetActive(true);
                _guildBuffIcon.SetGuildBuff(ownBuff);
            }
            else
            {
                _guildBuff.gameObject.SetActive(false);
            }
        }
        else
        {
            _guildBuff.gameObject.SetActive(false);
        }

        _reinforceMaterial.gameObject.SetActive(true);
        _reinforceResult.gameObject.SetActive(false);

        _reinforceMaterial.SetData(monInfo);
        SetBasicData(monInfo);
    }
    #endregion


    #region BUTTON EVENT

    /// <summary>
    /// Warns and stops when canAddMaterial refuses. If the material panel accepts the item, the
    /// pick count rises by one, or starts at 1 for an unchecked entry, and the projection updates.
    /// </summary>
    public void AddItem(InvenItemInfo iconUI)
    {
        if (canAddMaterial(iconUI._invenItem as MaterialItem) == false)
        {
            popMsgBox.Pop(LocalizeManager.Translate("User Level 이상 성장금지"), "MT_OK"
                          , null
                          , null
                          );     
            return;
        }

        if (_reinforceMaterial.AddItem(iconUI))
        {
            if (iconUI.isChecked())
                iconUI.setSelectCount(iconUI.getSelectCount() + 1);
            else
                iconUI.setSelectCount(1);

            UpdatePrgs();
        }
    }

    /// <summary>
    /// Removes the item from the panel, unchecks its grid entry and recomputes the projection.
    /// </summary>
    public void RemoveItem(InvenItemInfo iconUI)
    {
        _reinforceMaterial.RemoveItem(iconUI);
        iconUI.setCheck(false);

        UpdatePrgs();
    }

    /// <summary>
    /// Hides the slot and decrements the select count of the first grid entry with the same UID,
    /// then refreshes the projection and the panel.
    /// </summary>
    public void RemoveItemFromPannel(InvenItemInfo iconUI)
    {
        NGUITools.SetActive(iconUI.gameObject, false);

        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            InvenItemInfo item = _InvenItemUIList[i];
            if (item._invenItem.UID == iconUI._invenItem.UID)
            {
                item.setSelectCount(item.getSelectCount() - 1);
                break;
            }
        }

        UpdatePrgs();
        _reinforceMaterial.UpdateData();
    }

    /// <summary>
    /// Empties every material slot and zeroes all grid selections before recomputing.
    /// </summary>
    public void InitMaterial()
    {
        _reinforceMaterial.init();

        //check icon init
        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            InvenItemInfo  item = _InvenItemUIList[i];
            item.setSelectCount(0);
        }

        UpdatePrgs();
        _reinforceMaterial.UpdateData();
    }

    #endregion


}
