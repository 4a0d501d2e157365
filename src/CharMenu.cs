/*
 * A single shared pop-up menu that follows another character on screen and offers info, friend
 * request, duel and whisper actions for it. Create reuses the static instance or spawns it from a
 * prefab, and SetTarget must be called before the menu tracks anything. Update keeps the menu over
 * the target's body and closes it once the player is more than 2.1 units from the target. Close
 * clears the static slot, so the next Create builds a fresh menu.
 */
using UnityEngine;

public class CharMenu : Panel {

	private static CharMenu pnlCharMenu = null;

	CActor target = null;

	public override void Open () 
	{
	}

	public override void Close () {
		pnlCharMenu = null;
		NGUITools.Destroy(gameObject);
	}

	public static CharMenu Create()
	{
		if( pnlCharMenu == null )
		{
			GameObject obj = NGUIScene.AddChild ("Prefabs/CharMenu", true);
			pnlCharMenu = obj.GetComponent<CharMenu>();
		}
		
		pnlCharMenu.Open();
		
		return pnlCharMenu;
	}

	private RenderTexture _pTexture = null;


	void Update() {
		if (target != null) {
			transform.position =  target.GetBodyPosToScreen();
			float d = Vector3.Distance(PlayerHeros.Player.CurPosition, target.transform.position);

			if (d > 2.1f) {
				TELSAVAN.Log("C : "+d);
				Close ();
			}
		}
	}

	public void SetTarget(GameObject charObj) {
		target = charObj.GetComponent<CActor>();
		transform.position = target.GetBodyPosToScreen();
	}

	public void LostTarget(GameObject charObj) {
		if (target == null || charObj == null)
		 	return;
		// Characters are matched by CHARID, so any object carrying the same character id also
		// closes the menu.
		if (target.Status.CHARID == charObj.GetComponent<CActor>().Status.CHARID) {
			Close ();
		}
	}

	public void OnClick_CharInfo() {
		if (target == null)
			return;
		
		TELSAVAN.Log ("- Info : "+target.Status.NAME);
		
		PopCharInfo.pop(target);
	}
	public void OnClick_AddFriend() {
		TELSAVAN.Log ("- Add : "+target.Status.NAME);
		ClientNet.webServer.REQ_FriendRequest(target.Status.CHARID, On_AddFriend);
	}
	public void OnClick_VS() {
		TELSAVAN.Log ("- VS : "+target.Status.NAME);
		popMsgBox.Pop(LocalizeManager.Translate("나중에 이용해 주세요."), "MT_OK");
	}
	public void OnClick_Whisper() {
		TELSAVAN.Log ("- Whisper : "+target.Status.NAME);

		ChatObject c = (ChatObject)NGUIScene.GetPanel("ChatObject");
		c.OnClick_Whisper(target.Status.CHARID, target.Status.NAME);
	}

	private void On_AddFriend(int rcode, JSONObject data) {
		switch(rcode) {
		// Only result code 0 shows a confirmation message; every other code is ignored.
		case 0 :
			popMsgBox.Pop(LocalizeManager.Translate("친구 신청을 완료했습니다"), "MT_OK");
			break;
		default :
			break;
		}
	}
}
