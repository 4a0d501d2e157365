/*
 * Builds a test popup that lists every distinct effect name found in the active skill data as a
 * column of slots, with one slot selected at a time. PopEffectTest.pop instantiates the popup
 * prefab and calls setData, which walks every skill's keys and key effects and keeps the first
 * KeyEffectInfo seen for each non-empty effect name. It then clones the hidden template slot into
 * the grid once per kept effect. Slots report clicks to the popup, which they find from the UI
 * root, and the popup moves the highlight. A long press also speeds game time up sixfold and
 * repeatedly fires the "one_reinforce_monster" event until release, then restores the saved time
 * scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

//-----------------------------------------------------
public class EffectTestSlot : MonoBehaviour
{
	public UILabel _title;
	public UISprite _sprSlotSelect;

	[HideInInspector]
	public KeyEffectInfo _info;

	//-----------------------------------------------------
	private void Start()
	{

	}

	//-----------------------------------------------------
	private void OnDestroy()
	{
		// If the slot is destroyed during a long press, the coroutine stops with it and never
		// reaches its own restore step, so the saved time scale is put back here; otherwise the
		// game would stay at 6x.
		if (m_longClickRoutine != null)
		{
			Time.timeScale = m_fSavedScale;
			m_longClickRoutine = null;
		}
	}

	//-----------------------------------------------------
	public void setSelect(bool isSelect)
	{
		_sprSlotSelect.gameObject.SetActive(isSelect);
	}
	
	//-----------------------------------------------------
	public void setData(int index, KeyEffectInfo info)
	{
		_info = info;

		// Clones start unhighlighted; the label is the 1-based position followed by " : " and the
		// effect name, e.g. index 3 gives a label starting "3 : ".
		setSelect(false);
		_title.text = index.ToString();
		_title.text += " : " + info.Effect;
	}

	//-----------------------------------------------------
	public void onClick()
	{
		// SetSelected ignores a click on the slot that is already selected, so clicking the
		// current slot keeps its highlight on.
		PopEffectTest popEffectTest = UI_Utill.GetComponentFromRoot<PopEffectTest>();
		popEffectTest.SetSelected(this);
		return;
	}

	//-----------------------------------------------------
	public void On_LongClick()
	{
		PopEffectTest popEffectTest = UI_Utill.GetComponentFromRoot<PopEffectTest>();
		popEffectTest.SetSelected(this);

		// This flag is polled by the coroutine loop and cleared by On_UnClick, which ends the loop
		// at its next wake-up.
		m_isLongClicked = true;
		// A repeated long press restarts the coroutine but keeps the scale captured the first
		// time, because capturing again would record 6.0 and the real scale would never come back.
		if (m_longClickRoutine != null)
		{
			StopCoroutine(m_longClickRoutine);
		}
		else
		{
			m_fSavedScale = Time.timeScale;
		}
		m_longClickRoutine = StartCoroutine(onLongClick());
	}

	//-----------------------------------------------------
	public void On_UnClick()
	{
		m_isLongClicked = false;
	}

	//-----------------------------------------------------
	IEnumerator onLongClick()
	{
		Time.timeScale = 6.0f;

        int nUseCount = 0;
		while (m_isLongClicked)
		{
            nUseCount++;
			EventManager.dispatchEvent("one_reinforce_monster");

			// WaitForSeconds counts scaled time, so at a time scale of 6.0 the event fires about
			// every 1/6 of a real second.
			yield return new WaitForSeconds(1.0f);
		}

		// Clearing the handle lets the next long press capture the time scale afresh.
		Time.timeScale = m_fSavedScale;
		m_longClickRoutine = null;
	}

	//-----------------------------------------------------
	private bool m_isLongClicked;
	/// <summary>
	/// Non-null only while the long-press coroutine runs; OnDestroy and On_LongClick test it.
	/// </summary>
	private Coroutine m_longClickRoutine;
	/// <summary>
	/// Time scale saved before the first long press of a run.
	/// </summary>
	private float m_fSavedScale;

	//-----------------------------------------------------
}

//-----------------------------------------------------
public class PopEffectTest : MonoBehaviour
{
	public UIGrid _scrollGridList;
	public EffectTestSlot _slotTemplate;

	/// <summary>
	/// Null until the first click on any slot.
	/// </summary>
	private EffectTestSlot _selectedSlot;

	private List<EffectTestSlot> _EffectTestSlotList = new List<EffectTestSlot>();

	private bool isClickClose = false;

	//-----------------------------------------------------
	public static void pop()
	{
		// setData runs immediately after instantiation, before this component's Start fades it in
		// and hooks the back key.
		GameObject go = NGUIScene.AddChild("Prefabs/UI/Option/PopEffectTest");
		PopEffectTest script = go.GetComponent<PopEffectTest>();
		script.setData();
	}

	//-----------------------------------------------------
	void Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0.0f, 1.0f);

		// The back key runs the same close path as the close button; OnDestroy removes the
		// subscription.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}

	//-----------------------------------------------------
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
		// Closing the popup by any path turns the player joystick back on.
		PlayerControlManager.ActivateJoystick(true);
	}

	//-----------------------------------------------------
	public void OnClickClose()
	{
		TELSAVAN.Log("OnClickClose");
		isClickClose = true;
		NGUITools.Destroy(gameObject);
	}

	//-----------------------------------------------------
	public void SetSelected(EffectTestSlot slot)
	{
		if (_selectedSlot == slot)
		{
			return;
		}

		if (_selectedSlot != null)
		{
			_selectedSlot.setSelect(false);
		}
		_selectedSlot = slot;

		// slot is dereferenced here, so a null argument throws.
		_selectedSlot.setSelect(true);
		return;
	}

	//-----------------------------------------------------
	public void setData()
	{
		// The template is hidden and moved out from under the grid, so it is not laid out as an
		// entry; each clone is activated individually.
		_slotTemplate.gameObject.SetActive(false);
		_slotTemplate.gameObject.transform.parent = this.transform;

		// Keyed by effect name so duplicates across skills collapse to the first one found; e.g.
		// two keys using the same effect produce one slot.
		Dictionary<string, KeyEffectInfo> kvEffectInfo = new Dictionary<string, KeyEffectInfo>();
		List<ActiveSkillInfo> list = ActiveSkillData.ActiveSkillInfoList;
		for (int i = 0; i < list.Count; i++)
		{
			ActiveSkillInfo skill = list[i];
			for (int k = 0; k < skill.KeyList.Count; k++)
			{
				for (int j = 0; j < skill.KeyList[k].KeyEffectList.Count; j++)
				{
					KeyEffectInfo effectInfo = skill.KeyList[k].KeyEffectList[j];

					if (String.IsNullOrEmpty(effectInfo.Effect))
					{
						continue;
					}

					if (kvEffectInfo.ContainsKey(effectInfo.Effect) == false)
					{
						kvEffectInfo.Add(effectInfo.Effect, effectInfo);
					}
				}
			}
		}

		TELSAVAN.Log("Effect Count : " + kvEffectInfo.Count);

		int cnt = 0;
		foreach (KeyValuePair<string, KeyEffectInfo> pair in kvEffectInfo)
		{
			cnt++;


			KeyEffectInfo info = pair.Value;
			// Every listed effect gets a DestroyTime of 3 seconds before it is handed to its slot.
			info.DestroyTime = 3.0f;

			GameObject prefabObj = (GameObject)Resources.Load("Prefabs/UI/Option/EffectTestSlot", typeof(GameObject));
			// Each slot is cloned from the in-scene template and parented to the grid.
			prefabObj = NGUITools.AddChild(_scrollGridList.gameObject, _slotTemplate.gameObject);
			prefabObj.SetActive(true);

			EffectTestSlot script = prefabObj.GetComponent<EffectTestSlot>();
			script.setData(cnt, info);
		}

		// Repositioning once after all slots are added lays the grid out a single time.
		_scrollGridList.Reposition();
	}
}
