/*
 * Builds a grid of inventory-style icons for a reward, then reveals them one at a time with a
 * scale pop and a particle effect. Building and showing are separate steps. SetData fills
 * itemIconList with hidden icons under _scrollGrid, and ShowItemIcon later runs the reveal
 * coroutine over that list. Type names are matched in lowercase here, which GetType produces for
 * InvenItem input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GachaItemIcon : MonoBehaviour
{
    public UIScrollView _scrollView;
    public UIGrid _scrollGrid;
    
    List<object> itemIconList;

    class MonsterIdForEfft
    {
        public string id;
        public InvenCharacter monUI;
        public List<InvenItemInfo> replaceicon = new List<InvenItemInfo>();
    }

    public static GachaItemIcon Create(GachaVisualData data)
    {
        GameObject go = NGUIScene.AddChild("prefabs/Gacha/GachaItemIcon", true);
        GachaItemIcon card = go.GetComponent<GachaItemIcon>();
        card.SetData(data, true);
        return card;
    }
    public void SetData(GachaVisualData data, bool isShowName = true)
    {
        MakeIconsFromShowList( data );
    }
    public void SetData(InvenItem data, bool isShowName = true)
    {
        GachaVisualData visaul = new GachaVisualData();
        visaul.id = data.Id;
        visaul.name = data.GetStaticInfo().Name;
        // Fixed at 1; MakeIconList never reads the grade.
        visaul.grade = 1;
        visaul.type = GetType(data);

        SetData(visaul, isShowName);
    }

    /// <summary>
    /// Returns lowercase names to match the cases in MakeIconList; other item classes give an empty
    /// string, which ends in its error branch.
    /// </summary>
    private string GetType(InvenItem data)
    {
        if(data is WeaponItem) {
            return "weapon";
        }
        else if(data is ArmorItem) {
            return "armor";
        }
        else if(data is AccessoryItem) {
            return "accessory";
        }
        else if(data is MaterialItem) {
            return "material";
        }
        return string.Empty;

    }

    public void ShowItemIcon()
    {
        StartCoroutine(ShowItemEffect());
    }

    private void MakeIconsFromShowList(GachaVisualData data)
    {
        // Each call replaces the list, so ShowItemIcon reveals only the icons from the latest
        // SetData, while earlier icons stay in the grid.
        itemIconList = new List<object>();
        MakeIconList(itemIconList, data);
    }
    
    private void MakeIconList(List<object> iconList, GachaVisualData data)
    {
        InvenItemInfo iconInfo = null;
        // Only lowercase type names are recognised; capitalised names such as "Weapon" log an
        // error and add nothing.
        switch( data.type ) {
            case "material":
                // Materials go through MakeMaterialIcon with showList left true, so the count
                // stays 1 and the owned amount is not subtracted.
                iconInfo = MakeMaterialIcon( 1, data.id );
                iconList.Add( iconInfo );
                break;
            case "armor":
                iconInfo = MakeIcon( "Armor", 1, data.id );
                iconList.Add( iconInfo );
                break;
            case "weapon":
                iconInfo = MakeIcon( "Weapon", 1, data.id );
                iconList.Add( iconInfo );
                break;
            case "accessory":
                iconInfo = MakeIcon( "Accessory", 1, data.id );
                iconList.Add( iconInfo );
                break;
            default:
                TELSAVAN.LogError( "wrong type = " + data.type );
                break;
        }
    }

    IEnumerator ShowItemEffect()
    {
        // 이펙트 넣어줌.

        WaitPrgs.show(false, false);

        GameObject efftPrefab = (GameObject)Resources.Load("Prefabs/_Effects/EF_Icon", typeof(GameObject));
        // The render queue is applied to the loaded prefab here and again to each instance below.
        UI_Utill.setRenderQ (efftPrefab, 4000);

        yield return new WaitForSeconds(0.5f);



        foreach( object o in itemIconList ) {
            InvenItemInfo itemUI = null;
            if( o is InvenItemInfo ) {

                itemUI = o as InvenItemInfo;
                itemUI.gameObject.SetActive (true);

                // Pops each icon from 0.4 to 1.8 in 0.4 s; 1.8 matches the scale GetScale sets, so
                // each icon ends at its layout size.
                TweenScale ts = itemUI.gameObject.AddComponent<TweenScale>();
                ts.style = UITweener.Style.Once;
                ts.method = UITweener.Method.EaseOut;
                ts.from = new Vector3(0.4f, 0.4f, 1f);
                ts.to = new Vector3(1.8f, 1.8f, 1f);
                ts.duration = 0.4f;
                ts.Play( true );
            }

            // The grid is repositioned after each icon becomes active, so the icon gets its slot.
            _scrollGrid.Reposition();
            
            // Entries that are not InvenItemInfo get no effect and no 0.3 s delay.
            if (itemUI != null) {
                GameObject go =  NGUITools.AddChild(itemUI.gameObject, efftPrefab);
                
                UI_Utill.setRenderQ (go, 4000);
                yield return new WaitForSeconds( 0.3f );
            }
            

        }
        // Hides the wait indicator shown at the start, after the last icon.
        WaitPrgs.hide();
        
        yield return null;
    }


    /// <summary>
    /// Unlike the other overloads, this one runs SetData before forcing the scale.
    /// </summary>
    public InvenItemInfo MakeIcon(InvenItem info) {
        GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        go = NGUITools.AddChild( _scrollGrid.gameObject, go );
        InvenItemInfo _itemIcon = go.GetComponent<InvenItemInfo>();
        _itemIcon.SetData (info, gameObject, "icon");
        _itemIcon.transform.localScale = GetScale (_itemIcon.transform.localScale);
        _itemIcon.gameObject.SetActive(false);

        return _itemIcon;
    }
    public InvenItemInfo MakeIcon ( string type, int count, string itemid = "" ) 
    {
        // For materials the owned quantity is subtracted from count, e.g. count 1 with 3 owned
        // gives −2; MakeIconList never calls this overload with "Material".
        if(type == "Material") {
            MaterialItem ui = PlayerInventory.GetItemByID(itemid, false) as MaterialItem;
            if(ui != null)
                count -= ui.Count;
        }

        GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        go = NGUITools.AddChild( _scrollGrid.gameObject, go );
        InvenItemInfo _itemIcon = go.GetComponent<InvenItemInfo>();
        _itemIcon.transform.localScale = GetScale (_itemIcon.transform.localScale);
        _itemIcon.SetData ( itemid, type, count, gameObject, "icon" );
        _itemIcon.gameObject.SetActive(false);

        return _itemIcon;
    }
    public InvenItemInfo MakeMaterialIcon ( int count, string itemid, bool showList = true ) 
    {
        // The owned amount is subtracted only when showList is false.
        if(!showList) {
            MaterialItem ui = PlayerInventory.GetItemByID(itemid, false) as MaterialItem;
            if(ui != null)
                count -= ui.Count;
        }

        GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        go = NGUITools.AddChild( _scrollGrid.gameObject, go );
        InvenItemInfo _itemIcon = go.GetComponent<InvenItemInfo>();
        _itemIcon.transform.localScale = GetScale (_itemIcon.transform.localScale);
        _itemIcon.SetData (itemid, "Material", count, gameObject, "icon");
        _itemIcon.gameObject.SetActive(false);
        return _itemIcon;
    }

    /// <summary>
    /// Ignores the input's values and always returns (1.8, 1.8, 1).
    /// </summary>
    Vector3 GetScale(Vector3 _localScale) {
        Vector3 withoutTweenScale = _localScale;
        withoutTweenScale.x = 1.8f;
        withoutTweenScale.y = 1.8f;
        withoutTweenScale.z = 1f;

        return withoutTweenScale;
    }
}
