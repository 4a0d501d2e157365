/*
 * Shows an item or ally-monster icon under a title, then after a delay invokes a callback and can
 * destroy itself. Start begins the timer and reads the delay at that moment, so setData must run
 * before Start to change it. The callback and the self-destroy flag are read only after the wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemEffect : Panel {
	public InvenItemInfo _itemIcon = null;
	public InvenCharacter _charIcon = null;
	public UILabel _labelTite = null;
	public UITexture _aura;

    private System.Action _delegateOnEffectEnd = null;
    private bool _selfDestroy = false;
    /// <summary>
    /// Used when setData never runs; setData's own default is 5 seconds.
    /// </summary>
    private float _waitSecond = 2f;

	// Use this for initialization
	void Start () 
    {
        StartCoroutine(OnOpenpop());
	}

    IEnumerator OnOpenpop()
    {
        yield return new WaitForSeconds(_waitSecond);
        // Runs the callback before any self-destroy, so it executes while the panel still exists.
        if (_delegateOnEffectEnd != null)
        {
            _delegateOnEffectEnd();
        }

        if (_selfDestroy)
        {
            NGUITools.Destroy(this.gameObject);
        }
    }

	// Update is called once per frame
	void Update () {
	
	}
    /// <summary>
    /// Base overload shared by the two below. It marks the item icon with subtype "icon", so clicks
    /// on it do nothing and a long click opens the "myInfo" popup.
    /// </summary>
    public void setData(string title, System.Action onEnd, bool selfDestroy = false, float waitSecond = 5)
    {
        _waitSecond = waitSecond;

        if (_itemIcon != null)
        {
            _itemIcon._subType = "icon";
        }

        _selfDestroy = selfDestroy;

        if (_labelTite != null) _labelTite.text = title;
        _delegateOnEffectEnd = onEnd;
    }

    public void setData(ItemBase info, string title, System.Action onEnd, bool selfDestroy = false, float waitSecond = 5)
    {
        setData(title, onEnd, selfDestroy, waitSecond);

        // Only one of the two icons is shown: this overload hides the character icon.
        if (_charIcon != null) NGUITools.SetActive(_charIcon.gameObject, false);

        if (_itemIcon != null)
        {
            NGUITools.SetActive(_itemIcon.gameObject, true);
			// The panel becomes the owner, and a count of 1 keeps the stack number hidden.
			_itemIcon.SetData (info, 1, gameObject, string.Empty);
        }
    }
    public void setData(AllyMonster mon, string title, System.Action onEnd, bool selfDestroy = false, float waitSecond = 5)
    {
        setData(title, onEnd, selfDestroy, waitSecond);

		// The monster overload hides the item icon and shows the character icon, the reverse of
		// the item overload.
		if (_itemIcon != null) NGUITools.SetActive(_itemIcon.gameObject, false);
		if (_charIcon != null) { 
			_charIcon.SetAllyData(mon, gameObject, "icon");
			NGUITools.SetActive(_charIcon.gameObject, true);
		}
    }

	public void ShowAura( bool isShow ) {
		if( _aura != null ) {
			_aura.gameObject.SetActive( isShow );
		}
	}

    /// <summary>
    /// Does nothing extra on open; the coroutine started in Start does all the timing.
    /// </summary>
    public override void Open() { }
}
