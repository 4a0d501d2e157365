/*
 * Draws one costume cell: the gender-specific icon, a dim overlay when the player owns no matching
 * costume item, an equipped marker and a selected state. Clicks are passed through On_Select to
 * the owning list.
 */
using UnityEngine;
using System;

public class CostumeIcon : MonoBehaviour 
{
    public UISprite Icon;
    public UISprite saleImage;
    public UISprite newImage;

    public UILabel equipped;
    public UILabel saleRate;

    public UISprite selected;
    public UISprite dimmed;

    public CostumeInfo info;

    public Action<CostumeIcon> On_Select;

	void Start () 
    {

    }

    void Update()
    {

    }

    public void SetData(CostumeInfo info)
    {
        this.info = info;
        UpdateData();
    }

    public void UpdateData()
    {
        string costumeId = info.Id;

        SetFace(info.Icon);

        // 아이템 보유 여부
        CostumeItem findItem = PlayerInventory.GetCostumeItemByID(costumeId);
        bool isDimmed = (findItem == null) ? true : false;
        SetDimmed(isDimmed);

        // 장착 여부
        var item = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume) as CostumeItem;
        // Marked equipped only when the costume is owned and the worn costume item has the same
        // id.
        bool isEquipped = (findItem != null && item != null && item.Id == findItem.Id);
        SetEquipped(isEquipped);
    }

    public void SetSelected( bool isSelected )
    {
        selected.gameObject.SetActive(isSelected);
        // The selected cell's button is disabled, so clicking it again does nothing.
        this.gameObject.GetComponent<UIButton>().enabled = !isSelected;
    }

    public void SetDimmed(bool isDimmed)
    {
        dimmed.gameObject.SetActive(isDimmed);
    }

    public void SetEquipped(bool isEquipped)
    {
        equipped.gameObject.SetActive(isEquipped);
    }

    public void OnSelectCostume()
    {
        if (On_Select != null)
            On_Select(this);
    }

    public void SetFace(string sprite)
    {
        // Appends the lowercased first letter of the player's gender, e.g. "c01" and "Male" give
        // "c01_m"; an empty gender string throws.
        sprite = sprite + "_" + PlayerHeros.Player.Feature.Gender.ToLower()[0];
        Icon.spriteName = sprite;
    }
}
