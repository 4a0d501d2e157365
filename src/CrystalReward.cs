/*
 * Builds a scrolling list of crystal purchase offers. setData first destroys the earlier slots,
 * then reads the "CrystalBuy" product and clones the hidden template into the grid once for each
 * price tier that has event bonuses, numbering the clones in order. A click on a slot comes back
 * to OnClickReward, which starts the purchase with that slot's price info.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrystalReward : MonoBehaviour
{

    public UIGrid _scrollGridList;
    public CrystalRewardSlot _slotTemplate;
    List<CrystalRewardSlot> _CrystalRewardSlotList = new List<CrystalRewardSlot>();
    CrystalRewardSlot _selectedSlot = null;
    List<GameObject> _scrollItems = new List<GameObject>();

    // Use this for initialization
    void Awake()
    {
        // The template is hidden and moved out from under the grid, so Reposition does not lay it
        // out as a list entry; clones are switched on as they are made.
        _slotTemplate.gameObject.SetActive(false);
        _slotTemplate.transform.parent = this.gameObject.transform;
    }

    void OnDestroy()
    {

    }

    void removeAllSlot()
    {
        for (int i = 0; i < _CrystalRewardSlotList.Count; i++)
        {
            CrystalRewardSlot destroyTarget = _CrystalRewardSlotList[i];
            if (destroyTarget != null)
            {
                // Destroy only takes effect at the end of the frame, so the slot is detached
                // first; that keeps it out of the grid when setData calls Reposition in the same
                // frame.
                destroyTarget.gameObject.transform.parent = null;
                Object.Destroy(destroyTarget.gameObject);
            }
        }
        _CrystalRewardSlotList.Clear();
    }
    public void OnClickReward(CrystalRewardSlot slot)
    {
        BuyingUtill.BuyProduct(slot._info, string.Empty, (rcode, data) =>
        {
        });
    }

    public void setData()
    {
        removeAllSlot();

        // While the quest list is empty no slots are built, so the list stays blank after the
        // clear above.
        if (QuestManager.quest_list.Count == 0)
            return;
        ProductInfo info = ProductData.GetProduct("CrystalBuy");
        // findCount counts only the tiers that are kept: with tiers 0 to 3 where tier 1 has no
        // events, the slots get levels 0, 1 and 2.
        int findCount = 0;
        for (int i = 0; i < info.PriceInfo.Count; i++)
        {
            ProductPriceInfo inf = info.PriceInfo[i];
            if (inf.Event.Count == 0)
                continue;

            GameObject slotObject = NGUITools.AddChild(_scrollGridList.gameObject, _slotTemplate.gameObject);
            slotObject.SetActive(true);
            CrystalRewardSlot slot = slotObject.GetComponent<CrystalRewardSlot>();
            slot.setData(inf, findCount);
            _CrystalRewardSlotList.Add(slot);

            findCount++;
        }
        _scrollGridList.Reposition();
    }
}
