/*
 * One stat slot in the top bar. Value reads and writes the slot's label text. The click handlers
 * open shop tabs, and long presses show a tooltip through UserPropertyTooltip, with the text keyed
 * by textKey.
 */
using UnityEngine;

public class UserPropertyUnit : MonoBehaviour
{
	public UILabel lblValue;
	public string textKey;

	public string Value 
	{
		get { return lblValue.text; }
		set { lblValue.text = value; } 
	}

	public void Reposition(float x, float y)
	{
		// Only x and y are replaced; z is kept.
		Vector3 v = transform.localPosition;
		v.x = x;
		v.y = y;
		transform.localPosition = v;
	}

	public void On_Click()
	{
		PopShop.pop(false, string.Empty);
		PlayerHeros.Player.FieldStand();
	}

	public void On_Click_Stamina()
	{
		// Holding LeftControl sends a level-up request instead of opening the stamina shop.
		if(Input.GetKey(KeyCode.LeftControl))
			ClientNet.webServer.REQ_CharLvUp();
		else
			PopShop.pop(false, "stamina");
	}

	public void On_Click_Crystal()
	{
		PopShop.pop(false, "crystal");
	}

	public void On_Click_Gold()
	{
		PopShop.pop(false, string.Empty);
	}

	public void On_Click_Coin()
	{
		
	}
	
	public void On_Click_DoNotAction()
	{
		
	}

	public void On_LongClick()
	{
		string txt = LocalizeManager.Translate(textKey);
		UserPropertyTooltip.ShowTooltip(txt, transform);
	}

	public void On_UnClick()
	{
		UserPropertyTooltip.HideTooltip();
	}
	
	public void On_Click_GameInfo()
	{
		// Ignored on the Worldmap scene.
		if (Application.loadedLevelName == "Worldmap")
			return;

		PlayerHeros.Player.StopAutoMove();
		LobbyMyBag.pop(()=>{}) ;
	}

	public void On_LongClick_GameInfo()
	{
		CHero hero = PlayerHeros.Player;

		if (hero != null)
		{
			int lv = hero.Status.LV ;
			LevelExpInfo info = LevelExpData.GetData(lv);
			// With Acc 1000, Req 300 and EXP 850, userAccuExp is 150 and needUserExp is 150; they
			// are passed to the translation in that order after the level.
			int userAccuExp = info.Acc_Exp - PlayerHeros.EXP;
			int needUserExp = info.Req_Exp - userAccuExp;
			string userMsgText = LocalizeManager.Translate(textKey, lv.ToString(), needUserExp.ToString(), userAccuExp.ToString());

			int myVipLv = VIP_Manager.vip_lv ;
			VipInfo vipInfo = VipInfoData.GetData(myVipLv) ;
			if ( vipInfo != null )
			{
				// For example, with MaxExpCrystal 500 and exp_crystal 320, the value is 181.
				int needVipCrystal = vipInfo.MaxExpCrystal - VIP_Manager.exp_crystal  + 1;
				string vipMsgText = LocalizeManager.Translate("VIP 유저정보 툴팁", myVipLv, VIP_Manager.exp_crystal, needVipCrystal);

				// The VIP text is appended after a blank line only when data exists for the
				// current VIP level.
				userMsgText +="\n\n" ; //개행
				userMsgText += vipMsgText ;
			}

		
			UserPropertyTooltip.ShowTooltip(userMsgText, transform);
		}
	}

	public void On_LongClick_FarmInfo()
	{
		string farmInfoText = LocalizeManager.Translate(textKey, FarmData.ms_Farm_Max_Point) ;
		UserPropertyTooltip.ShowTooltip(farmInfoText, transform);
	}
}
