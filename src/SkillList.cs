/*
 * Builds a grid of skill slots for an actor by cloning a hidden template. It also shows the
 * player's remaining skill points, counts down to the next free point when none are left, and
 * sells points through a confirmation box. SetData starts SetDataCo, which clears the slots with
 * RemoveAll, adds a slot for each non-Attack skill through AddItem and marks the list clean. Skill
 * point changes arrive through the OnUseSkillPoint event, dispatched by a slot after a successful
 * reply, and through SecTimer ticks while the count is zero. Both listeners are tagged with this
 * object and removed on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillList : MonoBehaviour
{

    public UIGrid _scrollGrid;
    public SkillSlot _slotTemplate;
    public UILabel _lblSkillPoint;

    public UIButton _btnBuyngSkillPoint;


    List<SkillSlot> _iconList = new List<SkillSlot>();

    [HideInInspector]
    public CActor _actor;

    private SkillSlot _selected;


    /// <summary>
    /// RemoveAll and AddItem set this flag and the end of SetDataCo clears it; SetData(CActor)
    /// skips the rebuild while it is false.
    /// </summary>
    bool _listDirty = true;
    MonsterAllyInfo _monInfo;



    void OnDestroy()
    {

        EventManager.removeEventListenerByTag("SecTimer", this);
        EventManager.removeEventListenerByTag("OnUseSkillPoint", this);
    }

    // Use this for initialization
    public void Start ()
    {
        // Shows the buy button only when points are zero, then refreshes the label, which at zero
        // starts the countdown.
        EventManager.addEventListener("OnUseSkillPoint", (ZEvent e)=>
            {
                if (_btnBuyngSkillPoint != null)
                {
                    if (PlayerHeros.SkillPoint == 0)
                    {
                        _btnBuyngSkillPoint.gameObject.SetActive(true);
                    }
                    else
                    {
                        _btnBuyngSkillPoint.gameObject.SetActive(false);
                    }
                }

                UpdateSkillPoint();
            }
            ,this
            );

	}

    public void SetData(CActor actor)
    {
        _actor = actor;
        // Moving the template under this object keeps it out of the grid's children when
        // Reposition runs.
        _slotTemplate.gameObject.SetActive(false);
        _slotTemplate.transform.parent = this.transform;

        // Unity cannot start coroutines on an inactive object, so an inactive list only records
        // the actor.
        if(gameObject.activeSelf == false)
        {
            return;
        }

        UpdateSkillPoint();

        // Once built, a later call, even with another actor, keeps the current slots and only
        // re-clicks the first slot when it is the stored selection.
        if (_listDirty == false)
        {
            if (_iconList.Count > 0 && _iconList[0] == _selected)
            {
                OnClickInven(_iconList[0]);
            }
            return;
        }
      

        if ( gameObject.activeSelf )
            StartCoroutine(SetDataCo(actor.SkillItems));
    }
    public void SetData(MonsterAllyInfo monInfo)
    {
        _monInfo = monInfo;
        _slotTemplate.gameObject.SetActive(false);
        _slotTemplate.transform.parent = this.transform;

        // Unlike the actor overload, this one rebuilds on every call and has no active-object
        // check.
        StartCoroutine(SetDataCo(monInfo.SkillList));
    }

    void UpdateSkillPoint()
    {
        if (_lblSkillPoint == null)
            return;
        // At zero points the label becomes a countdown driven by SecTimer ticks; otherwise it
        // shows the point count and hides the buy button.
        if (PlayerHeros.SkillPoint == 0)
        {
            if (_btnBuyngSkillPoint != null)
            {
                _btnBuyngSkillPoint.gameObject.SetActive(true);
            }

            EventManager.addEventListener("SecTimer", (ZEvent e) =>
                {
                    // When the progress time reaches zero, a point is added locally, the label
                    // shows the new count and this object's SecTimer listener is removed, which
                    // ends the countdown.
                    if (PlayerHeros.SkillPointProgTime == 0)
                    {
                        if (_btnBuyngSkillPoint != null)
                        {
                            _btnBuyngSkillPoint.gameObject.SetActive(false);
                        }

                        PlayerHeros.SkillPoint += 1;
                        _lblSkillPoint.text = LocalizeManager.Translate("남은 스킬 포인트 : {0}", PlayerHeros.SkillPoint);
                        EventManager.removeEventListenerByTag("SecTimer",this);
                    }
                    else
                    {
                        string timeStr = LocalizeManager.Translate("{0} 후에 +1 획득", UI_Utill.SecToTimeStr(PlayerHeros.SkillPointProgTime));
                        _lblSkillPoint.text = timeStr;
                    }
                }
                , this
                );
        }
        else
        {

            if (_btnBuyngSkillPoint != null)
            {
                _btnBuyngSkillPoint.gameObject.SetActive(false);
            }

            _lblSkillPoint.text = LocalizeManager.Translate("남은 스킬 포인트 : {0}", PlayerHeros.SkillPoint);
        }
        
    }

    /// <summary>
    /// All work runs before the single yield, so the list is built during StartCoroutine. Null
    /// entries are logged and skipped, and Attack skills get no slot.
    /// </summary>
    IEnumerator SetDataCo(List<SkillItem> SkillItems)
    {
        RemoveAll();


        for (int i = 0; i < SkillItems.Count; i++)
        {
            var skillItem = SkillItems[i];

            if (skillItem == null)
            {
                TELSAVAN.LogError("skillItem==null");
                continue;
            }
            if (skillItem.SkillType == "Attack")
                continue;

            AddItem(skillItem);
        }

        if (_iconList.Count > 0)
        {
            OnClickInven(_iconList[0]);
        }

        _scrollGrid.Reposition();

        _listDirty = false;
        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);

        yield return null;
    }
    IEnumerator SetDataCo(List<SkillInfo> SkillInfos)
    {
        RemoveAll();


        for (int i = 0; i < SkillInfos.Count; i++)
        {
            var skillInfo = SkillInfos[i];

            if (skillInfo == null)
            {
                TELSAVAN.LogError("skillItem==null");
                continue;
            }
            if (skillInfo.SkillType == "Attack")
                continue;

            var slot = AddItem(skillInfo);

            if (_iconList.Count == 1)
            {
                OnClickInven(_iconList[0]);
            }
        }

        _scrollGrid.Reposition();

        _listDirty = false;
        yield return null;
    }

    /// <summary>
    /// Refreshes the label and every slot in place without rebuilding; slots marked NotUse keep
    /// their state.
    /// </summary>
    public void UpdateData()
    {
        if (_lblSkillPoint != null)
            _lblSkillPoint.text = LocalizeManager.Translate("남은 스킬 포인트 : {0}", PlayerHeros.SkillPoint);

        for(int i = 0; i<_iconList.Count ; i++)
        {
            _iconList[i].UpdateData();
        }
    }

    public void OnClickInven(SkillSlot clicked)
    {
        TELSAVAN.Log("OnClickInven");
    }

    public void OnClickBuySkillpoint()
    {
        // CheckLimit can set requiredLv through the ref parameter. It starts at -1, and a value
        // above 0 selects the VIP prompt when the purchase is not allowed.
        int requiredLv = -1;
		if ( VIP_Manager.CheckLimit("SkillPointBuy", ref requiredLv, 0))
        {
            var info = ProductData.GetProductBySubID("ProductSkillPoint_10");
            string str = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, 스킬 포인트 {1} 을 획득 합니다.", info.Price, info.Product[0].Count);

            popMsgBox.Pop(str, popMsgBox.MT_OK_CANCEL, (object o) =>
            {
                BuyingUtill.BuyProductNoPop(info, string.Empty, (int rcode, JSONObject data) =>
                {
                    if (rcode != 0)
                        return;


                    // Points are set to the product count rather than added to it. The timer is
                    // reset, and the SecTimer listener is removed so the countdown stops
                    // overwriting the label.
                    PlayerHeros.SkillPoint = info.Product[0].Count;
                    PlayerHeros.SkillPointProgTime = 0;

                    if (_btnBuyngSkillPoint != null)
                    {
                        _btnBuyngSkillPoint.gameObject.SetActive(false);
                    }

                    if (_lblSkillPoint != null)
                    {
                        _lblSkillPoint.text = LocalizeManager.Translate("남은 스킬 포인트 : {0}", PlayerHeros.SkillPoint);
                    }

                    EventManager.removeEventListenerByTag("SecTimer", this);
                    UpdateData();
                }
                );
            });
        }
        else if ( requiredLv > 0)
        {
			// This runs when the limit check fails with a required level above 0, and the
			// relabelled OK button opens the crystal shop. A failed check with no level shows
			// nothing.
			string str = LocalizeManager.Translate("VIP {0} 레벨 이상부터, 스킬 포인트 구매 가능합니다.", requiredLv);
            var pop = popMsgBox.Pop(str, popMsgBox.MT_OK_CANCEL, (object o) =>
                {
					PopShop.pop( false , "crystal");
                }
                );

			pop.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
        }
    }

    /// <summary>
    /// Destroys every slot and marks the list dirty so the next SetData rebuilds it.
    /// </summary>
    public void RemoveAll()
    {
        for (int i = 0; i < _iconList.Count; i++)
        {
            NGUITools.Destroy(_iconList[i].gameObject);
        }
        _iconList.Clear();
        _listDirty = true;
    }

    public SkillSlot AddItem(SkillItem skillItem)
    {
        var itemObj = NGUITools.AddChild(_scrollGrid.gameObject, _slotTemplate.gameObject);
        itemObj.SetActive(true);

        SkillSlot slot = itemObj.GetComponent<SkillSlot>();
        slot.SetSkill(skillItem, _actor);

        // Slot names are zero-padded to nine characters from the current count, so name order
        // matches insertion order. With 12 slots, orderName is "12", seven zeros remain, and the
        // name is "000000012".
        var itemName = "000000000";
        var orderName = _iconList.Count.ToString();
        itemName = itemName.Substring(orderName.Length);
        itemName += _iconList.Count;
        slot.name = itemName;
        slot.gameObject.isStatic = true;

        _scrollGrid.Reposition();

        _iconList.Add(slot);
        _listDirty = true;

        return slot;
    }

    public SkillSlot AddItem(SkillInfo skillInfo)
    {
        TELSAVAN.LogError("not implement");
        return null;
    }
}
