/*
 * Shows one mail-list row, filled either from a NotiInfo mail or a GMNotiInfo notice; the setData
 * overload used decides whether _noti or _gm_noti is set, and PostPop.SetSelected reads that to
 * pick its panel. Clicking a row hands it to the PostPop found from the UI root.
 */
using UnityEngine;

public class PostSlot : MonoBehaviour {
	
	public UILabel _title;						// 우편제목
	public UILabel _msg;						// 우편 메시지
	public UILabel _new;						// 새로운 우편 표시.
	public UserIcon _userIcon;					// 유저 아이콘
	public UISprite _sprSlotSelect;				// 선택 이미지
	public InvenItemInfo _rewardItem;			// 보상물품 정보.
	public InvenCharacter _rewardMonster;		// 보상물품 정보.

	[HideInInspector]
	public NotiInfo _noti;						// 우편내용.
	[HideInInspector]
	public GMNotiInfo _gm_noti;					// 공지사항.

	/// <summary>
	/// The read flag changes only for a mail row being selected while unread is false: it becomes
	/// true, the new mark hides and one read request is sent. Later selections find it true and
	/// send nothing; deselecting never changes it.
	/// </summary>
	public void setSelect(bool isSelect)
	{
		_sprSlotSelect.gameObject.SetActive(isSelect);

		// 새로운 우편 > 기존 우편 변경.
		if (_noti != null && _noti.unread == false && isSelect == true)
		{
			_noti.unread = true;
			_new.gameObject.SetActive(false);
		
			ClientNet.webServer.REQ_NotificationRead(_noti.notification_id, null);
		}
	}

	public static string makePostTile (NotiInfo noti)
	{
		string title = string.Empty;
		title += "[FFB133]" + noti.sender_name + "[-][75D5E1]" +  LocalizeManager.Translate(" 님") + "[-]";
		return title;
	}

	/// <summary>
	/// setSelect(false) clears the highlight before filling, and it cannot send a read request. The
	/// new mark shows only while unread is false. The reward icon follows the same order as
	/// PostPop.SetSelected: item object, Monster, material type, then a generic id and type.
	/// </summary>
	public void setData(NotiInfo noti)
	{
		_noti = noti;
		setSelect(false);

		_title.text = makePostTile (noti);
		_msg.text = noti.message;

		if (noti.unread == true)
			_new.gameObject.SetActive(false);
		else
			_new.gameObject.SetActive(true);

		if (noti.reward != null)
		{
			if (noti.reward.item != null)
			{
				_rewardMonster.gameObject.SetActive(false);
				_rewardItem.SetData(noti.reward.item, gameObject, "icon");
			}
			else if (noti.reward.reward_type == "Monster")
			{
				_rewardItem.gameObject.SetActive(false);
				_rewardMonster.SetMonsterData(noti.reward.reward_id, null, string.Empty);
			}
			else if (MaterialItem.isMaterialType(noti.reward.reward_type))
			{
				_rewardMonster.gameObject.SetActive(false);
				_rewardItem.SetData(noti.reward.reward_id, "Material", noti.reward.count, gameObject, "icon");
			}
			else
			{
				_rewardMonster.gameObject.SetActive(false);
				_rewardItem.SetData(noti.reward.reward_id, noti.reward.reward_type, noti.reward.count, gameObject, "icon");
			}
		}
		else
		{
			_rewardItem.gameObject.SetActive(false);
			_rewardMonster.gameObject.SetActive(false);
		}
		
		if (noti.sender_char_id.Length > 0)
			_userIcon.SetData(noti.sender_char_id, gameObject, onActor);
		else
			UI_Utill.setTexture(_userIcon._defaultImg, "iconMonster", "Bat", true);
	}

	/// <summary>
	/// Notice rows show the date in the message label, never show the new mark or a reward, and use
	/// the default icon.
	/// </summary>
	public void setData(GMNotiInfo noti)
	{
		_gm_noti = noti;
		setSelect(false);
		
		_title.text = noti.subject;
		_msg.text = noti.date;
		
		_new.gameObject.SetActive(false);
			
		_rewardItem.gameObject.SetActive(false);
		_rewardMonster.gameObject.SetActive(false);

		UI_Utill.setTexture(_userIcon._defaultImg, "iconMonster", "Bat", true);
	}

	public void onActor(CActor actor)
	{
		
	}

	/// <summary>
	/// The popup found from the root does the selection, so its previous row is unhighlighted.
	/// </summary>
	public void onClick()
	{
		PostPop postpop = UI_Utill.GetComponentFromRoot<PostPop>(false);
		postpop.SetSelected(this);
	}
}
