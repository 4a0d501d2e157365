/*
 * Shows one buff in an NGUI icon. The guild, purchased or VIP overload stores its record and calls
 * the string-keyed SetBuff, which sets the icon, title and description for that kind. A long press
 * opens a buff info popup for the stored record, and release hides it.
 */
using UnityEngine;

public class BuffIcon : MonoBehaviour 
{

	private GuildOwnBuffInfo _guildBuffInfo = null;
	private UsingBuffInfo _buyingBuffInfo = null;
	private VipBuff _vipBuffInfo = null;

	public UISprite _icon;
	public UISprite _bg;
	public UILabel _lblBottom;
	public UISprite _sprDimmed; // 비활성화일때 어둡게 표시
	public UILabel _lblTitelLevel;
	public UILabel _lblDesc;

	[HideInInspector]
	public GameObject _evtReciever;

	[HideInInspector]
	public CActor _owner;

	//---------------------------------------------------
	// private
	private int _lv = 1;

	public void On_Click()
	{
		TELSAVAN.Log("BuffIcon OnClick");
		if (_evtReciever == null)
			return;
	}

	public void OnLongClick()
	{
		TELSAVAN.Log("BuffIcon OnLongClick");

		// Guild info is checked before purchased and VIP. The setters never clear the other
		// fields, so a record stored earlier on this icon keeps its priority.
		if (_guildBuffInfo != null)
		{
			InstantGuildBuffInfo.pop(_guildBuffInfo, gameObject);
		}
		else if (_buyingBuffInfo != null)
		{
			InstantGuildBuffInfo.pop(_buyingBuffInfo, gameObject);
		}
		else if (_vipBuffInfo != null)
		{
			InstantGuildBuffInfo.pop(_vipBuffInfo, gameObject);	
		}
	}

	public void OnUnClick()
	{
		TELSAVAN.Log("BuffIcon OnUnClick");
		InstantGuildBuffInfo.hide();
	}

	public void SetBottomString(string str)
	{
		if (_lblBottom == null)
			return;

		// An empty string hides the bottom label; str must not be null because its Length is read.
		if (str.Length == 0)
		{
			_lblBottom.gameObject.SetActive(false);
			return;
		}
		_lblBottom.gameObject.SetActive(true);
		_lblBottom.text = str;
	}

	// 비활성화일때 어둡게 표시
	public void SetDimmed(bool isDimmed)
	{
		if (_sprDimmed != null)
		{
			if (isDimmed)
				_sprDimmed.gameObject.SetActive(true);
			else
				_sprDimmed.gameObject.SetActive(false);
		}
	}

	public void SetEmpty()
	{
		SetDimmed(false);

		UI_Utill.setTexture(_icon, "iconSkill", "icon_skill_none");
	}

	public void SetGuildBuff(GuildOwnBuffInfo buffInfo, GameObject evtReciever = null)
	{
		_evtReciever = evtReciever;
		_guildBuffInfo = buffInfo;

		SetBuff("guild", buffInfo.id, buffInfo.level, buffInfo.value, evtReciever);
	}

	public void SetBuff(UsingBuffInfo buffInfo, GameObject evtReciever = null)
	{
		_evtReciever = evtReciever;
		_buyingBuffInfo = buffInfo;
		SetBuff("buy", buffInfo.id, 1, (float)buffInfo.value, evtReciever);
	}

	public void SetBuff(VipBuff buffInfo,  GameObject evtReciever = null)
	{
		_evtReciever = evtReciever;
		_vipBuffInfo = buffInfo; 
		SetBuff("vip", buffInfo.Id, 1, (float)buffInfo.Value, evtReciever);
	}

	/// <summary>
	/// Only the kinds vip, buy and guild change the display; any other string only stores the event
	/// receiver.
	/// </summary>
	public void SetBuff(string buyOrGuild, string id, int level, float value, GameObject evtReciever = null)
	{
		_evtReciever = evtReciever;

		string name = string.Empty;

		if (buyOrGuild == "vip")
		{
			SetBottomString(string.Empty);

			// The VIP icon is read from the stored _vipBuffInfo, so the VipBuff overload must have
			// run first.
			UI_Utill.setTexture(_icon, "iconBuff", _vipBuffInfo.Icon);

			if (_lblTitelLevel != null)
			{
				_lblTitelLevel.text = UI_Utill.translateBuffTitle(id);
			}

			if (_lblDesc != null)
			{
				_lblDesc.text = UI_Utill.GetBuffDesc(id, level, value);		
			}
		}
		else if (buyOrGuild == "buy")
		{
			SetBottomString(string.Empty);

			UI_Utill.setTexture(_icon, "pubAtlas", UI_Utill.GetBuffIcon(id));

			// Purchased buffs clear the atlas of this object's own UISprite and hide the
			// background.
			GetComponent<UISprite>().atlas = null;
			_bg.enabled = false;

			if (_lblTitelLevel != null)
			{
				_lblTitelLevel.text = UI_Utill.translateBuffTitle(id);
			}

			if (_lblDesc != null)
			{
				_lblDesc.text = UI_Utill.GetBuffDesc(id, level, value);
			}
		}
		else if (buyOrGuild == "guild")
		{
			// Level 3 gives bottom text +3 and the title Name [00ffff]Lv.3[-], which NGUI draws in
			// cyan.
			SetBottomString("+" + level);

			UI_Utill.setTexture(_icon, "iconGuild", UI_Utill.GetBuffIcon(id));

			name = UI_Utill.translateBuffTitle(id);
			if (_lblTitelLevel != null)
			{
				_lblTitelLevel.text = name + " [00ffff]Lv." + level + "[-]";
			}

			if (_lblDesc != null)
			{
				_lblDesc.text = UI_Utill.GetBuffDesc(id, level, value);
			}
		}
	}
}
