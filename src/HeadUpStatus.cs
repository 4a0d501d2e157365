using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// HP bar and state-effect icons over a battle actor's head. All of them hang under one shared
/// "HeadUpObjs" object in the UI root, so a dialog can hide them together. The hits of a turn take
/// the actor's HP down here, one shown hit at a time, and the damage part of the bar then shrinks
/// to the new HP.
/// </summary>
public class HeadUpStatus : MonoBehaviour
{
    public static GameObject HeadUpObjs;

    public UIProgressBar hpBar;
    public UIProgressBar damageBar;
    /// <summary>Icon places for the actor's passive and state effects, in order.</summary>
    public UISprite[] slots = new UISprite[0];

    CActor target;

    public void SetTarget(CActor actor)
    {
        if (HeadUpObjs == null)
        {
            HeadUpObjs = new GameObject("HeadUpObjs");
            HeadUpObjs.transform.parent = NGUIScene.GetUIRoot().transform;
            HeadUpObjs.transform.localScale = Vector3.one;
        }
        transform.parent = HeadUpObjs.transform;
        transform.localScale = Vector3.one;
        target = actor;
        UpdateSlots();
    }

    void LateUpdate()
    {
        if (target == null)
        {
            Destroy(gameObject);
            return;
        }
        transform.position = target.GetHeadPosToScreen(CameraMode.Battle);
        damageBar.value = Mathf.Lerp(damageBar.value, hpBar.value, Time.deltaTime * 4f);
    }

    void ShowHP()
    {
        CStatus status = target.Status;
        hpBar.value = status.PrgsHP;
        if (target.partySlot != null)
        {
            target.partySlot.SetHP(status.PrgsHP, status.HP, status.MaxHP);
        }
    }

    /// <summary>Shows the HP as it is now, with no damage part.</summary>
    public void SetHP()
    {
        ShowHP();
        damageBar.value = hpBar.value;
    }

    public void SetDamage(int damage)
    {
        target.Status.HP = Mathf.Clamp(target.Status.HP - damage, 0, target.Status.MaxHP);
        ShowHP();
    }

    public void UpdateSlots()
    {
        List<IconInfo> icons = target.GetEffectItems();
        for (int i = 0; i < slots.Length; i++)
        {
            bool show = i < icons.Count && !string.IsNullOrEmpty(icons[i].Icon);
            slots[i].gameObject.SetActive(show);
            if (!show) continue;
            slots[i].atlas = NGUIScene.GetAtlas(icons[i].Atlas);
            slots[i].spriteName = icons[i].Icon;
        }
    }
}
