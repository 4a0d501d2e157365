/*
 * Shows one leader skill and lets the player unlock or upgrade it by spending elemental cores.
 * SetData(LeaderSkillInfo) draws a skill not yet owned, with a fixed cost of 10 cores.
 * SetData(LeaderSkillItem) draws an owned skill, with the cost taken from GetNeedCount for its
 * level. On_ClickSkillUpgrade sends an upgrade request when _itm is set and an open request
 * otherwise. On success it updates the player's status, removes the spent cores locally, redraws
 * this slot and has the parent PopLeaderSkill notify and refresh. GetMaterialItem picks the core
 * item from the skill's attribute.
 */
using UnityEngine;

public class LeaderSkillSlot : MonoBehaviour {


	public InvenItemInfo _icon;
	public UILabel		_title;
	public UISprite 	_sprSelect;
	public UISprite 	_sprClassIcon;
    public UIGrid       _gridItem;
    public UISlider     _progressBar;
    public UILabel      _lblPrgsBar;
    public UILabel      _lblGrade;
	public UIButton 	_btnSkillUp;

	[HideInInspector]
	public LeaderSkillItem _itm = null;
	[HideInInspector]
    public LeaderSkillInfo _itmInfo = null;

	// Use this for initialization
	void Start () {
	
	}
	
	public void setSelected(bool isSelected){

		UISprite spr = this.GetComponent<UISprite>();
        UIButton btn = this.GetComponent<UIButton>();
		
		if(isSelected){
            UI_Utill.setTexture(spr, null, "bg_list_width", true);
			btn.normalSprite = "bg_list_width";
		}else{
            UI_Utill.setTexture(spr, null, "bg_list_width", true);
			btn.normalSprite = "bg_list_width";
		}
	}

    public void On_ClickSkillUpgrade()
    {
        if (_itm != null)
        {
            // The core that is spent matches the owned skill's attribute.
            InvenItem invenMat = GetMaterialItem(_itm.Attr);

            ClientNet.webServer.REQ_LeaderSkillUp(_itm.UID, invenMat.UID, (rcode, data) =>
            {
                if (rcode != 0)
                    return;
                 
                //리더 우정 스킬 Up
                
                string attr = data["leader"]["attr"].str;
                string charid = data["leader"]["char_id"].str;
                string itemcode = data["leader"]["id"].str;
                string itemid = data["leader"]["leader_id"].str;
                int level = (int)data["leader"]["level"].n;

                // The cost is read from the old level before the level is overwritten, so an
                // upgrade from level 2 to 3 removes 50 cores.
                int neededcnt = GetNeedCount(_itm.Level);

                _itm.Level = level;
                
                // The player's status is updated to the upgraded skill's id and new level.
                PlayerHeros.Player.Status.LeaderSkillId = itemcode;
                PlayerHeros.Player.Status.LeaderSkillLV = level;

                // The local inventory is reduced by the same count the server charged, without
                // refetching it.
                PlayerInventory.RemoveMaterialItem(invenMat.UID, neededcnt);
                        
                //업그래이드
                SetData(_itm);

                // OnChanged is optional and receives the player. UpdateSlot then redraws the
                // parent's slots.
                PopLeaderSkill popParent = UI_Utill.GetComponentToParent<PopLeaderSkill>(this.gameObject);
                if (popParent.OnChanged != null)
                {
                    popParent.OnChanged((CActor)PlayerHeros.Player);
                }

                popParent.UpdateSlot();
                    
            });
        }
        else
        {
            InvenItem invenMat = GetMaterialItem(_itmInfo.Attr);
            
            ClientNet.webServer.REQ_LeaderSkillOpen(_itmInfo.Id, invenMat.UID, (rcode, data) =>
            {
                if (rcode != 0)
                    return;
                
                //리더 우정 스킬 Up
                string attr = data["leader"]["attr"].str;
                string charid = data["leader"]["char_id"].str;
                string itemcode = data["leader"]["id"].str;
                string itemid = data["leader"]["leader_id"].str;
                int level = (int)data["leader"]["level"].n;

                //리더 우정 스킬 <<아이템을 추가 
                int neededcnt = GetNeedCount(0);

                PlayerInventory.RemoveMaterialItem(invenMat.UID, neededcnt);
                
                // A local item is built from the reply and added to LeaderSkillList, so the
                // inventory matches the server without a reload.
                LeaderSkillItem leaderItem  = new LeaderSkillItem(itemid, charid, ItemCategory.Skill, "Leader", _itmInfo.Id);
                leaderItem.Attr = attr;
                leaderItem.Level = level;

                PlayerInventory.LeaderSkillList.Add(leaderItem);
                
                PlayerHeros.Player.Status.LeaderSkillId = itemcode;
                PlayerHeros.Player.Status.LeaderSkillLV = 1;
                
                //오픈 
                SetData(leaderItem);
                    
                //동일한 형식 알림 
                PopLeaderSkill popParent = UI_Utill.GetComponentToParent<PopLeaderSkill>(this.gameObject);
                if (popParent.OnChanged != null)
                {
                    popParent.OnChanged((CActor)PlayerHeros.Player);
                }

                popParent.UpdateSlot();
            });
        }
    }

