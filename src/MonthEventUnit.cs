/*
 * Shows one day cell of a monthly login reward calendar and whether that day is gained. SetData
 * reads the day's JSON entry, keeps it in dayInfo, and fills one of four icon objects and the
 * count label. SetVipData fills the cell from a VIP experience entry instead and flags it so no
 * message popup follows. OnLongClick reads dayInfo again to open a detail popup for monster and
 * material rewards. PlayGainAnimaition plays the gained mark's scale tween; EndAnimation then
 * plays a sound and a splash and schedules ShowMsgPopup.
 */
using UnityEngine;

public class MonthEventUnit : MonoBehaviour {

	public UILabel lblDay;
	public UILabel lblCount;

	public GameObject Icon_Monster;
	public GameObject Icon_Material;
	public GameObject Icon_Costume;
	public GameObject Icon_ETC;

	public GameObject gainObj;
	
	[HideInInspector]
	public JSONObject dayInfo;

	/// <summary>
	/// Set only by SetVipData; when it is true, EndAnimation skips the message popup.
	/// </summary>
	private bool isVIPEXP = false;

	public void SetVipData(VipLoginExpRewardInfo info, bool isGained)
	{
		isVIPEXP = true;
		lblDay.text = info.Day.ToString();
		lblCount.text = "X " + info.VipExp;

		if (isGained) {
			gainObj.SetActive(true);
		}

		Icon_ETC.SetActive(true);
		UI_Utill.setTexture(Icon_ETC.GetComponent<UISprite>(), "invenAtlas", "icon_vipexp", true);
	}

	public void SetData(JSONObject data) 	{
		// Kept for OnLongClick and ShowMsgPopup, which read it again later.
		dayInfo = data;
		JSONObject rewardJs = data["Reward"];

		int day = (int)data["Id"].n;
		string id = rewardJs["Id"].str;
		string rType = rewardJs["RewardType"].str;
		int index = (int)rewardJs["Count"].n;

		// Days before UserAccount.SLogin count as gained. With SLogin 5, days 1 to 4 get the mark
		// and day 5 does not.
		bool isGained = day < UserAccount.SLogin;

		lblDay.text = day.ToString();
		switch (rType) {
		case "Monster":
			MonsterAllyInfo mInfo = MonsterAllyData.GetData(id);
			if(mInfo == null)
			{
				TELSAVAN.Log("MonthEventUnit - Monster : " + id + " nothing ");
				// An early return here also leaves the count label and gained mark unset for this
				// cell.
				return;
			}

			Icon_Monster.SetActive(true);
			// The attribute sprite is cleared, so only the monster icon shows.
			Icon_Monster.transform.FindChild("Attr").GetComponent<UISprite>().spriteName = string.Empty;
			Icon_Monster.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = mInfo.Icon;
			break;
		case "Material":
			MaterialInfo metInfo = MaterialData.GetData(id);
			if(metInfo == null)
			{
				TELSAVAN.Log("MonthEventUnit - Material : " + id + " nothing ");
				return;
			}

			bool isTexture = false;
			if (metInfo.Type == "MonsterCore" || metInfo.Type == "ArmorCore" ||
					metInfo.Type == "WeaponCore" || metInfo.Type == "AccessoryCore") {
				isTexture = true;
			}

			string atlas = string.Empty;
			string icon = string.Empty;
			// getIcon returns both the atlas and the sprite name through out parameters.
			InvenItemInfo.getIcon(metInfo, out atlas, out icon);

			Icon_Material.SetActive(true);
			UISprite GA_Icon = Icon_Material.transform.FindChild("Icon").GetComponent<UISprite>();
			UI_Utill.setTexture(GA_Icon, atlas, icon, true);
			break;
		case "Costume":
			CostumeInfo cInfo = CostumeData.GetData(id);
			if(cInfo == null)
			{
				TELSAVAN.Log("MonthEventUnit - CostumeData : " + id + " nothing ");
				return;
			}

			Icon_Costume.SetActive(true);

			// The first letter of the lowercased gender is appended, so icon cos01 with gender
			// Female gives cos01_f.
			string icon_name = cInfo.Icon + "_" + PlayerHeros.Player.Feature.Gender.ToLower()[0];
			Icon_Costume.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = icon_name;
			break;
		case "Gold":
			Icon_ETC.SetActive(true);
			UI_Utill.setTexture(Icon_ETC.GetComponent<UISprite>(), "invenAtlas", "icon_gold2", true);
			break;
		case "Crystal":
			Icon_ETC.SetActive(true);
			Icon_ETC.GetComponent<UISprite>().spriteName = "icon_cristal";
			break;
		case "Friend":
			Icon_ETC.SetActive(true);
			Icon_ETC.GetComponent<UISprite>().spriteName = "icon_friendship";
			break;
		case "Potion":
			Icon_ETC.SetActive(true);
			UI_Utill.setTexture(Icon_ETC.GetComponent<UISprite>(), "Dungeon_Atlas", "icon_hp_potion", true);
			break;
		case "VIPExp":
			Icon_ETC.SetActive(true);
			UI_Utill.setTexture(Icon_ETC.GetComponent<UISprite>(), "invenAtlas", "icon_vipexp", true);
			break;
		default :
			TELSAVAN.Log("MonthEventUnit - " + rType + " nothing ");
			break;
		}

		// A count of zero or less leaves the count label unchanged.
		if(index > 0)
		{
			
			lblCount.text = "X " + index;
	    }	
		
		if(isGained) {
			gainObj.SetActive(true);
		}
	}

