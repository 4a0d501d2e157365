/*
 * Displays one reward as a flippable card. SetData fills the background, outline, name, stars and
 * icon according to the reward's type and grade. PlayOpenAnimation turns the card edge-on and back
 * repeatedly, swapping the back cover and the face at each edge-on moment. Materials and equipment
 * show their picture through the embedded inventory icon, and monsters through m_Icon with an
 * element outline and a class icon. SetData records whether it enabled the inventory icon, so
 * flips restore that icon only on cards that use it.
 */
using UnityEngine;
using System.Collections;

public class GachaItemCard : MonoBehaviour
{
    public UISprite m_BackgroundImage;
    public UISprite m_Icon;             // invenItem으로 대체중
    public UISprite m_StarGrade;
    public UISprite m_Cover;
    public UISprite m_MonsterClass;
    public UILabel m_ItemName;
    public UISprite m_BackCover;
    public GameObject m_NamePart;
    public InvenItemInfo _itemIcon;

    /// <summary>
    /// Remaining flip rounds; lowered only when a flip starts with the back cover showing.
    /// </summary>
    int m_RotationCount = 1;
    bool m_isShowBackCover = false;
    bool m_UseItemIcon = false;
    /// <summary>
    /// Base duration of one half-turn, divided by m_RotationCount + 1 as the count drops.
    /// </summary>
    static float RotationTime = 0.5f;

    public static GachaItemCard Create(GachaVisualData data)
    {
        GameObject go = NGUIScene.AddChild("prefabs/Gacha/GachaItemCard", false);
        GachaItemCard card = go.GetComponent<GachaItemCard>();
        card.SetData(data, true);
        return card;
    }

    void Start () {
        // The icon's button is disabled so the icon on the card does not react to taps.
        _itemIcon.gameObject.GetComponent<UIButton> ().enabled = false;
    }
    public void SetData(GachaVisualData data, bool isShowName = true) {
        // Starts hidden; only the Material branch with an icon and the Weapon, Armor and Accessory
        // branches enable it, and m_UseItemIcon records the outcome.
        _itemIcon.gameObject.SetActive (false);

        m_ItemName.text = data.name;
        // Built from the numeric grade, e.g. grade 3 gives "grade_star_3".
        m_StarGrade.spriteName = "grade_star_" + data.grade;

        switch(data.type) {
            case "Material":
                MaterialSetting(data);
                break;
            case "Armor":
            case "ArmorSet":
            case "Weapon":
            case "Accessory":
                EquipmentSetting(data);
                break;
            case "Monster":
                MonsterSetting(data);
                break;
            default:
                break;
        }
        m_UseItemIcon = _itemIcon.gameObject.activeSelf;
        m_NamePart.SetActive(isShowName);
        if(isShowName == false) { 
            // Without the name part the icon is centred on the card.
            m_Icon.transform.localPosition = Vector3.zero;
        }
    }
    public void SetData(InvenItem data, bool isShowName = true)
    {
        GachaVisualData visaul = new GachaVisualData();
        visaul.id = data.Id;
        visaul.name = data.GetStaticInfo().Name;
        // The string grade is converted, so an unknown grade shows as 1.
        visaul.grade = GachaEffectScene.ItemGradeToNumber(data.Grade);
        // An item of none of the four classes gives an empty type, and SetData's default case then
        // applies no type-specific setup.
        visaul.type = GetType(data);

        SetData(visaul, isShowName);
    }
    private string GetType(InvenItem data)
    {
        if(data is WeaponItem) {
            return "Weapon";
        }
        else if(data is ArmorItem) {
            return "Armor";
        }
        else if(data is AccessoryItem) {
            return "Accessory";
        }
        else if(data is MaterialItem) {
            return "Material";
        }
        return string.Empty;

    }

    private void MaterialSetting(GachaVisualData data)
    {
        string backgroundName = string.Empty;
        // Any grade other than 1–3 uses the unique background.
        if(data.grade == 1) {
            backgroundName = "obtain_item_cardbg_normal";
        }
        else if(data.grade == 2) {
            backgroundName = "obtain_item_cardbg_magic";
        }
        else if(data.grade == 3) {
            backgroundName = "obtain_item_cardbg_rare";
        }
        else {
            backgroundName = "obtain_item_cardbg_unique";
        }
        m_BackgroundImage.spriteName = backgroundName;

        string coverName = "obtain_item_outline_material";
        m_Cover.spriteName = coverName;
        m_MonsterClass.gameObject.SetActive(false);
        m_StarGrade.gameObject.SetActive(false);

        // With the inventory icon the picture comes from it. Otherwise m_Icon is textured: ids
        // containing "Core" take their atlas and sprite from InvenItemInfo.getIcon, and the rest
        // use the "iconMaterial" atlas.
        if (_itemIcon != null) {
            _itemIcon.gameObject.SetActive (true);
            MaterialInfo matInfo = MaterialData.GetData (data.id);
            _itemIcon.SetData (matInfo, 1, gameObject, "icon");
        } else {
            if (data.id.Contains ("Core")) {
                MaterialInfo matInfo = MaterialData.GetData (data.id);
                string atlas = string.Empty;
                string spriteName = string.Empty;
                InvenItemInfo.getIcon (matInfo, out atlas, out spriteName);
                UI_Utill.setTexture (m_Icon, atlas, spriteName);
            }
            else {
                MaterialInfo matInfo = MaterialData.GetData (data.id);
                UI_Utill.setTexture(m_Icon, "iconMaterial", matInfo.Icon);
            }
        }
    }