	/// <summary>
	/// Selection is handled by the parent PopLeaderSkill, which gets this slot.
	/// </summary>
	public void On_Click()
	{   
		PopLeaderSkill parent = UI_Utill.GetComponentToParent<PopLeaderSkill>(this.gameObject);
		parent.SetSelected(this);
	}

	public void OnIconClick()
    {
        On_Click();
    }

    /// <summary>
    /// Maps the five attributes to their core item ids. Any other attribute is logged and gives
    /// null.
    /// </summary>
    public InvenItem GetMaterialItem(string attr)
    {
        InvenItem invenMat = null;
        if (attr == "Fire")
        {
            invenMat = PlayerInventory.GetItemByID("FireCore");
        }
        else if (attr == "Water")
        {
            invenMat = PlayerInventory.GetItemByID("WaterCore");
        }
        else if (attr == "Earth")
        {
            invenMat = PlayerInventory.GetItemByID("EarthCore");
        }
        else if (attr == "Light")
        {
            invenMat = PlayerInventory.GetItemByID("LightCore");
        }
        else if (attr == "Dark")
        {
            invenMat = PlayerInventory.GetItemByID("DarkCore");
        }
        else
        {
            TELSAVAN.LogError("No attr material : " + attr);
        }

        return invenMat;
    }

	public void SetData(LeaderSkillItem itm){
		_itm = itm;
        // The static info is cast and kept, so On_ClickSkillUpgrade and the title both use it.
        _itmInfo = itm.GetStaticInfo() as LeaderSkillInfo;
        
        // The button starts hidden and is shown below only when enough cores are held.
        _btnSkillUp.gameObject.SetActive(false);

		_title.text = itm.GetStaticInfo().Name;
        UI_Utill.setTexture(_sprClassIcon, string.Empty, UI_Utill.getAttrTextureName(itm.Attr, "rune"), true);
        _icon.SetData(itm, this.gameObject, "icon");
        _lblGrade.text = itm.Level.ToString();


        // Core cost of the next upgrade from the current level.
        int neededcnt = GetNeedCount(itm.Level);

        // 스킬 강화 
        if (itm.Level > 4)
        {
            _progressBar.gameObject.SetActive(false);
            _lblPrgsBar.gameObject.SetActive(false);
            _btnSkillUp.gameObject.SetActive(false);
        }
        else
        {
            float prgsCnt = 0;

            InvenItem invenMat = GetMaterialItem(itm.Attr);

            // A missing core item counts as 0.
            if(invenMat != null)
                prgsCnt = invenMat.Count;

            // Float division: 35 cores at level 2 gives 35/50 = 0.7 and the label "35/50". With 60
            // cores the ratio is 1.2, and the upgrade button is shown instead.
            float ratio = prgsCnt / neededcnt;

            if (ratio >= 1.0f)
            {
                _lblPrgsBar.gameObject.SetActive(false);
                _btnSkillUp.gameObject.SetActive(true);
                _progressBar.value = ratio;

                UILabel progressLabel = UI_Utill.GetComponentRecursively<UILabel>(_btnSkillUp.gameObject);
                progressLabel.text = LocalizeManager.Translate("스킬 업그레이드 하기");
            }
            else
            {
                _progressBar.gameObject.SetActive(true);
                _lblPrgsBar.gameObject.SetActive(true);
                _btnSkillUp.gameObject.SetActive(false);
                _progressBar.value = ratio;
                _lblPrgsBar.text = prgsCnt.ToString() + "/" + neededcnt;
            }
        }
        
	}


