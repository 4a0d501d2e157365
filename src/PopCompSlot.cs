/*
 * Holds one compose slot. Awake stores the slot's starting position. SetData keeps a reference to
 * the chosen inventory monster and marks it as composing, and Reset restores the position, the
 * visuals and the monster's mark. OnTweenComplete runs, once, the callback that PopCompMonster
 * sets before tweening the slot.
 */
using System;
using UnityEngine;

public class PopCompSlot : MonoBehaviour
{
	public GameObject _compCharBg;

	public GameObject _compEffect;

	public InvenCharacter _compMonIcon;

	public InvenCharacter _monRef;

	private Vector3 localPos;

	public Action OnTweenEffectEnd;

	private void Awake()
	{
		this.localPos = base.transform.localPosition;
		this.Reset();
	}

	public void Reset()
	{
		base.transform.localPosition = this.localPos;
		this._compCharBg.SetActive(true);
		this._compEffect.SetActive(false);
		this._compMonIcon.gameObject.SetActive(false);
		if (this._monRef != null)
		{
			this._monRef.setCompose(false);
		}
		this._monRef = null;
	}

	public bool IsCompMon()
	{
		return this._monRef != null;
	}

	public bool IsEqual(InvenCharacter invenMon)
	{
		// An empty slot compares equal to null.
		return this._monRef == invenMon;
	}

	public void SetActiveEffect(bool active)
	{
		this._compEffect.SetActive(active);
	}

	public bool SetData(InvenCharacter invenMon)
	{
		if (invenMon == null)
		{
			return false;
		}
		AllyMonster allyActor = invenMon._allyActor;
        if (allyActor == null)
        {
            return false;
        }
		// A previously held monster is unmarked before the new one is taken, so only slotted
		// monsters stay marked.
		if (this._monRef != null)
		{
			this._monRef.setCompose(false);
		}
		this._monRef = invenMon;
		this._monRef.setCompose(true);
		this._compMonIcon.SetActor(allyActor.Actor, base.gameObject, string.Empty);
		this._compMonIcon.gameObject.SetActive(true);
		return true;
	}

	public string GetMonsterId()
	{
		string result = string.Empty;
		// Returns an empty string when the slot is empty or the held monster has no _actor.
		if (this._monRef != null && this._monRef._actor != null)
		{
			result = this._monRef._allyActor.UID;
		}
		return result;
	}

	public AllyMonster GetAllyMonster()
	{
		return this._monRef._allyActor;
	}

	public void OnClickInven(InvenCharacter clicked)
	{
		this._compMonIcon.gameObject.SetActive(false);
		this._monRef.setCompose(false);
		this._monRef = null;
	}

	public void OnTweenComplete()
	{
		if (this.OnTweenEffectEnd != null)
		{
			this.OnTweenEffectEnd();
			// The callback is cleared after it runs, so a later tween on this slot won't send the
			// request again.
			this.OnTweenEffectEnd = null;
		}
	}
}
