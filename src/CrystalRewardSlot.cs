/*
 * Fills one crystal-offer card from a ProductPriceInfo. The title and icon come from the slot's
 * position in the list, and the description comes from the product count. MakeEventBanner clones
 * hidden templates into two grids: one icon for each bonus, with a plus sign between each pair.
 * For tiers whose price type is not "Cash" and that have bonuses, the description is replaced by
 * one text line per bonus. A click hands the slot back to the CrystalReward found from the UI
 * root, which buys using the stored _info.
 */
using UnityEngine;

public class CrystalRewardSlot : MonoBehaviour
{
    public UILabel _title;
    public UILabel _desc;
    public UISprite _typeSpr;
    public UIButton _btnReward;
    public UIGrid _EventItemGrid;
    public UIGrid _EventPlusGrid;

    /// <summary>
    /// Holds the price tier last passed to setData; CrystalReward.OnClickReward reads it to make
    /// the purchase.
    /// </summary>
    [HideInInspector]
    public ProductPriceInfo _info;

    public void setData(ProductPriceInfo info, int level)
    {
        _info = info;
        int salePrice = (int)(_info.Price * (1.0f - _info.Sale / 100.0f));

        // The icon number is the level plus four, so level 0 uses "icon_shop_cristal04" and level
        // 2 uses "icon_shop_cristal06".
        UI_Utill.setTexture(_typeSpr, "pubAtlas", "icon_shop_cristal0" + (4 + level), true);


        // The title number is one-based: level 0 shows the translated title followed by 1.
        _title.text = LocalizeManager.Translate("크리스탈 판매") + (level + 1);
        _desc.text = BuyingUtill.GetProductCountStr(info);

        // The banner is built before the text branch below, so it also appears for "Cash" tiers.
        MakeEventBanner();
        if (_info.PriceType != "Cash" && _info.Event.Count > 0)
        {
            string eventMsg = string.Empty;


            for (int i = 0; i < _info.Event.Count; i++)
            {
                // A newline goes before every entry after the first, even when that entry adds no
                // text (an unmatched type or an unknown material), so such entries leave empty
                // lines.
                if (i > 0) eventMsg += "\n";
                // Entries with an EventType are matched on it exactly, case included; entries
                // without one fall back to matching their Id against "Gold" or "Crystal".
                if (!string.IsNullOrEmpty(_info.Event[i].EventType))
                {
                    if (_info.Event[i].EventType == "Gold")
                    {
                        eventMsg += "+" + LocalizeManager.Translate("골드") + " " + _info.Event[i].Count.ToString();
                    }
                    else if (_info.Event[i].EventType == "Crystal")
                    {
                        eventMsg += "+" + LocalizeManager.Translate("크리스탈") + " " + _info.Event[i].Count.ToString();
                    }
                    else if (_info.Event[i].EventType == "Stamina")
                    {
                        eventMsg += "+" + LocalizeManager.Translate("스태미나") + " " + _info.Event[i].Count.ToString();
                    }
                    else if (_info.Event[i].EventType == "Material")
                    {
                        // Material names come from MaterialData; an Id it does not know adds no
                        // text.
                        MaterialInfo mi = MaterialData.GetData(_info.Event[i].Id);
                        if (mi != null)
                            eventMsg += "+" + mi.Name + " " + _info.Event[i].Count.ToString();
                    }
                }
                else
                {
                    if (_info.Event[i].Id == "Gold")
                    {
                        eventMsg += "+" + LocalizeManager.Translate("골드") + " " + _info.Event[i].Count.ToString();
                    }
                    else if (_info.Event[i].Id == "Crystal")
                    {
                        eventMsg += "+" + LocalizeManager.Translate("크리스탈") + " " + _info.Event[i].Count.ToString();
                    }
                }
            }
            _desc.text = eventMsg;
        }
    }

