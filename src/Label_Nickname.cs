/*
 * Name label that follows an actor's head on screen, grouped under one shared NameLabels object
 * that the first Awake creates beneath the UI root. Text binds the actor and builds NGUI
 * color-markup text, so Color must be called before Text to take effect. Each Update hides the
 * label and status icon during NPC talk, during battle, or while an NPC actor is off-screen, and
 * destroys the label once its actor is gone.
 */
using UnityEngine;

public class Label_Nickname : MonoBehaviour {
	public UISprite statusIcon;

	private static GameObject LabelObjs;
	private CActor			thisActor;
	private UILabel		label;

	private string			nColor = "ffffff";

	private void Awake () {

		if (LabelObjs == null) {
			LabelObjs = new GameObject("NameLabels");
			LabelObjs.transform.parent = NGUIScene.GetUIRoot().transform;
			LabelObjs.transform.localScale = Vector3.one;
		}

		NGUITools.SetActive(statusIcon.gameObject, false);

		gameObject.transform.parent = LabelObjs.transform;
		gameObject.transform.name = "NameLabel";
		gameObject.transform.localScale = Vector3.one;
		label = GetComponent<UILabel>();
		label.depth = 10;
	}

	
	void Update() {
		// Destroy takes effect at frame end, so return here rather than let the rest of Update
		// reach IsNPCBecameVisible with a null actor.
		if(thisActor == null) {
			Destroy(gameObject);
			return;
		}

		if (CNPC.talkto || BattleManager.IsBattle || !IsNPCBecameVisible())
		{
			label.enabled = false;
			statusIcon.enabled = false;
		}
		else
		{
			label.enabled = true;
			statusIcon.enabled = true;
		}
		
		if (thisActor && label.enabled) {
			if(BattleManager.IsBattle) {
				if (thisActor == null)
					TELSAVAN.Log("thisActor is null");
				
				if (PlayerHeros.Player == null)
					TELSAVAN.Log("PlayerHeros.Player is null");
			}
			
			transform.position = thisActor.GetHeadPosToScreen(CameraMode.Field, 0f);
		}

	}

	/// <summary>
	/// Only NPC-type actors can be hidden by visibility; every other type counts as visible.
	/// </summary>
	private bool IsNPCBecameVisible()
	{
		if(thisActor.Status.TYPE == "NPC" && thisActor.IsBecameVisible == false)
			return false;

		return true;
	}

	public void Color(string _nColor)
	{
		nColor = _nColor;
	}

	public void Text(CActor actor, string str) {
		thisActor = actor;

		if (label) {
			// In the Lobby scene, hero names get a light-blue level prefix; literal backslash-n
			// sequences in str become line breaks.
			if (Application.loadedLevelName == "Lobby" && actor.Status.TYPE == "Hero")
				label.text = "[33ccff][Lv" + actor.Status.LV + "][-][" + nColor + "]" + str.Replace("\\n", "\n") + "[-]";
			else
				label.text = "[" + nColor + "]"  + str.Replace("\\n", "\n") + "[-]";

			// A non-empty guild name is added on its own line.
			if (actor is CHero && (actor as CHero).Status.GuildName != null && (actor as CHero).Status.GuildName.Length > 0)
				label.text += "\n[33ccff][" + (actor as CHero).Status.GuildName + "][-]";

			gameObject.name = actor.gameObject.tag + "-" + str;
		}
	}

	public void SetIcon(string type) {
		if( type == "Quest" ) {
			NGUITools.SetActive(statusIcon.gameObject, true);
			UI_Utill.setTexture(statusIcon, "QuestUI", "exclamation_mark", false);
		} else if( type == "QuestComplete" ) {
			NGUITools.SetActive(statusIcon.gameObject, true);
			UI_Utill.setTexture(statusIcon, "QuestUI", "question_mark", false);
		} else {
			NGUITools.SetActive(statusIcon.gameObject, false);
		}
	}	
}
