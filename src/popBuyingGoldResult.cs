/*
 * Shows gold purchase results one row at a time. SetData or SetSerialData stores the price info
 * and starts SetDataCo. SetDataCo adds a BuyingResultSlot for each entry of
 * data["drop_item"]["gold"] at half-second steps, then a completion pad. Finally it passes the
 * reply to UI_Utill.RecvReward.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class popBuyingGoldResult : MonoBehaviour 
{
	public UIGrid					_scrollGrid;
	public UIScrollBar				_scrollBar;			
	public UIScrollView				_scrollView;			
	public BuyingResultSlot			_SlotTemplate;
	public UIWidget					_CompletePad;
	ProductPriceInfo _priceInfo;
    ProductPriceInfo _oneInfo;
	
	public static popBuyingGoldResult Pop()
	{
		GameObject obj = NGUIScene.AddChild( "Prefabs/UI/lobby/Shop/popBuyingGoldResult" );
		popBuyingGoldResult pop = obj.GetComponent<popBuyingGoldResult>();
		return pop;
	}	
	
	void Start()
	{
		UI_Tweener.TweenAlpha( gameObject, 0.7f, 0, 1, null);
		
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}
	
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}
	
	public void OnClickClose()
	{
		TELSAVAN.Log("OnClickClose");
		NGUITools.Destroy(gameObject);
	}
	
	public void SetData( JSONObject data, ProductPriceInfo info )
	{
		_priceInfo = info;
        // A single purchase uses the same info for both the total and the one-step entry.
        _oneInfo = info;
		StartCoroutine( SetDataCo(data) );
	}
    	
    public void SetSerialData(JSONObject data, ProductPriceInfo info,ProductPriceInfo oneInfo)
	{
		_priceInfo = info;
        _oneInfo = oneInfo;
		StartCoroutine( SetDataCo(data) );
	}

    public void DelayReposition(int nCount)
    {
		_scrollGrid.Reposition();
		// From index 3 on, the view is scrolled to its end so the latest row shows.
		if (nCount > 2)
		{
			_scrollBar.value = 1.0f;
			_scrollView.UpdateScrollbars();
			_scrollView.SetDragAmount(0, 1, false);
		}			
    }

	IEnumerator SetDataCo( JSONObject data )
	{
		WaitPrgs.show(false, false);		

		_SlotTemplate.gameObject.SetActive(false);
		_SlotTemplate.transform.parent = transform;
		_CompletePad.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.5f);
		
		Vector3 pos = Vector3.zero;
		int index = -1;
		
		JSONObject goldList = data["drop_item"]["gold"];
		for( int j = 0; j < goldList.Count; ++j )
        {
			JSONObject oneField = goldList[ j ];

			++index;
			GameObject child = NGUITools.AddChild(_scrollView.gameObject, _SlotTemplate.gameObject);
			child.gameObject.SetActive(true);
			child.name = UI_Utill.GetIndexName(index);
			// Rows step 120 units down. An entry is raised 60 units for each full six fields
			// beyond its first: index 2 with 7 fields gives -240 + 60 = -180.
			pos.y = -index * 120 + (oneField.Count - 1) / 6*60;
            child.transform.localPosition = pos;
			DelayReposition(index);
						
			bool isSetSlot = false;
			BuyingResultSlot slot = child.GetComponent<BuyingResultSlot>();
			slot._labelTitle.text = String.Format(LocalizeManager.Translate("{0}회 구매 정보"), (j+1).ToString());
            // The loop waits frame by frame until the slot reports it is done, then pauses 0.5
            // seconds before the next row.
            slot.SetData(_priceInfo, _oneInfo, oneField, () =>
            {
				isSetSlot = true;
			});
			while(true)
			{
				if(isSetSlot)
					break;
				
				yield return null;
			}

            yield return new WaitForSeconds(0.5f);
		}
		
		// The completion pad takes the row after the last entry, without the raise.
		++index;
		_CompletePad.gameObject.SetActive(true);
		_CompletePad.name = UI_Utill.GetIndexName(index);
		pos.y = -index * 120;
		_CompletePad.transform.localPosition = pos;
		DelayReposition(index);

		// RecvReward runs about a second after the pad shows, and WaitPrgs stays shown until then.
		yield return new WaitForSeconds(1.01f);
		UI_Utill.RecvReward( data );
		
		WaitPrgs.hide();
    }
    
}
