/*
 * Shows the details of one costume in the lobby panel and handles buying, equipping and
 * unequipping it. SetData fills the name, the description and one stat row for each positive stat.
 * For a costume the player does not own, it shows a price popup and a buy button; for an owned
 * one, it shows the remaining time and an equip or unequip button. Buying checks crystals, sends
 * the purchase, fetches the costume list again through LobbyCostume.instance and then equips.
 * OnSelectPrice maps the chosen popup entry back to the price tier that OnBtnBuy uses.
 */
using System;
using UnityEngine;

public class SelectCostumeInfo : MonoBehaviour {
    /// <summary>
    /// 코스튬 이름 라벨
    /// </summary>
    public UILabel nameLabel;

    /// <summary>
    /// 코스튬 타입 라벨
    /// </summary>
    public UILabel typeLabel;

    /// <summary>
    /// 코스튬 설명 라벨
    /// </summary>
    public UILabel descLabel;

    /// <summary>
    /// 코스튬 능력치를 표현 해줄 그리드
    /// </summary>
    public UIGrid costumeAbilityGrid;

    /// <summary>
    /// 코스튬 능력치를 표현 해줄 프리팹 컨테이너
    /// </summary>
    public GameObject costumeAbilityPrefab;

    /// <summary>
    /// 코스튬 남은 시간 표시 라벨
    /// </summary>
    public UILabel remainTime;

    /// <summary>
    /// 캐쉬 코스튬 가격
    /// </summary>
    public GameObject price;

    /// <summary>
    /// 캐쉬 코스튬 가격 리스트
    /// </summary>
    public UIPopupList priceList;

    /// <summary>
    /// 구매 버튼
    /// </summary>
    public UIButton buyBtn;

    /// <summary>
    /// 장착 버튼
    /// </summary>
    public UIButton equipBtn;

    /// <summary>
    /// 장착 해제 버튼
    /// </summary>
    public UIButton unequipBtn;

    /// <summary>
    /// 선택한 아이템 정보
    /// </summary>
    private CostumeInfo costumeInfo = null;

    /// <summary>
    /// Set only in OnSelectPrice, from the chosen popup entry's index in the product's PriceInfo
    /// list.
    /// </summary>
    private ProductPriceInfo selectedPriceInfo;

