/*
 * Option panel handlers. Continue closes the panel; character deletion closes it only when
 * UserAccount.USN is empty. On result code 0, On_CharDelOk removes the face, stores the lobby
 * position, ends control and loads the Create scene additively before closing.
 */
using UnityEngine;
using System;

public class LobbyOption : Panel {
    
    public void OnClick_Option_Continue(){
		Close();
	}
	
    public void OnClick_Option_Setting(){
    }

	public void OnClick_Option_CharDel(){
        if(String.IsNullOrEmpty(UserAccount.USN) == false){
            
        }
        else
        {            
            Close();
        }
	}

    private void On_CharDelOk(int rcode, JSONObject data)
    {
        if(rcode == 0)
        {
            PlayerHeros.Player.RemoveFace();
            PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
            PlayerControlManager.EndControl();
            AutoFade.LoadLevelAdditive("Create", Color.black, null);
            Close();
        }
           
    }

}
