/*
 * Plays a staged reveal of a purchase result. SetData starts a coroutine that hides the amount,
 * ratio, arrow and gold widgets and fills the labels. It then shows the widgets one group at a
 * time, 0.3 seconds apart, adding an icon effect under each. The end callback runs once the ratio
 * label starts fading in.
 */
using UnityEngine;
using System.Collections;

public class BuyingResultSlot : MonoBehaviour {
	public UILabel					_labelTitle;
	public UILabel					_labelPrice;
	public UILabel					_labelAmount;
	public UILabel					_labelRatio;
	public UIGrid					_scrollGrid;
	public UISprite					_priceIcon;
	public UISprite					_arrow;
	public UISprite					_gold;


	void Start () {

	}

	void OnDestroy()
	{
	}

	public void SetData(ProductPriceInfo info, ProductPriceInfo oneInfo, JSONObject data, System.Action endCallback)
	{
		StartCoroutine( SetDataCo(info, oneInfo, data, endCallback));
	}

	IEnumerator SetDataCo (ProductPriceInfo info, ProductPriceInfo oneInfo, JSONObject data, System.Action endCallback)
	{
        _labelAmount.gameObject.SetActive(false);
        _labelRatio.gameObject.SetActive(false);
        _arrow.gameObject.SetActive(false);
        _gold.gameObject.SetActive(false);
		// The render queue is set on the loaded prefab before any copy is made, so the three
		// effect children added below are all created from the adjusted prefab.
		GameObject efftPrefab = (GameObject)Resources.Load("Prefabs/_Effects/EF_Icon", typeof(GameObject));
		UI_Utill.setRenderQ(efftPrefab, 4000);
		int count = (int)data ["count"].n;
		_labelPrice.text = oneInfo.Price.ToString();
		_labelAmount.text = count.ToString();
		// The received count is compared with the first product entry of the one-unit price info.
		// For example, 1100 against 300 gives 3.666…, which the 0:0.## format shows as "X3.67",
		// while an exact 2 shows as "X2".
		float fRatio = (float)count / (float)oneInfo.Product[0].Count;
		_labelRatio.text = string.Format("X{0:0.##}",fRatio);
		NGUITools.AddChild(_priceIcon.gameObject, efftPrefab);
		yield return new WaitForSeconds(0.3f);
		_arrow.gameObject.SetActive(true);
		NGUITools.AddChild(_arrow.gameObject, efftPrefab);
		yield return new WaitForSeconds(0.3f);
		_gold.gameObject.SetActive(true);
		_labelAmount.gameObject.SetActive(true);
		NGUITools.AddChild(_gold.gameObject, efftPrefab);
		yield return new WaitForSeconds(0.3f);
		_labelRatio.gameObject.SetActive(true);
		UI_Tweener.TweenAlpha(_labelRatio.gameObject, 0.3f, 0f, 1.0f);
		// The callback fires as soon as the fade starts, not when it ends. A null callback would
		// throw here.
		endCallback();
		yield return null;
	 }
}
