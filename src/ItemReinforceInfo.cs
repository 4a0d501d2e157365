/*
 * Fills a reinforcement panel for one inventory item. It shows the item's current and maximum
 * reinforce level, the gold cost after any "Upgrade" hot-time discount, and up to five material
 * slots with owned/needed counts. setMaterial hides every slot first and turns on only the slots
 * it fills. It also leaves _isGoldOK and _isMaterailOK set as public flags that record whether the
 * player can afford the step.
 */
using UnityEngine;

public class ItemReinforceInfo : MonoBehaviour {
	
	public UILabel _curState;
	public UILabel _price;
	public UIButton _btnReinforce;

	/// <summary>
	/// Fixed at five slots; setMaterial fills slot i from MaterialList[i], so each slot index
	/// follows the material's list position.
	/// </summary>
	public InvenItemInfo[] _needItems = new InvenItemInfo[5];
	public UILabel[] _needItemsLabel = new UILabel[5];

	[HideInInspector] public bool _isMaterailOK = true;
	public bool _isGoldOK = true;
	
	// Use this for initialization
	void Start () {
	
	}

	public void setMaterial( InvenItem reinforceItm ) {
		for ( int i = 0 ; i < 5 ; i++ ) {
			_needItems[i]._subType = "icon";
			_needItems[i].gameObject.SetActive(false);
			_needItemsLabel[i].gameObject.SetActive(false);
		}

		// Both stay 0 for items that are not EquipItem, so the label reads 0 of 0 and the
		// max-level branch below returns early before upgrade data is used.
		int curReinforce = 0;
		int maxReinforce = 0;

		ItemUpgradeInfo itemUgradeInfo = null;
		
		// 강화 상태
		if ( reinforceItm is EquipItem ) {
			curReinforce = (reinforceItm as EquipItem).ItemLv;
			maxReinforce = (reinforceItm as EquipItem).ItemMaxLv;

			itemUgradeInfo = ItemUpgradeData.GetData(reinforceItm);
		}
		_curState.text = LocalizeManager.Translate("강화상태:{0}강/최대{1}강", curReinforce.ToString(), maxReinforce.ToString());
		
		// At the cap the price shows 0 and the button is disabled; the flags keep their previous
		// values and the material slots stay hidden.
		if ( maxReinforce == curReinforce ) { // 최대강화
			_price.text = "0";
			_btnReinforce.isEnabled = false;
			return;
		}

		int rePrice = itemUgradeInfo.Price;

		// Value is a percent: Price 1000 with Value 20 gives 1000 - 1000*0.2 = 800, and 333 at 10%
		// gives 299.7, which RoundToInt makes 300.
		HotTimeData hotTimeData = ServerValueListData.GetHotTimeData("Upgrade");
		if (hotTimeData != null)
		{
			// 할인된 값
			rePrice = Mathf.RoundToInt(rePrice - rePrice * (hotTimeData.Value/100f)); 
		}

		// Both flags are reset on each call that shows a price, so a shortage from a previous item
		// does not carry over.
		_isGoldOK = true;
		_isMaterailOK = true;
		if ( PlayerHeros.Gold < rePrice ) {
			_isGoldOK = false;
		}
		_price.text = rePrice.ToString();

		// An unknown material id is skipped and its slot stays hidden, so the shown slots can have
		// gaps.
		for ( int i = 0 ; i < itemUgradeInfo.MaterialList.Count ; i++ ) {
			_Material material = itemUgradeInfo.MaterialList[i];

			MaterialInfo matInfo  = MaterialData.GetData(material.Id);
			if ( matInfo == null ) {
				continue;
			}

			_needItems[i].SetData(matInfo, 1, this.gameObject, "icon");
			_needItems[i].gameObject.SetActive(true);
			_needItemsLabel[i].gameObject.SetActive(true);

			int curInvenCount = 0;
			MaterialItem item = PlayerInventory.GetItemByID(material.Id, false) as MaterialItem;
			if ( item != null ) {
				curInvenCount = item.Count;
			}

			int needCount = material.Count;
			// One short material is enough to clear _isMaterailOK; its label turns red and reads
			// owned/needed, e.g. 3/5.
			if ( curInvenCount < needCount ) {
				_isMaterailOK = false;
				_needItemsLabel[i].color = Color.red;
			}
			else {
				_needItemsLabel[i].color = Color.white;
			}

			_needItemsLabel[i].text = curInvenCount.ToString() + "/" + needCount.ToString();
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