    private void EquipmentSetting(GachaVisualData data)
    {
        // 무기||갑옷||액세서리

        string backgroundName = string.Empty;
        // Unlike materials, a grade outside 1–4 leaves the background sprite name empty.
        if(data.grade == 1) {
            backgroundName = "obtain_item_cardbg_normal";
        }
        else if(data.grade == 2) {
            backgroundName = "obtain_item_cardbg_magic";
        }
        else if(data.grade == 3) {
            backgroundName = "obtain_item_cardbg_rare";
        }
        else if(data.grade == 4) {
            backgroundName = "obtain_item_cardbg_unique";
        }
        m_BackgroundImage.spriteName = backgroundName;

        string coverName = "obtain_item_outline_equipment";
        m_Cover.spriteName = coverName;
        m_MonsterClass.gameObject.SetActive(false);

        // ArmorSet matches none of these branches, so its inventory icon stays hidden, though its
        // frame is still set below.
        if(data.type == "Weapon") {
            WeaponInfo info = WeaponData.GetData(data.id);
                _itemIcon.gameObject.SetActive (true);
                _itemIcon.SetData (info, 1, gameObject, "icon");
        }
        else if(data.type == "Armor") {
            ArmorInfo info = ArmorData.GetData(data.id);
            _itemIcon.gameObject.SetActive (true);
            _itemIcon.SetData (info, 1, gameObject, "icon");
        }
        else if(data.type == "Accessory") {
            AccessoryInfo info = AccessoryData.GetData(data.id);
            _itemIcon.gameObject.SetActive (true);
            _itemIcon.SetData (info, 1, gameObject, "icon");
        }
        _itemIcon.SetFrameBg (GachaEffectScene.ItemGradeToString (data.grade));
    }

    private void MonsterSetting(GachaVisualData data)
    {
        // 몬스터

        // 몬스터 등급은 별개.
        string backgroundName = "obtain_item_cardbg_monster";
        // Grades 1–4 replace the monster background; any other grade keeps it.
        if(data.grade == 1) {
            backgroundName = "obtain_item_cardbg_normal";
        }
        else if(data.grade == 2) {
            backgroundName = "obtain_item_cardbg_magic";
        }
        else if(data.grade == 3) {
            backgroundName = "obtain_item_cardbg_rare";
        }
        else if(data.grade == 4) {
            backgroundName = "obtain_item_cardbg_unique";
        }
        m_BackgroundImage.spriteName = backgroundName;

        var monData = MonsterAllyData.GetData(data.id);

        string coverName = string.Empty;
        // Any attribute other than Fire or Water uses the tree outline.
        if(monData.Attr == "Fire") {
            coverName = "obtain_item_outline_monster_fire";
        }
        else if(monData.Attr == "Water") {
            coverName = "obtain_item_outline_monster_water";
        }
        else {
            coverName = "obtain_item_outline_monster_tree";
        }
        m_Cover.spriteName = coverName;
        m_MonsterClass.gameObject.SetActive(true);
        string classSprite = UI_Utill.getClassIcon(monData.Class);
        m_MonsterClass.spriteName = classSprite;

        // The inventory icon stays hidden for monsters, so flips never reveal it.
        UI_Utill.setTexture(m_Icon, "iconMonster", monData.Icon);
    }

    /// <summary>
    /// Starts face down and flips 2 × rotCount − 1 times, ending face up. With rotCount 3, the
    /// count drops to 2 for two flips with 0.5/3 s halves, then to 1 for two flips with 0.25 s
    /// halves, then to 0 for a last flip with 0.5 s halves: five flips in all.
    /// </summary>
    public void PlayOpenAnimation(int rotCount = 1)
    {
        m_RotationCount = rotCount;
        m_isShowBackCover = true;
        ShowBackCover(true);
        StartOpenAnimation();
    }

    private void StartOpenAnimation()
    {
        // Decrementing only while the back shows makes each count cover one back-to-face flip and
        // one face-to-back flip.
        if(m_isShowBackCover) {
            m_RotationCount--;
        }
        StartCoroutine(StartAnimation());
    }

    private IEnumerator StartAnimation()
    {
        yield return null;
        // Halves slow down as the count falls: a count of 2 gives about 0.17 s, and 0 gives 0.5 s.
        float playTime = RotationTime / (m_RotationCount + 1);
        // At 90° the card is edge-on, so the face swap that follows is not visible.
        TweenRotation twRot = TweenRotation.Begin(gameObject, playTime, Quaternion.AngleAxis(90, Vector3.up));
        twRot.method = UITweener.Method.EaseIn;
        twRot.SetOnFinished(NextOpenAnimation);
        twRot.PlayForward();

    }

    private void NextOpenAnimation()
    {
        StartCoroutine(NextAnimation());
    }

    private IEnumerator NextAnimation()
    {
        yield return null;
        // Faces are swapped while edge-on, before the turn back to 0°.
        ShowBackCover(!m_isShowBackCover);
        float playTime = RotationTime / (m_RotationCount + 1);
        TweenRotation twRot = TweenRotation.Begin(gameObject, playTime, Quaternion.AngleAxis(0, Vector3.up));
        twRot.method = UITweener.Method.EaseIn;
        // At zero the NextOpenAnimation handler added in StartAnimation is removed, so this tween
        // ends the sequence; otherwise it chains into another flip.
        if(m_RotationCount <= 0) {
            twRot.RemoveOnFinished(new EventDelegate(NextOpenAnimation));
        }
        else {
            twRot.SetOnFinished(StartOpenAnimation);
        }
        twRot.PlayForward();
    }

    public void ShowBackCover(bool isShow)
    {
        m_isShowBackCover = isShow;
        m_BackCover.gameObject.SetActive(isShow);
        // The inventory icon shows only on the face side, and only on cards that enabled it in
        // SetData.
        _itemIcon.gameObject.SetActive (!isShow && m_UseItemIcon);
    }
}
