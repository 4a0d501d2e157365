/*
 * Draws one entry in the friend list, built either from a loaded CActor or from a UserDefault
 * whose actor arrives later through OnActor. setData(CActor) dims the icon in two cases: the
 * friend is more than _maxLevelGap levels above the player (unless the type is "adventure"), or
 * the friend is on cooldown. On cooldown it shows the time left and updates it on every SecTimer
 * event, then redraws itself when the time reaches zero. Clicks go to the FriendList found from
 * the root. The getters read level, last connect time and name from whichever source is set.
 */
using UnityEngine;

public class PartyFriendSlot : MonoBehaviour 
{
    public UILabel       _title;
	public InvenCharacter _userIcon;
	/// <summary>
	/// Allowed level gap. With the player at level 10, friends above level 15 are dimmed.
	/// </summary>
	[HideInInspector] static public int _maxLevelGap = 5;

	[HideInInspector] public CActor   _actor;
    [HideInInspector] public UserDefault _userInfo;
    [HideInInspector] public string _type;
	// Use this for initialization
	void Start () 
    {
        
	}

    void OnDestroy()
    {
        // Removes the SecTimer listeners registered with this slot as tag, so the countdown no
        // longer runs for a destroyed slot.
        EventManager.removeEventListenerByTag("SecTimer", this);
    }

	public void onClick()
	{
		// A dimmed slot ignores clicks, but for one on cooldown (always dimmed): its friend is offered for crystals.
		bool isUsed = _actor.Status.LastStageSec > 0;
		if(_userIcon.isDimmed() && !isUsed)
			return;

		FriendList friendList = UI_Utill.GetComponentFromRoot<FriendList>();
		friendList.SetSelected(this, isUsed);
	}

	public void setSelect(bool isSelect)
	{
        // Selecting or deselecting always clears the dimming; setData dims again afterwards where
        // needed.
        _userIcon.setDimmed(false);
		_userIcon.setSelected(isSelect);
        _userIcon.setCheck(isSelect);
	}

    public void setData(CActor actor, string type)
    {
        _type = type;
        _actor = actor;
        // Selection is reset first, because setSelect undims and the checks below must decide the
        // final dimming.
        setSelect(false);

        _title.text = actor.name;
        _userIcon.SetActor(actor ,gameObject, "friendSlot");

        // For example, a level 16 friend of a level 10 player is dimmed and shows no cooldown
        // timer.
        if (_actor != null && _type != "adventure" && _actor.Status.LV > PlayerHeros.Player.Status.LV + _maxLevelGap)
        {
            _userIcon.setDimmed(true);
        }
        else
        {
            
            if (_actor.Status.LastStageSec > 0)
            {
                _title.gameObject.SetActive(true);
                _title.text = UI_Utill.SecToTimeStr(_actor.Status.LastStageSec);
                _title.text += LocalizeManager.Translate(" 후 선택가능");

                //재료사용 잠김 고정
                _userIcon.setDimmed(true);
                // The listener is tagged with this slot. Once the cooldown reaches zero it removes
                // itself and calls setData again, which takes the undimmed branch.
                EventManager.addEventListener("SecTimer", ( ZEvent e) =>
                {
                    _title.text = UI_Utill.SecToTimeStr(_actor.Status.LastStageSec);
                    _title.text += LocalizeManager.Translate(" 후 선택가능");

                    if (_actor.Status.LastStageSec <= 0)
                    {
                        EventManager.removeEventListener(e);
                        setData(_actor, _type);
                    }
                }, this);
            }
            else
            {
                _userIcon.setDimmed(false);
            }
        }
    }

    public void setData(UserDefault userInfo, string type)
    {
        _type = type;
        _userInfo = userInfo;
        setSelect(false);

        _title.text = userInfo.Name;
        _userIcon.SetData(userInfo, gameObject , "PartyFriend", OnActor);
    }

    /// <summary>
    /// Called by the icon once the actor for a UserDefault is ready. The actor is hidden, then the
    /// slot is redrawn from it, keeping the earlier _type.
    /// </summary>
    public void OnActor(CActor actor)
    {
        _actor = actor;
        _actor.SetActive(false);
        setData(actor, _type);
    }

	public int getLevel()
	{
        // The actor is preferred over the user info; with neither set, the level is 0.
        if (_actor != null)
		    return _actor.Status.LV;

        if (_userInfo != null)
            return _userInfo.Lv;

        return 0;
	}

    public int getLastPlaySec()
    {
        if (_actor != null)
            return _actor.Status.LastConnectSec;

        if (_userInfo != null)
            return _userInfo.LastConnectSec;

        return 0;
    }

    public string getName()
    {
        if (_actor != null)
            return _actor.Status.NAME;

        if (_userInfo != null)
            return _userInfo.Name;

        return string.Empty;
    }
}
