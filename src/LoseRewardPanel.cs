/*
 * Result panel shown after a lost run. Create loads the prefab under the NGUI root. ShowResult
 * plays the lose clip, opens the panel, and fills the retry label from VIP revive counts. It also
 * fills the gold label and experience bar. It then rebuilds the reward grid with one slot per
 * m_ItemList entry before dispatching OnGameLosePanel. The retry button closes the panel before
 * invoking On_Retry.
 */
using UnityEngine;
using System;

public class LoseRewardPanel : RewardPanel 
{
	public System.Action On_Retry = null;
	public UIProgressBar expBar2;
	public UILabel _retryLabel;
	
	public static LoseRewardPanel Create()
	{
		GameObject go = NGUIScene.AddChild( "Prefabs/Dungeon/panelRewardLose", true );

		LoseRewardPanel panel = go.GetComponent< LoseRewardPanel >();

		return panel;
	}

	public void OnClick_retry()
	{
		Close();

		if( On_Retry != null ) 
		{
			On_Retry();
		}
	}

	public override void ShowResult()
	{
		AudioLive.PlayClip( "Battle_Lose", true );

		Open();

		VIP_Manager.GetVipInfo( () =>{
			
			// With no revives left, the label shows a different translated suffix in place of the
			// count. Otherwise it reads, for example, (2/5) for revive_count 2 and max 5. The
			// [ff0000]...[-] tags are NGUI colour markup.
			if( VIP_Manager.revive_count <= 0 )
			{
				_retryLabel.text = string.Format( "[ff0000]{0}[-] {1} ({2})", LocalizeManager.Translate("재도전"),LocalizeManager.Translate("하시겠습니까?"), LocalizeManager.Translate("회수 소진") );
			}
			else
			{
				_retryLabel.text = string.Format( "[ff0000]{0}[-] {1} ({2}/{3})", LocalizeManager.Translate("재도전"),LocalizeManager.Translate("하시겠습니까?"), VIP_Manager.revive_count, VIP_Manager.max_revive_count );
			}

		}, false, true);
		
		accGold.text = m_gold.ToString();

		LevelExpInfo levelInfo = LevelExpData.GetData (nLevel);
		// Acc_Exp minus Req_Exp is taken as the experience where the level starts. With Acc_Exp
		// 300, Req_Exp 100 and m_exp 250, the bar reads (250 - 200) / 100 = 0.5.
		expBar2.value = (m_exp - (levelInfo.Acc_Exp - levelInfo.Req_Exp)) / (float)levelInfo.Req_Exp;

		GameObject panel = gridSlot.gameObject;
		for( int dummy = 0, count = gridSlot.transform.childCount; dummy < count; dummy++ )
		{
			Destroy( gridSlot.transform.GetChild(dummy).gameObject);
		}

		// Destroy takes effect only at the end of the frame. Detaching the children now keeps the
		// old slots out of the grid's Reposition below.
		panel.transform.DetachChildren (); //clear all item components
		int i = 0;

		// The loop reads m_ItemList[i] before it checks for the end, so this check keeps an empty
		// list from being indexed.
		if( m_ItemList.Count > 0 )
		{
			while( true )
			{
				GameObject slotObj = NGUITools.AddChild(panel.gameObject, ResultItemSlotPrefab );
				GetItemData data = m_ItemList[ i ];

				// 아이템 정보 준비되면 보여줌
				data.goSlot = slotObj;
				string iconAtlas = string.Empty;
				string iconSpriteName = string.Empty;
				// 잠김
				slotObj.transform.Find("Mask").gameObject.SetActive(false);
				switch( data.type )
				{
				case "Weapon":
					iconAtlas = "iconAttack";
					WeaponInfo weapon = WeaponData.GetData(data.Id);
					if( weapon == null)
					{
						TELSAVAN.LogError( "WeaponInfo is null = "+data.Id );
					}
					else
					{
						iconSpriteName = weapon.Icon;
					}
					break;
				case "Armor":
					iconAtlas = "iconDefence";
					ArmorInfo armor = ArmorData.GetData(data.Id);
					if( armor == null)
					{
						TELSAVAN.LogError( "ArmorInfo is null = "+data.Id );
					}
					else
					{
						iconSpriteName = armor.Icon;
					}
					break;
				case "Accessory":
					iconAtlas = "iconAccessory";
					AccessoryInfo accessory = AccessoryData.GetData(data.Id);
					if( accessory == null)
					{
						TELSAVAN.LogError( "AccessoryInfo is null = "+data.Id );
					}
					else
					{
						iconSpriteName = accessory.Icon;
					}
					break;
				case "Material":
					MaterialInfo info = MaterialData.GetData(data.Id);
					if( info == null)
					{
						TELSAVAN.LogError( "MaterialInfo is null = "+data.Id );
					}
					else
					{
						InvenItemInfo.getIcon(info, out iconAtlas, out iconSpriteName);
					}
					// For core-type materials, the entry's type is replaced with the material's
					// own Type string. This changes what data.type holds for later readers of this
					// GetItemData.
					if( info != null && ( info.Type == "LeaderSkillCore"
					   || info.Type == "MonsterCore"
					   || info.Type == "WeaponCore"
					   || info.Type == "ArmorCore"
					   || info.Type == "AccessoryCore"))
					{
						data.type = info.Type;
					}
					break;
				case "Monster":
					iconAtlas = "iconMaterial";
					MonsterAllyInfo monsterAllyInfo = MonsterAllyData.GetData(data.Id);
					if( monsterAllyInfo == null)
					{
						TELSAVAN.LogError( "MonsterAllyInfo is null = "+data.Id );
					}

					// A missing monster record is treated as grade 0. That matches no case and
					// leaves the icon sprite empty.
					switch( monsterAllyInfo == null ? 0 : monsterAllyInfo.Grade )
					{
						case 4: //게임판
							iconSpriteName = "gold_core";
							break;
						case 2: //마법판
							iconSpriteName = "magic_core";
							break;
						case 1: //보통판
							iconSpriteName = "normal_core";
							break;
						case 3:
							iconSpriteName = "rare_core";
							break;
					}
					
					break;
				}
				// The count label is written only above one, so a single item keeps the prefab's
				// text.
				if(data.Count > 1)
				{
					slotObj.transform.Find("itemCount").gameObject.GetComponent<UILabel>().text = data.Count.ToString();
				}
				UISprite iconSprite = slotObj.transform.Find("itemIcon").gameObject.GetComponent<UISprite>();
				iconSprite.atlas = NGUIScene.GetAtlas( iconAtlas );
				iconSprite.spriteName = iconSpriteName;
				iconSprite.gameObject.SetActive( true );
				i++;
				panel.GetComponent<UIGrid>().Reposition();

				if( i == m_ItemList.Count)
					break;
			}
		}
		EventManager.dispatchEvent("OnGameLosePanel", null);
	}

}
