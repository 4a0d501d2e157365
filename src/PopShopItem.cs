/*
 * Shows a store popup for one store type. pop asks the web server for that store's data, and in
 * the reply it creates the popup and passes the data to SetData. SetData sets the title, layout
 * and currency display for the type. It then clears the grid and, after a short delay, rebuilds
 * one BtnItem per product through the SetDataCo coroutine. _InvenItemUIList tracks the built items
 * so that GetItem, Remove and AddItem can find, drop or add them. Start and OnDestroy pair up the
 * joystick, back-key and chat changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PopShopItem : MonoBehaviour {

	public UIWidget		_dlgRoot;
	public UIScrollView	_scrollView;
	public UIGrid		_scrollGrid;
	public UILabel		_labelTitle;
	
	public GameObject	_coinRoot;
	public UISprite		_sprCoin;
	public UILabel		_labelCoin;
	
	public UILabel		_labelRefreshTime;	
	public BtnItem		_btnItemTemplate;	

	public GameObject _dimmed;
	
	[HideInInspector]
	public List<BtnItem> _InvenItemUIList = new List<BtnItem> ();
	
	[HideInInspector]
	public BtnItem		_selected = null;	
	
	[HideInInspector]
	public string		_storeType;
	
	JSONObject			_data;

	public static void pop( string type )
	{
		// Friend points are shown before the request goes out, and OnDestroy hides them again only
		// when _storeType is FriendStore.
		if( type == "FriendStore")
		{
			var comp = UI_Utill.GetComponentFromRoot<UserProperty>();
			if( comp != null ) comp.ShowFriendPoint(true);
		}
		// No PopShopItem exists until the server replies, because the popup is only created inside
		// this callback.
		ClientNet.webServer.REQ_StoreDataLoad( type, (rcode,data)=>{
			GameObject go = NGUIScene.AddChild( "Prefabs/UI/lobby/Shop/PopShopItem", true );
			PopShopItem shopItem = go.GetComponent<PopShopItem>();
			shopItem.SetData( type, data );
		});
	}

	void Start()
	{
		// Fades the popup in from alpha 0 to 1 over 0.7 seconds.
		UI_Tweener.TweenAlpha( gameObject, 0.7f, 0, 1, null);
		PlayerControlManager.ActivateJoystick(false);
		// The back key closes the popup through OnClickClose, and OnDestroy unsubscribes the same
		// handler.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClickClose);
		var chat = UI_Utill.GetComponentFromRoot<ChatObject>();
		if( chat != null )
			chat.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if( _storeType == "FriendStore" )
		{
			var comp = UI_Utill.GetComponentFromRoot<UserProperty>();
			if( comp != null ) comp.ShowFriendPoint(false);
		}
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClickClose);
		var chat = UI_Utill.GetComponentFromRoot<ChatObject>();
		if( chat != null )
			chat.gameObject.SetActive(true);
	}
	public void SetDimmedImg(bool isShow)
	{
		// The sprite and the button's normal sprite are switched together, so the button does not
		// swap back to the old sprite in its normal state.
		UISprite uiSprite = _dimmed.GetComponent<UISprite>();
		UIButton uiButton = _dimmed.GetComponent<UIButton>();

		if(isShow)
		{
			UI_Utill.setTexture(uiSprite, "MsgBox", "dimmed",true);
			uiButton.normalSprite = "dimmed";
		}
		else
		{
			UI_Utill.setTexture(uiSprite, "MsgBox", "translucent",true);
			uiButton.normalSprite = "translucent";
		}
	}
	public BtnItem GetItem(string id)
	{
		// Linear search by _info.Id that returns the first match, or null when nothing matches.
		for( int i = 0; i < _InvenItemUIList.Count; ++i)
		{
			BtnItem item = _InvenItemUIList[i];
			
			if( item._info.Id == id )
			{
				return item;
			}
		}

		return null;
	}
	IEnumerator SetDataCo()
	{
		// The template is hidden and moved under the popup root, so it is not one of the grid's
		// children while items are cloned and laid out.
		_btnItemTemplate.gameObject.SetActive(false);
		_btnItemTemplate.transform.parent = transform;
		
		int resetTime = (int)_data["reset_time"].n;
		JSONObject product_list = _data["product_list"];
				
		for( int i = 0; i < product_list.Count; ++i )
		{
			// Each clone of the template is activated and filled from one product_list entry
			// together with the store type.
			GameObject go = NGUITools.AddChild( _scrollGrid.gameObject, _btnItemTemplate.gameObject);
			go.SetActive(true);
			
			BtnItem item = go.GetComponent<BtnItem>();			
			item.setData( _storeType, product_list[i] );
			_InvenItemUIList.Add( item );
		}
	    _scrollGrid.Reposition();
		yield return null;
	}

	void ClearGrid(UIGrid grid)
	{
		// Destroy is deferred to the end of the frame, so childCount does not change during this
		// loop; the template and inactive children are skipped.
		for( int i = 0; i < grid.transform.childCount; ++i )
		{
			GameObject go = grid.transform.GetChild(i).gameObject;
			if( _btnItemTemplate.gameObject == go )
				continue;
			
			if ( go != null && go.activeSelf) 
			{
				Destroy(go.gameObject);
			}
		}
	}
		
	public void SetData( string storeType, JSONObject data)
	{
		_storeType = storeType;
		_data = data;
		
		_labelTitle.text = LocalizeManager.Translate(_storeType);
		
		// The Yuna and Friend stores shift the dialog 160 units to the right and use the
		// translucent backdrop instead of the dimmed one.
		if( _storeType == "YunaStore" || _storeType == "FriendStore" )
		{
			_dlgRoot.gameObject.transform.localPosition = new Vector3(160,0,0);
			SetDimmedImg(false);
		}
		
		// The Yuna store hides the currency display. The Friend, Arena and Guild stores show their
		// own coin icon and balance. Any other type leaves the prefab's currency display as it is.
		if( _storeType == "YunaStore" )
		{
			_coinRoot.SetActive(false);
		}
		
		else if( _storeType == "FriendStore" )
		{
			UI_Utill.setTexture(_sprCoin , "LobbyAtlas" , "icon_friendship" ,true);
			_labelCoin.text = PlayerHeros.FriendshipPoint.ToString();
		}
		else if( _storeType == "ArenaStore" )
		{
			UI_Utill.setTexture( _sprCoin , "Arena" , "icon_coin" ,true);
			_labelCoin.text = MonoSingleton<ArenaManager>.instance.arena_point.ToString();
		}
		else if( _storeType == "GuildStore" )
		{
			UI_Utill.setTexture(_sprCoin , "Guild" , "icon_guildcoin", true);
			_labelCoin.text = PlayerHeros.GuildCoin.ToString();
		}

		_btnItemTemplate.gameObject.SetActive(false);
		_btnItemTemplate.transform.parent = transform;
		
		ClearGrid( _scrollGrid );
		_scrollGrid.Reposition();
		// The rebuild waits 0.01 seconds. A running SetDataCo is stopped and every tracked item is
		// destroyed before a new build starts, so calling SetData again replaces the list instead
		// of appending to it. Starting the coroutine by name is what lets StopCoroutine stop it by
		// name.
		DelayedCall.delayCall( gameObject, 0.01f , ()=>{
			StopCoroutine("SetDataCo");
			Remove();
			StartCoroutine("SetDataCo");
		});
		
		int resetTime = (int)data["reset_time"].n;
		// The reset hour comes from reset_time and fills {0} of the localized label; for example,
		// reset_time 5 puts 5 there.
		_labelRefreshTime.text = LocalizeManager.Translate("상품 갱신시간 : 오늘 {0}시", resetTime);
	}
	
	public void OnClickClose()
	{
		TELSAVAN.Log("OnClickClose");
		// For the Yuna and Friend stores the screen fades to black, and the popup is destroyed and
		// the lobby reopened with everything shown only inside the fade callback. Other store
		// types are destroyed at once.
		if( _storeType == "YunaStore" || _storeType == "FriendStore" )
		{
			AutoFade.StartFade(Color.black, delegate{
				Destroy (gameObject);	
				PlayerHeros.Player.On_CloseDialog();
				LobbyMain lobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
				if (lobbyMain != null)
				{   lobbyMain.Open();
					lobbyMain.HideItem((int)LobbyMain.HideType.SHOW_ALL); }
				});}
		else

			Destroy (gameObject);

		// This runs straight away in both branches, before any fade finishes.
		if ( ChatObject.IsOpened )
			ChatObject.CloseChat();
	}
	
	public void OnClickRefresh()
	{		
		TELSAVAN.Log("OnClickRefresh");
		popShopRefresh.Pop( _storeType );
	}
	
	public void Remove( string id = null)
	{
		for (int i = 0; i < _InvenItemUIList.Count; ++i)
		{
			BtnItem item = _InvenItemUIList[i];
			// With an id, only the first item whose _info.Id matches is destroyed, removed from
			// the list and the grid relaid out. The method then returns, so the loop never
			// continues over the changed list. An id with no match changes nothing.
			if( id != null )
			{
				if( item._info != null && id == item._info.Id )
				{
					NGUITools.Destroy(item.gameObject);
					_InvenItemUIList.Remove(item);
					_scrollGrid.Reposition();
					return;
				}
			}
			else
			{
				// With no id, every tracked item is destroyed, and the list is cleared after the
				// loop.
				if( item != null )
					NGUITools.Destroy(item.gameObject);
			}
		}

		if( id == null )
			_InvenItemUIList.Clear();
	}


	public BtnItem AddItem( InvenItem info )
	{
		// Unlike SetDataCo, this does not activate the clone, set its data or reposition the grid;
		// it only clones the template and tracks the result.
		GameObject child = NGUITools.AddChild( _scrollGrid.gameObject, _btnItemTemplate.gameObject );
		
		BtnItem item = child.GetComponent<BtnItem>();
		_InvenItemUIList.Add( item );

		return item;
	}
}
