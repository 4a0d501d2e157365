/*
 * Drives the item reinforce popup. pop stores the item in a static field and asks the server for
 * an upgrade check; RecvAfter keeps any returned "item" stats and builds the popup. setItem then
 * fills in the current and next level, the material counts, the price and the success rate.
 * OnClickConfirm sends the upgrade request, and On_ReinforceRecv applies the currency and material
 * changes, rebuilds the item from the reply and plays an animation before showing the success or
 * failure panel. Because _invenItem and _recvData are static, pop must run before RecvAfter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopItemReinforce : MonoBehaviour
{
	/// <summary>
	/// Set true only when a reinforce animation ends during a tutorial; Awake resets it.
	/// </summary>
	public static bool IsReinforce;

	public UILabel[] _needItemsLabel = new UILabel[5];

    public UIButton m_btnEnchant;
	public UIButton m_btnClose;

    public InvenItemInfo _itemIcon1;
	public UILabel _labelName1;
	public UILabel _labelLevelCost1;

	public InvenItemInfo _itemIcon2;
	public UILabel _labelName2;
	public UILabel _labelLevelCost2;

	public UILabel _labelPrice;
	public UILabel _labelDesc;
	public UIGrid _itemGrid;

	public UIButton _btnReinforce;

    public spriteAnim _upEffect;

	public UIWidget _baseInfo;

	public spriteAnim _reinforceAnim;

	public ItemReinforceResult _reinforceResult;
	public ItemReinforceFail _reinforceFail;


	List<InvenItemInfo> _itemList = new List<InvenItemInfo>();
	bool _isOK = true;
	public static EquipItem _invenItem;

	/// <summary>
	/// Keeps its previous value when a reply has no "item" field.
	/// </summary>
	static JSONObject _recvData;

	public static PopItemReinforce g_Inst;

	public static bool InitListData = false;


	public InvenItemInfo GetInvenItem(string id)
	{
		return null;
	}

	public static void pop(EquipItem itm)
	{
		_invenItem = itm;
		ClientNet.webServer.REQ_UserItemUpCheck(itm.UID, ItemBase.GetType(itm.GetStaticInfo()), RecvAfter);
	}

	/// <summary>
	/// rcode is not checked, so the popup opens whatever the check returned.
	/// </summary>
	public static void RecvAfter(int rcode, JSONObject data)
	{
		if (data.HasField("item"))
		{
			_recvData = data["item"];
		}

		GameObject ob = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopItemReinforce", false);
		PopItemReinforce com = ob.GetComponent<PopItemReinforce>();
		com.setItem(_invenItem);
		InitListData = true;
	}

	void Awake()
	{
        g_Inst = this;
		InitListData = false;
		IsReinforce = false;
	}

	void Start()
	{
		// Loops the four arrow frames at a rate of 8.
		string[] spr = new string[] { "arrow3_1", "arrow3_2", "arrow3_3", "arrow3_4" };
		_upEffect.SetFrame(spr, 8);
		_upEffect.start(true);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

	void OnDestroy()
	{
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose); 

        g_Inst = null;
	}

	void init()
	{
		// Hides all five material labels; the loop count matches the array size of 5.
		for (int i = 0; i < 5; i++)
		{
			_needItemsLabel[i].gameObject.SetActive(false);
		}
	}

	public void OnClickClose()
	{
		NGUITools.Destroy(gameObject);
	}

	public void setItem(EquipItem itm)
	{
		ItemUpgradeInfo info = ItemUpgradeData.GetData(itm);

		init();
		_itemIcon1.SetData(itm, gameObject, "icon");
		_labelName1.text = itm.GetStaticInfo().Name;
		_labelLevelCost1.text = "Lv." + (itm.ItemLv).ToString();

		// setItem2 reads the static _invenItem, which is the same item as itm when called from
		// RecvAfter.
		setItem2();

		setMaterial();

		int nPrice = info.Price;
		HotTimeData hotTimeData = ServerValueListData.GetHotTimeData("Evolve");
		if (hotTimeData != null)
		{
			// Applies the hot-time percentage discount: Price 1000 with Value 15 gives 1000 - 150
			// = 850, and 333 with 10 gives 299.7, rounded to 300.
			nPrice = Mathf.RoundToInt(nPrice - (nPrice * (hotTimeData.Value / 100f)));
		}

		_labelPrice.text = nPrice.ToString();

		// 성공률 텍스트 처리.
		_labelDesc.text = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", info.Rate);

		// UpgradePoint is shown as an extra percentage after the base rate.
		if (itm.UpgradePoint > 0)
			_labelDesc.text += LocalizeManager.Translate(" + {0}%", itm.UpgradePoint);


		LevelLimitData.IsOpen("ReinforceItem", true);

		// An item that cannot be upgraded gets a disabled, grayed reinforce button.
		if (!ItemUpgrade.isUpgradible(itm))
        {
			_btnReinforce.enabled = false;
			_btnReinforce.GetComponent<UISprite>().GrayScale(true);
        }

        RedDotMgr.instance.UpdateRedDotMono(this);
	}

	void setItem2()
	{
		_itemIcon2.SetData(_invenItem, gameObject, "icon");
		_itemIcon2.setBottomString("+ " + (_invenItem.ItemLv + 1).ToString(), Color.white);
		_itemIcon2._statData = _recvData;

		_labelName2.text = _invenItem.GetStaticInfo().Name;
		_labelLevelCost2.text = "Lv." + (_invenItem.ItemLv + 1).ToString();
	}

	/// <summary>
	/// Materials beyond the five labels, and those with no MaterialData, are skipped. Owning 3 of a
	/// required 5 shows "3/5" in red and clears _isOK, which starts true and is only cleared here.
	/// </summary>
	public void setMaterial()
	{
		ItemUpgradeInfo info = ItemUpgradeData.GetData(_invenItem);

		GameObject ob = null;
		MaterialInfo info2 = null;

		for (int itemCnt = 0; itemCnt < info.MaterialList.Count; itemCnt++)
		{
			if (itemCnt < _needItemsLabel.Length)
			{
				_Material itm = info.MaterialList[itemCnt];

				info2 = MaterialData.GetData(itm.Id);
				if (info2 == null)
					continue;

				ob = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
				ob = NGUITools.AddChild(_itemGrid.gameObject, ob);
				var item = ob.GetComponent<InvenItemInfo>();

				item.SetData(info2, 1, gameObject, "reinforceItemMaterial");
				_itemList.Add(item);

				_needItemsLabel[itemCnt].gameObject.SetActive(true);
				int nMaterialCnt = 0;
				MaterialItem matInfo = PlayerInventory.GetItemByID(itm.Id) as MaterialItem;
				if(matInfo != null)
				{
					nMaterialCnt = matInfo.Count;
				}
				if (nMaterialCnt < itm.Count)
				{
					_isOK = false;
					_needItemsLabel[itemCnt].color = Color.red;
				}
				else
				{
					_needItemsLabel[itemCnt].color = Color.white;
				}

				_needItemsLabel[itemCnt].text = nMaterialCnt.ToString() + "/" + itm.Count.ToString();
			}
		}

		_itemGrid.Reposition();
    }

	public void OnClickConfirm()
	{
		if (!LevelLimitData.IsOpen("ReinforceItem", true))
		{
			return;
		}
		
		// A material shortage shows a message and sends no request.
		if (!_isOK)
		{
			popMsgBox box = popMsgBox.Pop(LocalizeManager.Translate("재료가 부족합니다."), popMsgBox.MT_OK_CANCEL, (obj) => 
			{

                return;

			});
			return;
		}

		//upItem
		ClientNet.webServer.REQ_UserItemUp(_invenItem, "Gold", 0, On_ReinforceRecv);
	}

	/// <summary>
	/// On a nonzero rcode nothing changes.
	/// </summary>
	public void On_ReinforceRecv(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
            QuestManager.updateQuestEvent("ItemUp", 1);

			_baseInfo.gameObject.SetActive(false);
			ItemUpgradeInfo info = null;

            info = ItemUpgradeData.GetData(_invenItem);


            // A reply with gold means gold was paid: gold is set and each listed material is
            // removed. A reply with crystal sets crystal instead.
            if (data.HasField("gold"))
            {
                int gold = (int)data["gold"].n;
                PlayerHeros.Gold = gold;

                for (int i = 0; i < info.MaterialList.Count; i++)
                {
                    _Material itm = info.MaterialList[i];

					int getMaterialCnt = itm.Count;
					PlayerInventory.RemoveMaterialItemByID(itm.Id, getMaterialCnt);
                }
            }
            else if (data.HasField("crystal"))
            {
                int crystal = (int)data["crystal"].n;
                int subCrystal = crystal - PlayerHeros.Crystal;
                PlayerHeros.Crystal = crystal;
            }

            JSONObject item = null;
			if (_invenItem is WeaponItem)
			{
				item = data["weapon"];
			}
			else if (_invenItem is ArmorItem)
			{
				item = data["armor"];
			}
			else if (_invenItem is AccessoryItem)
			{
				item = data["accessory"];
			}

            // The before data is captured while _invenItem still holds the old item, since the
            // rebuild below replaces it.
            _reinforceResult.SetBeforeData(_invenItem);
            _reinforceResult.SetAfterData(item, _invenItem);

            // Levels before and after the rebuild decide the outcome: for example, 4 to 5 is a
            // success and 4 to 4 is a failure.
            int nCurrentLV = _invenItem.ItemLv;

            if (_invenItem is WeaponItem)
			{
				_invenItem = PlayerHeros.JsonToWeaponItem(item, _invenItem as WeaponItem);
			}
			else if (_invenItem is ArmorItem)
			{
				_invenItem = PlayerHeros.JsonToArmorItem(item, _invenItem as ArmorItem);
			}
			else if (_invenItem is AccessoryItem)
			{
				_invenItem = PlayerHeros.JsonToAccessoryItem(item, _invenItem as AccessoryItem);
			}

            int nRecvLV = _invenItem.ItemLv;

            _reinforceResult.gameObject.SetActive(false);
			_reinforceFail.gameObject.SetActive(false);

			_baseInfo.gameObject.SetActive(false);
			_reinforceAnim.gameObject.SetActive(true);

            // The wait indicator stays up until the result panel appears.
            WaitPrgs.show(false);

            int roopCount = 0;
            string[] spr = new string[] { "ani_reinforcement1", "ani_reinforcement2", "ani_reinforcement3", "ani_reinforcement4" };
            _reinforceAnim.SetFrame(spr, 8, () =>
            {
                // On the call where roopCount is 3, the animation stops and the success or failure
                // icon effect is shown.
                if (roopCount == 3)
                {
					_reinforceAnim.start(false);

					_reinforceAnim._spr.gameObject.SetActive(false);

                    GameObject eff = null;
                    if (nCurrentLV < nRecvLV)
                    {
                        eff = NGUIScene.AddChild("Prefabs/_Effects/EF_IconSuccess");
                    }
                    else
                    {
                        eff = NGUIScene.AddChild("Prefabs/_Effects/EF_IconFail");
                    }
					
                    UI_Utill.setRenderQ(eff, 4000);
                    var itemInfo = eff.GetComponentInChildren<InvenItemInfo>();
                    itemInfo.SetData(_invenItem, gameObject);

					// After a delay of 2 the effect is removed. On success, the equipper's stats
					// are recalculated, the open item list and party popups are refreshed, and the
					// player's weapon effect runs when the weapon was upgraded.
					DelayedCall.delayCall(gameObject, 2, () =>
                    {
                        NGUITools.SetActive(_reinforceAnim.gameObject, false);
                        Destroy(eff.gameObject);

                        if (nCurrentLV < nRecvLV)
                        {
                            CActor actor = PlayerInventory.GetEquiper(_invenItem);
                            if (actor != null)
                            {
                                actor.CalcEquipedStat();
                            }

                            PopItemInfoAndList itemAndList = UI_Utill.GetComponentFromRoot<PopItemInfoAndList>();
                            if (itemAndList)
                            {
                                itemAndList.UpdateData(_invenItem);
                            }

                            PopPartyManager popPartyManager = UI_Utill.GetComponentFromRoot<PopPartyManager>();
                            if (popPartyManager)
                            {
                                popPartyManager.UpdateData(null);
                            }

                            if (actor == PlayerHeros.Player && _invenItem is WeaponItem)
                                PlayerHeros.Player.WeaponEffect();
                            NGUITools.SetActive(_reinforceResult.gameObject, true);
                            AudioLive.PlayClip("UI_Reinforcement_O");
                        }
                        else
                        {
                            NGUITools.SetActive(_reinforceFail.gameObject, true);
                            AudioLive.PlayClip("UI_Reinforcement_X");
                        }

                        RedDotMgr.instance.UpdateRedDot(null);

                        WaitPrgs.hide();
                    });

                    // Closes the item info popup and fades the bag out, then deactivates it.
                    UI_Utill.Destroy<PopItemInfo>();

					LobbyMyBag my = UI_Utill.GetComponentFromRoot<LobbyMyBag>();
					if (my != null)
					{
                        UI_Tweener.TweenAlpha(my.gameObject, 1f, 1f, 0f, () =>
                        {
                            my.gameObject.SetActive(false);
                        });
					}

					if (TutorialManager.IsPrgsTutorial())
					{
						IsReinforce = true;
					}
				}
                roopCount += 1;
            });

            _reinforceAnim.start(true);
            AudioLive.PlayClip("UI_Reinforcement");
        }
	}
}