	public void OnLongClick()
	{
		JSONObject rewardJs = dayInfo["Reward"];
		
		int day = (int)dayInfo["Id"].n;
		string id = rewardJs["Id"].str;
		string rType = rewardJs["RewardType"].str;
		int index = (int)rewardJs["Count"].n;
		
		bool isGained = day < UserAccount.SLogin;
		
		lblDay.text = day.ToString();
		// Only monster and material rewards open a popup; the other types only set the day label.
		switch (rType) {
		case "Monster":
			MonsterAllyInfo mInfo = MonsterAllyData.GetData(id);
			if(mInfo == null)
			{
				TELSAVAN.Log("MonthEventUnit - Monster : " + id + " nothing ");
				return;
			}

			InstantAllyMonInfo.pop(this, mInfo);
			break;
		case "Material":
			MaterialInfo metInfo = MaterialData.GetData(id);
			if(metInfo == null)
			{
				TELSAVAN.Log("MonthEventUnit - Material : " + id + " nothing ");
				return;
			}

			InstantItemInfo.popByInfo(metInfo, string.Empty);
	        break;
		case "Costume":
			CostumeInfo cInfo = CostumeData.GetData(id);
			break;
		case "Gold":
		    break;
		case "Crystal":
		    break;
		case "Friend":
		    break;
		case "Potion":
		    break;
		case "VIPExp":
		    break;
		default :
			TELSAVAN.Log("MonthEventUnit - " + rType + " nothing ");
			break;
		}
	}

	public void OnUnClick()
	{
		InstantItemInfo.hide();
	}
	
	public void PlayGainAnimaition()
	{
		gainObj.SetActive(true);
		// EndAnimation is set as the finish callback, so the sound, splash and popup follow the
		// scale animation.
		TweenScale ts = gainObj.GetComponent<TweenScale>();
		ts.enabled = true;
		ts.SetOnFinished(EndAnimation);
	}

	public void EndAnimation()
	{
		AudioLive.PlayClip("UI_Monster_Star", true);
		UI_Utill.AddSplashAnimation(gainObj, 3f, 0.5f);
		if(!isVIPEXP)
			Invoke("ShowMsgPopup", 0.5f);
	}

	public void ShowMsgPopup()
	{
		string desc = dayInfo["Desc"].str;
		int day = (int)dayInfo["Id"].n;
		
		JSONObject rewardJs = dayInfo["Reward"];
		int index = (int)rewardJs["Count"].n;

		// The popup is built from the day number and the entry's Desc text.
		popDailyRewardConfirm.Pop(day, desc);
	}
}