    public GameObject toggle;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    // 데이터 셋팅
    public void SetData(CostumeInfo info)
    {
        costumeInfo = info;

        // 이름
        nameLabel.text = info.Name;

        // 타입
        typeLabel.text = LocalizeManager.Translate("코스튬 아이템");

        // 설명
        descLabel.text = info.DescInfo;

        // 능력 초기화
        int childCount = costumeAbilityGrid.transform.childCount;
        // Each pass destroys the current first child. DestroyImmediate removes it at once, so
        // index 0 is always the next child, and the count was taken before the loop.
        for (int i = 0; i < childCount; i++)
        {
            GameObject obj = costumeAbilityGrid.transform.GetChild(0).gameObject;
            GameObject.DestroyImmediate(obj);
        }   /// end foreach

        // AddAbility skips zero and negative values, so only stats above zero get a row.
        AddAbility(LocalizeManager.Translate("공격력"), info.Attack);
        AddAbility(LocalizeManager.Translate("방어력"), info.Defence);
        AddAbility(LocalizeManager.Translate("HP"), info.HP);
        AddAbility(LocalizeManager.Translate("회피"), info.Evade);
        AddAbility(LocalizeManager.Translate("크리티컬"), info.Cri);
        AddAbility(LocalizeManager.Translate("크리티컬 데미지"), info.Cri_Dmg);
        AddAbility(LocalizeManager.Translate("이동속도"), info.MoveSpeed);
        AddAbility(LocalizeManager.Translate("추가 경험치"), info.ExtraEXP);
        AddAbility(LocalizeManager.Translate("채집속도"), info.CollectSpeed);
        AddAbility(LocalizeManager.Translate("추가골드"), info.ExtraGold);                

        // 재배치
        costumeAbilityGrid.Reposition();

        // 사지 않았으면 구매 버튼 활성화
        if (PlayerInventory.GetCostumeItemByID(info.Id) == null)
        {
            ProductInfo productInfo = ProductData.GetProduct("Costume", info.Id);

            remainTime.gameObject.SetActive(false);
            
            price.SetActive(true);            
            // One popup entry for each price tier, in PriceInfo order, so entry i matches
            // PriceInfo[i] in OnSelectPrice. The product needs at least one tier for the first
            // entry to be selected.
            priceList.items.Clear();            
            foreach(ProductPriceInfo priceInfo in productInfo.PriceInfo)
            {
                priceList.items.Add(GetReaminTime(priceInfo.ExpireHour));
            }
            priceList.value = priceList.items[0];            
            
            buyBtn.gameObject.SetActive(true);
            equipBtn.gameObject.SetActive(false);
            unequipBtn.gameObject.SetActive(false);            
        }
        else
        {
            remainTime.gameObject.SetActive(true);
            price.SetActive(false);

            buyBtn.gameObject.SetActive(false);

            // The cast requires the costume slot's item to be a CostumeItem.
            CostumeItem wearingCostume = (CostumeItem)PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
            // If this costume is not worn, the remaining time shown is that of the owned item from
            // the inventory; if it is worn, it is that of the worn item.
            if (wearingCostume == null || wearingCostume.Id != info.Id)
            {
                equipBtn.gameObject.SetActive(true);
                unequipBtn.gameObject.SetActive(false);
                wearingCostume = PlayerInventory.GetCostumeItemByID(info.Id);
            }
            else
            {                
                equipBtn.gameObject.SetActive(false);
                unequipBtn.gameObject.SetActive(true);
            }

            // ExtraTime is in seconds, since LobbyCostumeTimer subtracts real frame time from it.
            TimeSpan span = TimeSpan.FromSeconds(wearingCostume.ExtraTime);

            if (wearingCostume.isUnlimited)
            {
                remainTime.text = string.Empty;
            }
            else if (span.TotalDays > 30)
            {
                // Each branch rounds up by adding one to the truncated unit: 45 days shows 2
                // months, 2.5 days shows 3 days, 90 minutes shows 2 hours, and 10.5 minutes shows
                // 11 minutes.
                remainTime.text = LocalizeManager.Translate("남은 기간 : {0}개월", (int)span.TotalDays / 30 + 1);
            }
            else if (span.TotalHours > 24)
            {
                remainTime.text = LocalizeManager.Translate("남은 기간 : {0}일", (int)(span.TotalDays) + 1);
            }
            else if (span.TotalMinutes > 60)
            {
                remainTime.text = LocalizeManager.Translate("남은 시간 : {0}시간", (int)(span.TotalHours) + 1);
            }
            else
            {
                remainTime.text = LocalizeManager.Translate("남은 시간 : {0}분", (int)(span.TotalMinutes) + 1);
            }
        }   /// end else
    }   /// end setdata

    /// <summary>
    /// Turns a tier's ExpireHour into a translated label. Zero or less is unlimited, 1 to 23 is
    /// hours, 24 to 719 is whole days (50 hours gives 2 days), and 720 or more is whole 30-day
    /// months (1000 hours gives 41 days, which is 1 month).
    /// </summary>
    public static string GetReaminTime(int hour)
    {
        string result;

        int day = hour / 24;
        if (hour <= 0)
        {
            result = LocalizeManager.Translate("_unlimited");
        }
        else if (day == 0 && hour > 0)
        {
            result = LocalizeManager.Translate("_hour", hour);
        }
        else if (day < 30)
        {
            result = LocalizeManager.Translate("_day", day);
        }
        else
        {
            int month = day / 30;
            result = LocalizeManager.Translate("_month", month);
        }
        return result;
    }

