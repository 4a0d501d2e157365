/*
 * Lists "World" stage-clear events whose reward has not been claimed yet, one slot per event in a
 * scroll view, built from an inactive template. SetDataCo rebuilds the whole list one slot per
 * frame behind a wait indicator. OnClickReward claims a reward on the server, marks it claimed
 * locally and rebuilds, so the claimed row drops out. Slots call back into this component through
 * OnClickReward.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WorldClear : MonoBehaviour
{
    public UIScrollView _scrollView = null;
    public WorldClearSlot _slotTemplate = null;

    List<WorldClearSlot> _slotList = new List<WorldClearSlot>();
    /// <summary>
    /// Vertical spacing between rows. Row i sits at y = 17 - 162*i.
    /// </summary>
    int _gridHeight = 162;
    Vector3 vStartPos = new Vector3(223, 17, 0);
    void Awake()
    {
        // The template stays hidden under this object, and only its clones are shown.
        _slotTemplate.gameObject.SetActive(false);
        _slotTemplate.transform.parent = this.gameObject.transform;
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// With no argument, destroys and clears every slot. With a slot, destroys only that one,
    /// closes the gap and returns at once, so the list is never changed while the loop keeps
    /// running.
    /// </summary>
    void removeSlot(WorldClearSlot remSlot = null)
    {
        for (int i = 0; i < _slotList.Count; i++)
        {
            WorldClearSlot slot = _slotList[i];

            if (slot == null)
                continue;

            if (remSlot != null)
            {
                if (remSlot == slot)
                {
                    GameObject.Destroy(slot.gameObject);
                    _slotList.Remove(slot);
                    Reposition();
                    return;
                }
                continue;
            }
            slot.gameObject.transform.parent = null;
            GameObject.Destroy(slot.gameObject);
        }
        _slotList.Clear();
    }

    public void OnClickReward(WorldClearSlot slot)
    {
        // The lambda keeps the slot, so its stage is read again when the reply arrives.
        ClientNet.webServer.REQ_StageReward(slot._stageClearInfo.Stage, "World", (rcode ,data)=>{
            switch (rcode)
            {
                case 0:
                    {
                        popItemGetList.pop(data, LocalizeManager.Translate("보상을 받았습니다."));
                        UI_Utill.RecvReward(data, string.Empty);
                        StageClearInfo info = PlayerHeros.GetStageClearInfo(slot._stageClearInfo.Stage);
                        // Marking EventReward before setData is what makes SetDataCo skip this
                        // stage when it rebuilds the list.
                        info.EventReward = true;
                        setData();
                        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopEvent>(false));
                        break;
                    }
            }
        });
    }

    public float AddToScroll(GameObject slot, float yPos)
    {
        Transform tmpTransform = slot.transform;
        tmpTransform.parent = this._scrollView.gameObject.transform;
        Vector3 tmpPos = tmpTransform.localPosition;
        tmpPos.x = vStartPos.x;
        tmpPos.y = vStartPos.y + yPos;
        tmpTransform.localPosition = tmpPos;
        tmpTransform.localRotation = Quaternion.identity;
        tmpTransform.localScale = Vector3.one;
        slot.layer = _scrollView.gameObject.layer;

        // Returns the row's offset from the start position. The caller subtracts _gridHeight from
        // it to get the next row's offset. For example, offsets 0, -162, -324 place rows at y 17,
        // -145, -307.
        return (tmpPos.y - vStartPos.y);
    }

    private void Reposition()
    {
        for (int i = 0; i < _slotList.Count; ++i)
        {
            var goodsSlot = _slotList[i];
            var pos = goodsSlot.gameObject.transform.localPosition;
            pos.x = vStartPos.x;
            pos.y = vStartPos.y - _gridHeight * i;
            goodsSlot.gameObject.transform.localPosition = pos;
        }
    }

    public void setData()
    {
        StartCoroutine(SetDataCo());
    }

    /// <summary>
    /// Removes the old slots before any new ones are added, so calling setData again during a
    /// rebuild can't leave duplicates from the earlier pass.
    /// </summary>
    IEnumerator SetDataCo()
    {
        WaitPrgs.show(false, false);
        removeSlot();
        float yPos = 0;
        for (int i = 0; i < StageClearEventData.StageClearEventInfoList.Count; i++)
        {
            StageClearEventInfo info = StageClearEventData.StageClearEventInfoList[i];
            if (info.Type != "World")
                continue;

            StageClearInfo clearInfo = PlayerHeros.GetStageClearInfo(info.Stage);
            // An event with no clear record is still listed. Only events whose reward was already
            // claimed are skipped.
            if (clearInfo != null && clearInfo.EventReward)
                continue;

            WorldClearSlot slot = GameObject.Instantiate(_slotTemplate) as WorldClearSlot;
            slot.gameObject.SetActive(true);
            slot.setData(info);

            _slotList.Add(slot);
            yPos = AddToScroll(slot.gameObject, yPos) - _gridHeight;
            // Yields one frame per slot, so long lists spread their instantiation across frames.
            yield return null;
        }
        
        // Refreshes the red dot on the enclosing PopEvent once all slots exist.
        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentToParent<PopEvent>(this.gameObject, false));
        WaitPrgs.hide();
    }
}
