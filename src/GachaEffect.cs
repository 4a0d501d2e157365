/*
 * Each static pop variant creates the popup prefab under the NGUI scene, fills it through
 * SetMonster, SetInfo or the item card, and stores the callback in ShowEffect. SetInfo shows
 * either the model holder or the item card, never both. OnClickClose destroys the popup and then
 * runs the stored callback once.
 */
using UnityEngine;
using System;

/// <summary>
/// Reveal popup ("Prefabs/UI/GachaPrefab") for a monster, a hero or an item just made, drawn or
/// evolved: its model or card, name and grade; closing it runs the caller's onEnd.
/// </summary>
public class GachaEffect : MonoBehaviour
{
	public Transform m_tfModel;
	public GachaItemCard m_Card;
	public UILabel m_lblName;
	public UISprite m_StarGrade;
	public GameObject m_EvolveMark;

	Action m_OnEnd;

	static GachaEffect Create()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/UI/GachaPrefab", true);
		return go.GetComponent<GachaEffect>();
	}

	public static GachaEffect pop(AllyMonster mon, bool isEvolve, Action onEnd)
	{
		GachaEffect eff = Create();
		eff.setData(mon, isEvolve);
		eff.ShowEffect(onEnd);
		return eff;
	}

	public static GachaEffect pop(string monsterId, int grade, Action onEnd)
	{
		GachaEffect eff = Create();
		// This overload always shows the evolve mark, because it passes true for isEvolve.
		eff.SetMonster(monsterId, grade, true);
		eff.ShowEffect(onEnd);
		return eff;
	}

	public static GachaEffect popHero(CHero hero, bool isEvolve, Action onEnd)
	{
		GachaEffect eff = Create();
		// A clone is shown, so the caller's hero is never reparented; the clone is a child of the
		// popup and is destroyed with it.
		CHero clone = PlayerHeros.GetClone(hero);
		clone.transform.parent = eff.m_tfModel;
		clone.transform.localPosition = Vector3.zero;
		eff.SetInfo(false, hero.Status.NAME, hero.Status.GRADE, isEvolve);
		eff.ShowEffect(onEnd);
		return eff;
	}

	public static GachaEffect pop(InvenItem item, Action onEnd)
	{
		GachaEffect eff = Create();
		eff.setData(item);
		eff.ShowEffect(onEnd);
		return eff;
	}

	public void setData(AllyMonster mon, bool isEvolve)
	{
		SetMonster(mon.Id, mon.Grade, isEvolve);
	}

	public void setData(InvenItem item)
	{
		m_Card.SetData(item);
		// The item's grade becomes a star count through GachaEffectScene.ItemGradeToNumber, which
		// then sets the star sprite width.
		SetInfo(true, item.GetStaticInfo().Name, GachaEffectScene.ItemGradeToNumber(item.Grade), false);
	}

	void SetMonster(string monsterId, int grade, bool isEvolve)
	{
		GachaVisualData.AttachMonsterModel(monsterId, m_tfModel);
		SetInfo(false, MonsterAllyData.GetData(monsterId).Name, grade, isEvolve);
	}

	void SetInfo(bool isItem, string name, int grade, bool isEvolve)
	{
		m_Card.gameObject.SetActive(isItem);
		m_tfModel.gameObject.SetActive(!isItem);
		m_lblName.text = name;
		UI_Utill.SpriteWidthRate(m_StarGrade, grade);
		m_EvolveMark.SetActive(isEvolve);
	}

	public void ShowEffect(Action onEnd)
	{
		m_OnEnd = onEnd;
		gameObject.SetActive(true);
	}

	public void OnClickClose()
	{
		// Unity destroys the object only at the end of the frame, so m_OnEnd still runs after this
		// call.
		Destroy(gameObject);
		if (m_OnEnd != null)
			m_OnEnd();
	}
}
