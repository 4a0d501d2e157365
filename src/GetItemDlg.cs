/*
 * Builds and shows a popup naming an acquired item. SetData resolves an icon atlas, sprite and
 * localized description from the type and id through the matching data table, and colours the
 * label by grade. One of the ShowGetItemDlg overloads then activates the object, places it on
 * screen and restarts its position and alpha tweens. GetItemDlgData only bundles a type, an id and
 * a count.
 */
using UnityEngine;

public class GetItemDlgData  {

	public string type; //item type
	public string id; //item id
	public int count = 1;

	public GetItemDlgData(string _type, string _id="", int _count =1)
	{
		type = _type;
		id = _id;
		count = _count;
	}
}

public class GetItemDlg : MonoBehaviour {
	public UISprite iconSprite;
	public UILabel descLabel;

	public void SetData(string _type, string _id, int _count, string grade)
	{
		TELSAVAN.Log( "GetItemDlg : "+_type + " " +_id);

		string iconAtlas = string.Empty;
		string iconSpriteName = string.Empty;
		string desc = string.Empty;

		// A type not listed here matches no case, so the atlas, sprite and text below are all set
		// from empty strings.
		switch(_type)
		{
			case "Material":
				MaterialInfo info = MaterialData.GetData(_id);

				if( info == null)
				{
					TELSAVAN.Log( "Can`t find item info : "+_id );
					// Returning here leaves the sprite and label showing whatever they held
					// before.
					return;
				}
				InvenItemInfo.getIcon(info, out iconAtlas, out iconSpriteName);

                // The count suffix is appended only above one: a count of 3 gives the translated
                // text followed by " x 3".
                if (_count > 1)
                {
                    desc = LocalizeManager.Translate("{0} 획득", info.Name);
                    desc += string.Format( " x {0}", _count );
                }
                else
                {
                    desc = LocalizeManager.Translate("{0} 획득", info.Name);
                }
			break;
			case "Weapon":
				iconAtlas = "iconAttack";
				WeaponInfo weapon = WeaponData.GetData(_id);

				if( weapon == null)
				{
					TELSAVAN.Log( "Can`t find item info : "+_id );
					return;
				}

				iconSpriteName = weapon.Icon;
				desc = LocalizeManager.Translate("{0} 획득", weapon.Name);
			break;
			case "Armor":
				iconAtlas = "iconDefence";
				ArmorInfo armor = ArmorData.GetData(_id);

				if( armor == null)
				{
					TELSAVAN.Log( "Can`t find item info : "+_id );
					return;
				}

				iconSpriteName = armor.Icon;
				desc = LocalizeManager.Translate("{0} 획득", armor.Name);
			break;
			case "Accessory":
				iconAtlas = "iconAccessory";
				AccessoryInfo accessory = AccessoryData.GetData(_id);

				if( accessory == null)
				{
					TELSAVAN.Log( "Can`t find item info : "+_id );
					return;
				}

				iconSpriteName = accessory.Icon;
				desc = LocalizeManager.Translate("{0} 획득", accessory.Name);
			break;
		case "Monster":
			iconAtlas = "iconMaterial";
			MonsterAllyInfo monsterInfo = MonsterAllyData.GetData(_id);

			if( monsterInfo == null)
			{
				TELSAVAN.Log( "Can`t find item info : "+_id );
				return;
			}

			// A grade outside 1 to 4 matches no case and leaves the sprite name empty.
			switch( monsterInfo.Grade )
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
					
			desc = LocalizeManager.Translate("코어");
			break;
		case "Key":
			iconAtlas = "iconMaterial";
			iconSpriteName = "icon_key";
			desc = LocalizeManager.Translate(" 황금열쇠 획득");

			break;
		}
		iconSprite.atlas = NGUIScene.GetAtlas( iconAtlas );
		iconSprite.spriteName = iconSpriteName;
		descLabel.text = desc;
		descLabel.color = UI_Utill.gradeColor(grade);
	}

	public void ShowGetItemDlg()
	{
		gameObject.SetActive( true );
		// 캐릭터 위치에 결과창이 나옴
		gameObject.transform.position = PlayerHeros.Player.GetHeadPosToScreen( CameraMode.Field, 0f );
		
		// Unlike the other overload, this one does not set from and to, so the tween replays the
		// values already stored on it.
		TweenPosition tweenPos = GetComponent<TweenPosition>();
		tweenPos.enabled = true;
		tweenPos.ResetToBeginning();
		tweenPos.PlayForward();
		
		TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
		tweenAlpha.enabled = true;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();

	}

	public void ShowGetItemDlg(Vector3 pos, CameraMode camMode = CameraMode.Field)
	{
		gameObject.SetActive( true );

		Camera cam = null;
		Vector3 screen = Vector3.zero;
		
		if (camMode == CameraMode.Field)
			cam = Camera.main;
		else
			cam = PlayerControlManager.BattleCamera.GetComponent<Camera>();
		
		if(cam)
		{
			// The point goes from world to viewport on the chosen camera, then from viewport to
			// world on the NGUI camera, so it lands over the same spot in UI space. z is zeroed to
			// keep it on the UI plane. Without a camera, the dialog stays at Vector3.zero.
			screen = cam.WorldToViewportPoint(pos);
			screen = NGUIScene.GetCamera().ViewportToWorldPoint(screen);
			screen.z = 0;			
		}
		
		gameObject.transform.position = screen;
		TweenPosition tweenPos = GetComponent<TweenPosition>();
		tweenPos.enabled = true;

		// The local position is read after the world position is assigned, so the tween runs from
		// the new spot to 150 above it, e.g. from (10, 20, 0) to (10, 170, 0).
		Vector3 v = gameObject.transform.localPosition;
		tweenPos.from = v;
		tweenPos.to = new Vector3(v.x, v.y + 150, v.z); //150px 위로 이동 시킴
		tweenPos.ResetToBeginning();
		tweenPos.PlayForward();
		
		TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
		tweenAlpha.enabled = true;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();
	}

	
}
