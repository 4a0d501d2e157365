/*
 * Shows a floating tooltip with a hero's name, class, level, stats and six equipment slots near
 * the mouse. The static pop call creates the prefab once, keeps it in _inst, reuses it afterwards
 * and moves it beside the cursor within a ±360 vertical range. SetData fills the text through
 * SetBasicData and SetExpStat, then the item icons through SetEquipSlot. hide deactivates the
 * shared instance.
 */
using UnityEngine;

public class InstantHeroInfo : MonoBehaviour
{
    public UILabel _labelName;
    public UILabel _labelClassLevel;
    public UILabel _basicAttr;
    public UISprite _sprBg;

    public UILabel[] _extAttrTitle = new UILabel[6];
    public UILabel[] _extAttr = new UILabel[6];
    public InvenItemInfo[] _attachedItems = new InvenItemInfo[6];

    static InstantHeroInfo _inst;

    /// <summary>
    /// Returns null without showing anything when the icon's actor is not a CHero.
    /// </summary>
    public static InstantHeroInfo pop(UserIcon monUI)
    {
        //장착 상태 보기.
        if (monUI._actor is CHero == false)
            return null;

        if (_inst == null)
        {
            GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Friends/InstantHeroInfo", false);    
            _inst = go.GetComponent<InstantHeroInfo>();
        }

        _inst.gameObject.SetActive(true);
        _inst.SetData(monUI._actor as CHero);
        Vector3 pos = Vector3.zero;
        pos = UI_Utill.GetMouseScreenPos();
        Vector3 posT = _inst.transform.localPosition;
        // Puts the panel on the side of the cursor nearer the screen centre. For example, mouse
        // x=100 at scale 1 gives 100-190-65 = -155, so the panel sits to the left.
        if (pos.x > 0)
        {
            posT.x = pos.x - 190 - 65 * monUI.transform.localScale.x;
        }
        else
        {
            posT.x = pos.x + 190 + 65 * monUI.transform.localScale.x;
        }

        posT.y = pos.y;
        // Clamps the panel vertically to ±360 using half the background height. For example, with
        // height 200 (dy=100) and mouse y=300, upY=400, so y becomes 300+(360-400)=260. With mouse
        // y=-300, downY=-400, so y becomes -300-(360-400)=-260.
        float ScreenSize = 360;
        float dy = _inst._sprBg.height/2;

        float upY = pos.y + dy;
        float downY = pos.y - dy;
        if (upY > ScreenSize)
        {
            posT.y += (ScreenSize - upY);
        }
        if (downY < -ScreenSize)
        {
            posT.y -= (ScreenSize + downY);
        }
       
        _inst.transform.localPosition = posT;

        // Fades from alpha 0 to 1 over 0.4s each time the panel is shown, including reuse.
        UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1, null);


        return _inst;
    }

    public static void hide()
    {
        if (_inst != null)
        {
            _inst.gameObject.SetActive(false);
        }
    }

    void Start()
    {
    }

    void OnDestroy()
    {
    }

    public void SetEquipSlot(CHero actor)
    {
        // This order fixes which _attachedItems index shows which equipment slot. Both arrays must
        // hold at least six entries.
        EquipSlot[] slotOrder = new EquipSlot[] { EquipSlot.Weapon, EquipSlot.Armor, EquipSlot.Earring, EquipSlot.Necklace, EquipSlot.Bracelet, EquipSlot.Ring };
        InvenItem[] equips = new InvenItem[slotOrder.Length];

        // A null actor leaves every entry null, so all six item icons are hidden.
        if (actor != null)
        {
            for (int i = 0; i < slotOrder.Length; i++)
            {
                equips[i] = actor.GetEquipedItem(slotOrder[i]);
            }
        }

        string type;

        // Compared by reference, so only the exact player hero counts as "myInfo".
        if (actor == PlayerHeros.Player)
        {
            type = "myInfo";
        }
        else
        {
            type = "friend";
        }

        for (int j = 0; j < equips.Length; j++)
        {
            if (equips[j] != null)
            {
                NGUITools.SetActive(_attachedItems[j].gameObject, true);
                _attachedItems[j].SetData(equips[j], null, type);
            }
            else
            {
                NGUITools.SetActive(_attachedItems[j].gameObject, false);
            }
        }

        // For anyone other than the player, the can't-equip marker is turned off on all item
        // icons, even hidden ones.
        if (actor != PlayerHeros.Player)
        {
            for (int i = 0; i < _attachedItems.Length; i++)
            {
                _attachedItems[i]._cantEquip.gameObject.SetActive(false);
            }
        }
    }
    public void SetBasicData(CHero actor)
    {

        _labelName.text = actor.Status.NAME;
        // Class and level share one label, for example "<class> Lv.12".
        _labelClassLevel.text = UI_Utill.translateClass(actor.Status.CLASS) + " Lv." + actor.Status.LV.ToString();

        float ATK = actor.Status.ATK;
        float DEF = actor.Status.DEF;

        // ATK and DEF are cut to whole numbers by the int cast, not rounded.
        string attrString = ">>>" + (UI_Utill.MakeColorString(LocalizeManager.Translate("공격력"), "FAB62F") + " " + ((int)ATK).ToString() + UI_Utill.MakeColorString(LocalizeManager.Translate("방어력"), "FAB62F") + string.Empty + ((int)DEF).ToString());

        _basicAttr.text = attrString;
    }
    /// <summary>
    /// Fills only indices 0, 2, 3 and 4. Entries 1 and 5 keep whatever text the prefab holds.
    /// </summary>
    public void SetExpStat(CHero actor)
    {
        _extAttrTitle[0].text = LocalizeManager.Translate("체력");
        _extAttr[0].text = actor.Status.HP.ToString();

        _extAttrTitle[2].text = LocalizeManager.Translate("회피");
        _extAttr[2].text = actor.Status.EVADE.ToString();

        _extAttrTitle[3].text = LocalizeManager.Translate("치명타");
        _extAttr[3].text = actor.Status.CRI.ToString();

        _extAttrTitle[4].text = LocalizeManager.Translate("치명타 피해");
        _extAttr[4].text = "+" + actor.Status.CRIDG.ToString();

    }
    public void SetData(CHero actor)
    {
        SetBasicData(actor);
        SetExpStat(actor);
        SetEquipSlot(actor);
    }
}
