/*
 * Fills one reward slot with the icon, grade background and count of a received item, and opens a
 * detail tooltip on long press. SetData stores the item and picks the atlas and sprite by the
 * item's type string, reading equipment from the inventory by UID and other types from their data
 * tables by Id. OnLongClick reuses the stored item to open the matching character, skill or item
 * tooltip, and OnUnclick hides all three tooltip kinds.
 */
using UnityEngine;

public class ResultItemSlot : MonoBehaviour {
    RewardPanel.GetItemData m_Data = null;
    
    [SerializeField]
    public UISprite m_Grade = null;


    /// <summary>
    /// A null item returns before any child is touched, so the slot keeps whatever it showed
    /// before.
    /// </summary>
    public void SetData(RewardPanel.GetItemData kData) {
        m_Data = kData;

        if(m_Data == null)
            return;

        //필요정보 선언부
        string _slotType = string.Empty;
        string _iconKey = string.Empty;
        // The "Mask" child is hidden on every non-null call before the slot is filled.
        transform.Find("Mask").gameObject.SetActive(false);

        // Only equipment and materials overwrite this default, so skills and monsters always get
        // the item_bg01 background.
        string grade = "Normal";
        
        switch(m_Data.type) {
            case "Weapon":
            _slotType = "iconAttack";
            var wInfo = PlayerInventory.GetItemByUID(kData.UID);
            grade = wInfo.Grade;
            _iconKey = wInfo.GetStaticInfo().Icon;
            break;
            case "Armor":
            _slotType = "iconDefence";
            var dInfo = PlayerInventory.GetItemByUID(kData.UID);
            grade = dInfo.Grade;
            _iconKey = dInfo.GetStaticInfo().Icon;
            break;
            case "Accessory":
            _slotType = "iconAccessory";
            var cInfo = PlayerInventory.GetItemByUID(kData.UID);
            grade = cInfo.Grade;
            _iconKey = cInfo.GetStaticInfo().Icon;
            break;
            case "Active":
            _slotType = "iconSkill";
            _iconKey = ActiveSkillData.GetData(kData.Id).Skill_Icon;
            break;
            case "Passive":
            _slotType = "iconSkill";
            _iconKey = PassiveSkillData.GetData(kData.Id).Skill_Icon;
            break;
            case "Material":
            _slotType = "iconMaterial";
            var mInfo = MaterialData.GetData(kData.Id);
            _iconKey = mInfo.Icon;
            grade = mInfo.Grade;
            break;
            case "Monster":
            _slotType = "iconMaterial";
            var aInfo = MonsterAllyData.GetData(kData.Id);
            // Ally grades 1 to 4 map to normal, magic, rare and gold cores; any other grade leaves
            // the icon key empty.
            switch(aInfo.Grade) {
                case 4:
                _iconKey = "gold_core";
                break;
                case 2:
                _iconKey = "magic_core";
                break;
                case 1:
                _iconKey = "normal_core";
                break;
                case 3:
                _iconKey = "rare_core";
                break;
            }
            break;
        }

        // 배경 설정
        if(grade == "Magic") {
            m_Grade.spriteName = "item_bg02";
        } else if(grade == "Rare") {
            m_Grade.spriteName = "item_bg03";
        } else if(grade == "Unique") {
            m_Grade.spriteName = "item_bg04";
        } else {
            m_Grade.spriteName = "item_bg01";
        }

        // A count of 1 leaves the count label unchanged instead of writing "1".
        if(m_Data.Count > 1) {
            transform.Find("itemCount").gameObject.GetComponent<UILabel>().text = m_Data.Count.ToString();
        }

        UISprite icon = transform.Find("itemIcon").gameObject.GetComponent<UISprite>();
        // An unrecognised type leaves both slot type and icon key empty, and the atlas lookup
        // receives that empty key.
        icon.atlas = NGUIScene.GetAtlas(_slotType);
        icon.spriteName = _iconKey;
        icon.gameObject.SetActive(true);
    }

    public void OnLongClick() {
        if(m_Data != null)
        {
            if(m_Data.type == "Monster") {
                // Monsters look up the ally list by UID and skills open the skill tooltip;
                // everything else opens the item tooltip, lifted by half its height so it sits
                // above the touch point.
                InstantCharInfo.pop(PlayerAllyMonList.GetMon(m_Data.UID, false).Actor);
            } else if(m_Data.type == "Active") {
                InstantSkillInfo.pop(ActiveSkillData.GetData(m_Data.Id), 1, null, this);
            } else if(m_Data.type == "Passive") {
                InstantSkillInfo.pop(PassiveSkillData.GetData(m_Data.Id), 1, null, this);
            } else {
                var itemInfo = InstantItemInfo.pop();
                // Materials are shown from their table entry, as they hold no inventory UID here.
                if(m_Data.type == "Material")
                    itemInfo.SetData(MaterialData.GetData(m_Data.Id), m_Data.type, null);
                else
                    itemInfo.SetData(PlayerInventory.GetItemByUID(m_Data.UID), m_Data.type, null);
                var height = itemInfo._sprBg.height / 2;
                itemInfo.transform.localPosition = Vector3.zero + new Vector3(0f, height, 0f);
            }
        }
    }

    /// <summary>
    /// All three tooltip kinds are hidden, whichever one the long press opened.
    /// </summary>
    public void OnUnclick() {
        InstantCharInfo.hide();
        InstantItemInfo.hide();
        InstantSkillInfo.hide();
    }
}