    // 능력치 추가
    private void AddAbility(string attrName, int value)
    {
        if (value <= 0)
            return;

        CreateAttributeString(attrName, value);
    }

    // 이펙트 문구 생성
    private void CreateAttributeString(string attrName, int value)
    {
        GameObject abilityObj = GameObject.Instantiate(costumeAbilityPrefab) as GameObject;
        abilityObj.transform.parent = costumeAbilityGrid.transform;
        abilityObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        abilityObj.transform.localPosition = Vector3.zero;

        CostumeAbility costumeAbility = abilityObj.GetComponent<CostumeAbility>();
        costumeAbility.SetValue(attrName, value);
    }

    // 구매
    public void OnBtnBuy()
    {
        // The price after the percent discount, rounded: 300 with Sale 10 gives 270, and 99 with
        // Sale 15 gives 84.15, which rounds to 84.
        float buyPrice = Mathf.Round(selectedPriceInfo.Price * (1f - selectedPriceInfo.Sale / 100f));

        // 크리스탈 체크
        if (buyPrice > PlayerHeros.Crystal)
        {
            // When crystals are short, only the message box is shown and no request is sent.
            string msg = LocalizeManager.Translate("크리스탈이 부족합니다.");
            popMsgBox.Pop(msg, "MT_OK", null, null, null);
            return;
        }

        ProductInfo productInfo = ProductData.GetProduct("Costume", costumeInfo.Id);
        ClientNet.webServer.REQ_CostumeBuy(productInfo.Id, selectedPriceInfo.SubId, On_ResCostumeBuy);
    }

    // 코스튬 구매 받은 후 테이블 갱신
    public void On_ResCostumeBuy(int rcode, JSONObject data)
    {
        if (rcode != 0) return;

        // After a successful purchase, the list is fetched again first, so the new item is in
        // PlayerInventory before OnBtnEquip looks it up by id.
        ClientNet.webServer.REQ_CostumeList((rc, da) =>
        {
            if (LobbyCostume.instance)
            {
                LobbyCostume.instance.On_ResCostumeList(rc, da);
            }
            OnBtnEquip();
        });
    }

    public void OnBtnEquip()
    {
        var costumeItem = PlayerInventory.GetCostumeItemByID(costumeInfo.Id);

        // The equip request is sent only while the panel exists, because its reply handler lives
        // on the panel.
        if (LobbyCostume.instance)
        {
            ClientNet.webServer.REQ_CostumeEquip(costumeItem.UID, "Body", LobbyCostume.instance.On_ResCostumeEquip, true);
        }
    }

    public void OnBtnUnequip()
    {
        ClientNet.webServer.REQ_CostumeEquip(string.Empty, "Body", LobbyCostume.instance.On_ResCostumeUnEquip, true);
    }

    public void OnSelectPrice()
    {
        if (costumeInfo == null)
            return;

        ProductInfo productInfo = ProductData.GetProduct("Costume", costumeInfo.Id);

        // Finds the chosen tier by matching popup text; if two tiers have the same label, the last
        // match wins.
        for (int i = 0; i < priceList.items.Count; i++)
        {
            if (priceList.items[i] == priceList.value)
            {
                selectedPriceInfo = productInfo.PriceInfo[i];
            }
        }

        // Uses the same discount and rounding as OnBtnBuy, so the shown price matches the price
        // that is checked.
        float salePrice = Mathf.Round(selectedPriceInfo.Price * (1f - selectedPriceInfo.Sale / 100f));

        price.GetComponentInChildren<UILabel>().text = salePrice.ToString();
    }

    public void On_PricePopup()
    {
        // Turns the arrow by 180 degrees each time the popup is toggled.
        toggle.transform.Rotate(new Vector3(0, 0, 180));
        toggle.GetComponent<Animation>().Play();
    }
}
