/*
 * Shows a popup that offers a friend request to a recommended player. ShowPopup creates it and
 * fills it with SetData; accepting sends the request, and declining or the back key closes it.
 */
using UnityEngine;


public class PopRecommendFriend : MonoBehaviour
{	
	public UISprite attribute;
	public UILabel level;
	public UILabel name;
	public UserIcon usericon;
	private CActor friendActor;


	public static void ShowPopup(CActor actor)
	{
		GameObject goPop = NGUIScene.AddChild("Prefabs/UI/etc/PopRecommendFriend", true);
		PopRecommendFriend kPop = goPop.GetComponent<PopRecommendFriend>();
		kPop.SetData(actor);
	}


	void  Awake()
	{
		// The back key closes the popup, and OnDestroy removes the subscription.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnNo);
	}


	void  OnDestroy()
	{		
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnNo);
	}


	public void On_BtnAccept()
	{
		// The popup is destroyed at once; the static callback still runs later and only confirms
		// when rcode is 0.
		ClientNet.webServer.REQ_FriendRequest(friendActor.Status.CHARID, On_AddFriend);
		Destroy(gameObject);
	}


	public void On_BtnNo()
	{
		Destroy(gameObject);
	}

	
	public void SetData(CActor actor)
	{
		// A null actor leaves friendActor unset.
		if (actor == null)
		{
			TELSAVAN.LogError("actor is null");
			return;
		}
		
		usericon.SetData(actor, null);
		level.text = "LV." + actor.Status.LV;
		name.text = actor.Status.NAME;

		friendActor = actor;
	}


	private static void On_AddFriend(int rcode, JSONObject data)
	{
		int idx = rcode;
		switch (idx)
		{
		case 0:
			popMsgBox.Pop(LocalizeManager.Translate("친구 신청을 완료했습니다"), "MT_OK", null, null, null);
			break;
		default:
			break;
		}
	}
}