    private void MakeEventBanner()
    {

        // Both templates are looked up by name anywhere under this slot and must exist. They are
        // then hidden and moved to sit directly under the slot, so neither grid's Reposition
        // treats them as entries and they stay available for cloning.
        GameObject ItemTemplate = UI_Utill.findGameObjectRecursively(gameObject, "templateIcon");
        GameObject ItemTemplatePlus = UI_Utill.findGameObjectRecursively(gameObject, "templateLabelPlus");
        ItemTemplate.gameObject.SetActive(false);
        ItemTemplate.gameObject.transform.parent = this.transform;
        ItemTemplatePlus.gameObject.SetActive(false);
        ItemTemplatePlus.gameObject.transform.parent = this.transform;
        // Counts only the icons actually added; this number sets how many plus signs are made
        // below.
        int viewCountList = 0;


        UILabel stoneLabel = null;

        for (int i = 0; i < _info.Event.Count; i++)
        {
            if (!string.IsNullOrEmpty(_info.Event[i].EventType))
            {
                string type = _info.Event[i].EventType;
                // Type matching here ignores case, unlike the text built in setData, and covers
                // more types.
                if (type.ToLower() == "gold")
                {
                    ++viewCountList;
                    UISprite sprite = AddItemSprite(ItemTemplate);

                    UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                    // Gold is shown as the count divided by 10000, followed by the translated unit
                    // word.
                    label.text = (_info.Event[i].Count / 10000).ToString() + LocalizeManager.Translate("만");
                    UI_Utill.setTexture(sprite, "invenAtlas", "icon_gold2", true);
                }
                else if (type.ToLower() == "crystal")
                {
                    ++viewCountList;
                    UISprite sprite = AddItemSprite(ItemTemplate);
                    UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                    label.text = _info.Event[i].Count.ToString();
                    UI_Utill.setTexture(sprite, "LobbyAtlas", "icon_cristal", true);
                }
                else if (type.ToLower() == "potion")
                {
                    ++viewCountList;
                    UISprite sprite = AddItemSprite(ItemTemplate);
                    UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                    label.text = _info.Event[i].Count.ToString();
                    UI_Utill.setTexture(sprite, "Dungeon_Atlas", "icon_hp_potion 1", true);
                }
                else if (type.ToLower() == "exp")
                {
                    ++viewCountList;
                    UISprite sprite = AddItemSprite(ItemTemplate);
                    UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                    label.text = _info.Event[i].Count.ToString();
                    UI_Utill.setTexture(sprite, "invenAtlas", "icon_expup", true);
                }
                else if (type.ToLower() == "vip_exp")
                {
                    ++viewCountList;
                    UISprite sprite = AddItemSprite(ItemTemplate);
                    UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                    label.text = _info.Event[i].Count.ToString();
                }
                else if (type.ToLower() == "stamina")
                {
                    ++viewCountList;
                    UISprite sprite = AddItemSprite(ItemTemplate);
                    UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                    label.text = _info.Event[i].Count.ToString();
                    UI_Utill.setTexture(sprite, "pubAtlas", "icon_shop_stamina", true);
                }
                else if (type.ToLower() == "material")
                {
                    // All reinforcement stones share one icon. The first one creates the icon and
                    // keeps its label; later ones add their counts into that label. For example,
                    // stones with counts 3 and 5 give one icon reading 8.
                    if (_info.Event[i].Id.Contains("Stone_Reinforce_"))
                    {
                        if (stoneLabel == null)
                        {
                            ++viewCountList;
                            UISprite sprite = AddItemSprite(ItemTemplate);
                            UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                            label.text = _info.Event[i].Count.ToString();
                            stoneLabel = label;
                            UI_Utill.setTexture(sprite, "pubAtlas", "Stone_Reinforce_set", true);
                        }
                        else
                        {
                            int addStone = int.Parse(stoneLabel.text) + (int)_info.Event[i].Count;
                            stoneLabel.text = addStone.ToString();
                        }
                    }
                    else
                    {
                        // Other materials need a MaterialData entry; unknown ids are skipped and
                        // not counted.
                        MaterialInfo mt = MaterialData.GetData(_info.Event[i].Id);
                        if (mt != null)
                        {
                            ++viewCountList;
                            UISprite sprite = AddItemSprite(ItemTemplate);
                            UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprite.gameObject, false);
                            label.text = _info.Event[i].Count.ToString();
                            UI_Utill.setTexture(sprite, "iconMaterial", mt.Icon, true);
                        }
                    }
                }
            }
        }
        _EventItemGrid.Reposition();

        // One plus sign fewer than the number of icons: 3 icons give 2 plus signs, and 0 or 1 icon
        // gives none.
        for (int i = 0; i < viewCountList - 1; i++)
        {
            GameObject obj = GameObject.Instantiate(ItemTemplatePlus) as GameObject;
            obj.gameObject.SetActive(true);
            Transform me = obj.gameObject.transform;
            me.parent = _EventPlusGrid.gameObject.transform;
            me.localPosition = Vector3.zero;
            me.localRotation = Quaternion.identity;
            me.localScale = Vector3.one;
            // Clones take the item grid's layer, so they are drawn on the same layer as the grid
            // they join.
            obj.gameObject.layer = _EventItemGrid.gameObject.layer;
        }
        _EventPlusGrid.Reposition();
    }

    UISprite AddItemSprite(GameObject ItemTemplate)
    {
        // Clones the icon template into _EventItemGrid and resets its local transform, so the
        // grid's Reposition decides where it sits. It returns the clone's UISprite, and callers
        // fill in the child label.
        GameObject itemIcon = GameObject.Instantiate(ItemTemplate) as GameObject;
        itemIcon.gameObject.SetActive(true);
        UISprite s = itemIcon.GetComponent<UISprite>();

        Transform me = itemIcon.gameObject.transform;
        me.parent = _EventItemGrid.gameObject.transform;
        me.localPosition = Vector3.zero;
        me.localRotation = Quaternion.identity;
        me.localScale = Vector3.one;

        itemIcon.gameObject.layer = _EventItemGrid.gameObject.layer;

        return s;
    }


    public void onClickReward()
    {
        // The owning CrystalReward is looked up from the UI root each time, because slots are
        // clones and keep no reference to it.
        CrystalReward script = UI_Utill.GetComponentFromRoot<CrystalReward>(false);
        script.OnClickReward(this);
    }
}
