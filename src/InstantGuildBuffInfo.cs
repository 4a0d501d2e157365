/*
 * Shows one shared buff tooltip near the mouse for three kinds of buff data. Each pop overload
 * creates the prefab into the static _inst on first use. It then activates it, fills its labels
 * through the matching SetData overload, places it with popPosition and fades it in. hide only
 * deactivates it, so the next pop reuses the same instance. popPosition reads _inst, so it must
 * run after _inst is assigned.
 */
using UnityEngine;

public class InstantGuildBuffInfo : MonoBehaviour
{
    public UILabel _title;

    public UISprite _sprBg;
    public UILabel _labelDesc;
    public UILabel _labelDesc2;

    public UIWidget _desc;
    public UIWidget _desc2;
    
    /// <summary>
    /// Shared by every pop overload and by hide. Unity's overloaded null check treats a destroyed
    /// instance as null, so pop recreates it in that case.
    /// </summary>
    static InstantGuildBuffInfo _inst = null;



    public static InstantGuildBuffInfo pop(GuildOwnBuffInfo info, GameObject clicked)
    {
        if (_inst == null)
        {
            GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/InstantGuildBuffInfo", false);
            _inst = go.GetComponent<InstantGuildBuffInfo>();
        }

        _inst.gameObject.SetActive(true);
        _inst.SetData(info);

        popPosition(clicked);


        // The 0.4 second fade from 0 to 1 restarts on every pop, even if the tooltip was already
        // visible.
        UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1, null);

        return _inst;
    }

    public static InstantGuildBuffInfo pop(UsingBuffInfo info, GameObject clicked)
    {
        if (_inst == null)
        {
            GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/InstantGuildBuffInfo", false);
            _inst = go.GetComponent<InstantGuildBuffInfo>();
        }

        _inst.gameObject.SetActive(true);
        _inst.SetData(info);

        popPosition(clicked);


        UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1, null);

        return _inst;
    }

	public static InstantGuildBuffInfo pop(VipBuff info, GameObject clicked)
	{
		if (_inst == null)
		{
			GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/InstantGuildBuffInfo", false);
			_inst = go.GetComponent<InstantGuildBuffInfo>();
		}
		
		_inst.gameObject.SetActive(true);
		_inst.SetData(info);
		
		popPosition(clicked);

		
		UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1, null);
		
		return _inst;
	}

    #region position
    static void popPosition(GameObject clicked)
    {
        Vector3 pos = new Vector3(0, 0, 0);

        pos = UI_Utill.GetMouseScreenPos();
        Vector3 localPos = _inst.transform.localPosition;


        // When the mouse x is positive the box goes to the left, otherwise to the right, offset by
        // 190 plus 65 times the clicked object's x scale; e.g. pos.x 300 with scale 1 gives 300 -
        // 190 - 65 = 45.
        if (pos.x > 0)
        {
            localPos.x = pos.x-190-65 * clicked.transform.localScale.x;
        }
        else
        {
            localPos.x = pos.x+190+65 * clicked.transform.localScale.x;
        }

        // localPos.y starts at mouse y plus half the background height and is clamped against
        // ±360; e.g. height 200 and y 300 give bottomY 400 > 360, so y becomes 360, while y -300
        // gives topY -400 < -360, so y becomes -360 + 200 = -160.
        float maxHeight = 360;
        float halfSize = _inst._sprBg.height/2;
        float bottomY = pos.y + halfSize;
        float topY = pos.y - halfSize;
        pos.y += halfSize;

        localPos.y = pos.y;

        if (bottomY > maxHeight)
        {
            localPos.y = maxHeight;
        }

        if (topY < -maxHeight)
        {
            localPos.y = -maxHeight + halfSize * 2;
        }

        _inst.transform.localPosition = localPos;
    }
    #endregion 

    public static void hide()
    {
        if (_inst != null)
        {
            _inst.gameObject.SetActive(false);
        }
    }

    public void SetData(GuildOwnBuffInfo info)
    {
        _title.text = UI_Utill.translateBuffTitle(info.id) + "  Lv." + info.level;

        _labelDesc.text = UI_Utill.GetBuffDesc(info.id, info.level, info.value);

        // The second line is chosen by buff id; "VIPExp" keeps whatever text _labelDesc2 already
        // had, and any unlisted id clears it.
        if (info.id == "Attack")
        {
            _labelDesc2.text = LocalizeManager.Translate("길드버프 공격력 설명");
        }
        else if (info.id == "Hp")
        {
            _labelDesc2.text = LocalizeManager.Translate("길드버프 체력 설명");
        }
        else if (info.id == "Exp")
        {
            _labelDesc2.text = LocalizeManager.Translate("길드버프 경험치 설명");
        }
        else if (info.id == "VIPExp")
        {
        }
        else if (info.id == "MonsterGrow")
        {
            _labelDesc2.text = LocalizeManager.Translate("길드버프 성장 설명");
        }
        else if (info.id == "Gold")
        {
            _labelDesc2.text = LocalizeManager.Translate("길드버프 골드 설명");
        }
        else
        {
            _labelDesc2.text = string.Empty;
        }
    }

    public void SetData(UsingBuffInfo info)
    {
        _title.text = UI_Utill.translateBuffTitle(info.id);

        // Consumable buffs have no level here, so level 1 is passed; the value also fills the {0}%
        // placeholder of the second line.
        _labelDesc.text = UI_Utill.GetBuffDesc(info.id, 1, info.value);
        
        if (info.id == "GoldBuff_10")
        {
            _labelDesc2.text = LocalizeManager.Translate("던전에서 획득한 골드를 {0}% 올려주는 버프", info.value);
        }
        else if (info.id == "ExpBuff_10")
        {
            _labelDesc2.text = LocalizeManager.Translate("던전에서 획득한 경험치를 {0}% 올려주는 버프", info.value);
        }
        else
        {
            _labelDesc2.text = string.Empty;
        }
    }
	
	public void SetData(VipBuff info)
	{
		// VIP buffs carry ready-made name and description text, so no lookup is made and the
		// second line is cleared.
		_title.text = info.Name;
		
		_labelDesc.text = info.DescInfo;
		
		_labelDesc2.text = string.Empty;
	}
}
