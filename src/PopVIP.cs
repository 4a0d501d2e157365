/*
 * Shows the player's VIP level and progress toward the next level, plus a horizontally scrolled
 * card for each level in VipInfoData. pop creates the popup and calls SetData. SetData fills the
 * progress labels and builds the cards, and over the next frames it lays out the grid and scrolls
 * to the card for the player's level. The left and right buttons tween the scroll bar by one
 * card's share of the scroll range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopVIP : MonoBehaviour {
    public UILabel                  _lblLv;
    public UILabel                  _lblLvUpRemain;
    public UISlider                 _prgsBar;
	public UIScrollView				_scrollView;
	public UIGrid					_gridProduct;
    public VipLevelInfo             _vipLevelInfoTemplate;
	
	/// <summary>
	/// The card index scrolled to on open. It is set from the VIP level, so a card's position in
	/// the list is taken to match its level.
	/// </summary>
	private int						_curIndex;
	
    List< GameObject >              _scollObjs = new List< GameObject >();
		
	public static PopVIP pop()
	{
		GameObject obj = NGUIScene.AddChild( "Prefabs/UI/lobby/Shop/PopVIP" );
		PopVIP pop = obj.GetComponent<PopVIP>();
		pop.SetData();
		return pop;
	}
	
	void Start()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
		UI_Tweener.TweenAlpha( gameObject, 0.7f, 0, 1, null);
		PlayerControlManager.ActivateJoystick(false);
	}
	
	void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
	}

	public void SetData()
	{
        _vipLevelInfoTemplate.gameObject.SetActive(false);
        // The hidden template is moved out of the grid so it is cloned but not laid out as a card.
        _vipLevelInfoTemplate.transform.parent = gameObject.transform;

        VipInfo vipInfo = VipInfoData.GetData( VIP_Manager.vip_lv );

        // When there is no info for the current level, the method returns before any card is built
        // or the scroll is set up.
        if (vipInfo != null)
        {
		    _lblLv.text = VIP_Manager.vip_lv.ToString();
		    // Progress is measured inside the level's crystal range. Example: MinExpCrystal 100,
		    // MaxExpCrystal 299 and exp_crystal 150 give "50 / 200" and a bar value of 0.25.
		    int nExp = VIP_Manager.exp_crystal - vipInfo.MinExpCrystal;
		    int nMaxExp = vipInfo.MaxExpCrystal - vipInfo.MinExpCrystal + 1;
		    _lblLvUpRemain.text = nExp.ToString() + " / " + nMaxExp.ToString();
		    _prgsBar.value = (float)(VIP_Manager.exp_crystal - vipInfo.MinExpCrystal) / (vipInfo.MaxExpCrystal - vipInfo.MinExpCrystal + 1);
        }
        else
        { return; }

        for (int i = 0; i < VipInfoData.VipInfoList.Count; ++i)
        {
            GameObject child = NGUITools.AddChild(_gridProduct.gameObject, _vipLevelInfoTemplate.gameObject);
            child.SetActive(true);

            VipLevelInfo info = child.GetComponent<VipLevelInfo>();
            info.SetVipInfo(VipInfoData.VipInfoList[i]);
        }
		
		_curIndex = VIP_Manager.vip_lv;

		// Layout waits for a fixed update, and the scroll to the level card waits a further 0.01
		// seconds after the grid is repositioned and the bar is reset to 0.
		DelayedCall.onFixedUpdateCall(gameObject,delegate{
			// 최초 한번)
			_gridProduct.Reposition();
			_scrollView.horizontalScrollBar.value = 0;
			_scrollView.UpdateScrollbars();

			DelayedCall.delayCall(gameObject,0.01f,delegate{
				// Each card is 1/(Count-1) of the bar; with 11 levels and level 5 the bar goes to
				// 0.5.
				float xAmount = (float)_curIndex / (float)( VipInfoData.VipInfoList.Count - 1 );
				_scrollView.horizontalScrollBar.value = xAmount;
				_scrollView.UpdateScrollbars();	
			});
		});
		
		UICenterOnChild center = _gridProduct.gameObject.GetComponent<UICenterOnChild>();
		center.enabled = true;
	}
		
	public void OnClickVipLeftBtn()
	{
		// Moves one card to the left, clamped at 0, and tweens over 0.3 seconds while WaitPrgs
		// stays shown until the tween finishes.
		float deltaValue = 1f / (VipInfoData.VipInfoList.Count - 1);
		float destScrollValue = _scrollView.horizontalScrollBar.value - deltaValue;
		if( destScrollValue < 0 ) destScrollValue = 0;
		
		WaitPrgs.show(false, false);
		var tn = TELSAVANTweenNum.Begin(gameObject,0.3f, _scrollView.horizontalScrollBar.value, destScrollValue);		
		tn.onValueChangedCall.Add( (float val) => {				
			_scrollView.horizontalScrollBar.value = val;
			_scrollView.horizontalScrollBar.ForceUpdate();
		});
		tn.SetOnFinished(()=>{WaitPrgs.hide();});		
	}
	
	
	public void OnClickVipRightBtn()
	{
		float deltaValue = 1f / (VipInfoData.VipInfoList.Count - 1);
		// Same as the left button, moving one card to the right and clamped at 1.
		float destScrollValue = _scrollView.horizontalScrollBar.value + deltaValue;
		if( destScrollValue > 1 ) destScrollValue = 1;

		WaitPrgs.show(false, false);
		var tn = TELSAVANTweenNum.Begin(gameObject,0.3f, _scrollView.horizontalScrollBar.value, destScrollValue);		
		tn.onValueChangedCall.Add( (float val) => {				
			_scrollView.horizontalScrollBar.value = val;
			_scrollView.horizontalScrollBar.ForceUpdate();
		});
		tn.SetOnFinished(()=>{WaitPrgs.hide();});
	}

    public void OnClickCharge()
    {
		// Both the charge and buff buttons go to the CraftWorker NPC and close this popup.
		LobbyScene.GoNpc("CraftWorker");
        OnClickClose();
    }
    public void OnClickBuff()
    {
		LobbyScene.GoNpc("CraftWorker");
        OnClickClose();
    }

    public void Reposition()
    {
        _gridProduct.Reposition();
        // Lays out the grid again and returns the view and its scroll bars to the start.
        _scrollView.ResetPosition();
        _scrollView.SetDragAmount(0, 0, false);
        _scrollView.UpdateScrollbars();
    }
	    
    public void OnClickClose()
    {	
		NGUITools.Destroy (gameObject);
    }
}