    public void SetData(LeaderSkillInfo skillInfo)
    {
        _itmInfo = skillInfo;
        
        _btnSkillUp.gameObject.SetActive(false);

        _title.text = skillInfo.Name;
        UI_Utill.setTexture(_sprClassIcon, string.Empty, UI_Utill.getAttrTextureName(skillInfo.Attr, "rune"), true);
        _icon.SetData(skillInfo, 1, this.gameObject, "icon");
        // The grade is hidden because an unowned skill has no level.
        _lblGrade.gameObject.SetActive(false);


        // Fixed opening cost, equal to GetNeedCount(0).
        int neededcnt = 10;

        float prgsCnt = 0;

        InvenItem invenMat = null;

        if (skillInfo.Attr == "Fire")
        {
            invenMat = PlayerInventory.GetItemByID("FireCore");
        }
        else if (skillInfo.Attr == "Water")
        {
            invenMat = PlayerInventory.GetItemByID("WaterCore");
        }
        else if (skillInfo.Attr == "Earth")
        {
            invenMat = PlayerInventory.GetItemByID("EarthCore");
        }
        else if (skillInfo.Attr == "Light")
        {
            invenMat = PlayerInventory.GetItemByID("LightCore");
        }
        else if (skillInfo.Attr == "Dark")
        {
            invenMat = PlayerInventory.GetItemByID("DarkCore");
        }
        else
        {
            // For an unknown attribute the slot is left with the button hidden and no progress
            // update.
            TELSAVAN.LogError("No attr : " + skillInfo.Id + "____" + skillInfo.Attr);
            return;
        }

        if (invenMat != null)
            prgsCnt = invenMat.Count;

        float ratio = prgsCnt / neededcnt;

        // Once enough cores are held, the button is shown and labelled for acquiring the skill.
        if (ratio >= 1.0f)
        {
            _lblPrgsBar.gameObject.SetActive(false);
            _btnSkillUp.gameObject.SetActive(true);

            UILabel progressLabel = UI_Utill.GetComponentRecursively<UILabel>(_btnSkillUp.gameObject);
            progressLabel.text = LocalizeManager.Translate("스킬 획득 하기");
        }
        else
        {
            _progressBar.gameObject.SetActive(true);
            _lblPrgsBar.gameObject.SetActive(true);
            _btnSkillUp.gameObject.SetActive(false);
            _progressBar.value = ratio;
            _lblPrgsBar.text = prgsCnt.ToString() + "/" + neededcnt;
        }
    }

	/// <summary>
	/// Levels 1 to 4 cost 30, 50, 100 and 200 cores. Any other level, including 0 used for opening,
	/// costs 10.
	/// </summary>
	public static int GetNeedCount(int lv){

        int cnt = 10;
        
        //필요 재료 수 
        if (lv == 1)
        {
            cnt = 30;
        }
        else if (lv == 2)
        {
            cnt = 50;
        }
        else if (lv == 3)
        {
            cnt = 100;
        }
        else if (lv == 4)
        {
            cnt = 200;
        }

        return cnt;
	}
}
