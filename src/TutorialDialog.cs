/*
 * Drives the tutorial's dialog overlay, a single UI object that shows a speaker as a 3D model at
 * one of three anchors or as a 2D texture. It types out each message, shows guide popups and plays
 * a typed cut-scene caption. OnTouch completes the typing on the first tap and advances
 * TutorialManager on the next; a visible hand marker signals that the text is fully shown. Speaker
 * models are created on demand and cached in dp_list so later lines reuse them. The cut scene
 * chains CutScene, OnCutSceneEnd, a fade and OnTutoFade, which returns to the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialDialog : MonoBehaviour
{
	public Camera m_ModelCam;

	public GameObject m_DimmedMesh;

	public GameObject m_PosCenter;

	public GameObject m_PosLeft;

	public GameObject m_PosRight;

	public UITexture m_NPCTexture;

	public UILabel m_lblName;

	public UILabel m_lblDialog;

	public GameObject m_NameBg;

	public GameObject m_DialogBg;

	public GameObject m_popJoystickGuide;

	public GameObject m_popAttrGuide;

	public GameObject m_popAttrArrow;

	public GameObject m_Hand;

	private static TutorialDialog instance;

	/// <summary>
	/// Set to true during a cut scene and cleared when it ends, when WaitDisable runs or when the
	/// dialog closes.
	/// </summary>
	private bool bWait;

	/// <summary>
	/// Guards OnTouch against re-entry while a touch is being handled.
	/// </summary>
	private bool isTouch;

	private bool _isTyping;

	/// <summary>
	/// Holds the last message after escape and {username} replacement, so a touch can show it
	/// whole.
	/// </summary>
	private string _msgString = string.Empty;

	/// <summary>
	/// Speaker models cached by dp_type or NPC name; they are hidden between lines rather than
	/// destroyed.
	/// </summary>
	private Dictionary<string, CActor> dp_list = new Dictionary<string, CActor>();

	private void Awake()
	{
		TutorialDialog.instance = this;
		UnityEngine.Object.DontDestroyOnLoad(this);
		this.InitData();
	}

	private void Start()
	{
	}

	/// <summary>
	/// Returns the existing instance if there is one. Otherwise it instantiates the prefab, takes
	/// instance from its component and keeps it hidden until Open is called.
	/// </summary>
	public static TutorialDialog Create()
	{
		if (TutorialDialog.instance != null)
		{
			return TutorialDialog.instance;
		}
		GameObject dialogObj = NGUIScene.AddChild("Prefabs/UI/TutorialDialog", true);
		TutorialDialog.instance = dialogObj.GetComponent<TutorialDialog>();
		dialogObj.SetActive(false);
		return TutorialDialog.instance;
	}

	/// <summary>
	/// Close runs before the object is destroyed, and instance is cleared in either case, so the
	/// next Create builds a fresh dialog.
	/// </summary>
	public static void Destroy()
	{
		if (TutorialDialog.instance != null)
		{
			TutorialDialog.instance.Close();
			UnityEngine.Object.Destroy(TutorialDialog.instance.gameObject);
		}
		TutorialDialog.instance = null;
	}

	/// <summary>
	/// Hides the labels, popups and hand, keeps the dimmed mesh and the model camera on at depth 0,
	/// and hides every cached speaker model.
	/// </summary>
	public void InitData()
	{
		this.m_lblName.text = string.Empty;
		this.m_lblDialog.text = string.Empty;
		this.m_NameBg.SetActive(false);
		this.m_NPCTexture.gameObject.SetActive(false);
		this.m_popJoystickGuide.SetActive(false);
		this.m_popAttrGuide.SetActive(false);
		this.m_popAttrArrow.SetActive(false);
		this.m_Hand.SetActive(false);
		this.m_ModelCam.enabled = true;
		this.m_ModelCam.depth = 0f;
		this.m_DimmedMesh.SetActive(true);
		foreach (CActor model in this.dp_list.Values)
		{
			model.gameObject.SetActive(false);
		}
	}

	public void Open()
	{
		base.gameObject.SetActive(true);
		base.transform.Find("Tuto").gameObject.SetActive(true);
		base.transform.Find("3D").gameObject.SetActive(true);
		this.InitData();
	}

	public void Close()
	{
		this.isTouch = false;
		this.bWait = false;
		base.transform.Find("Tuto").gameObject.SetActive(false);
		base.transform.Find("3D").gameObject.SetActive(false);
		base.gameObject.SetActive(false);
	}

	public void ShowDialog(bool active)
	{
		base.gameObject.SetActive(active);
	}

	/// <summary>
	/// Static and uses instance directly, so a dialog must already have been created.
	/// </summary>
	public static void WaitDisable()
	{
		TutorialDialog.instance.gameObject.SetActive(false);
		TutorialDialog.instance.bWait = false;
	}

	public void EnableTalkDialog(bool active)
	{
		if (active)
		{
			base.transform.Find("3D").gameObject.SetActive(true);
			this.m_DialogBg.SetActive(true);
		}
		else
		{
			base.transform.Find("3D").gameObject.SetActive(false);
			this.m_DialogBg.SetActive(false);
			this.m_Hand.SetActive(false);
			this.m_NPCTexture.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Showing a guide popup hides the talk dialog, and hiding the popup shows it again. Passing
	/// conv fills the popup's Title and Desc labels; the two methods below work the same way.
	/// </summary>
	public void ShowAttrGuide(bool active, TutorialConv conv = null)
	{
		this.m_popAttrGuide.SetActive(active);
		if (conv != null)
		{
			this.SetGuideDialog(this.m_popAttrGuide, conv.name, conv.message);
		}
		this.EnableTalkDialog(!active);
	}

	public void ShowAttrArrow(bool active, TutorialConv conv = null)
	{
		this.m_popAttrArrow.SetActive(active);
		if (conv != null)
		{
			this.SetGuideDialog(this.m_popAttrArrow, conv.name, conv.message);
		}
		this.EnableTalkDialog(!active);
	}

	public void ShowJoystickGuide(bool active, TutorialConv conv = null)
	{
		this.m_popJoystickGuide.SetActive(active);
		if (conv != null)
		{
			this.SetGuideDialog(this.m_popJoystickGuide, conv.name, conv.message);
		}
		this.EnableTalkDialog(!active);
	}

	/// <summary>
	/// Searches the popup's children for objects named Title and Desc and skips any that are
	/// missing.
	/// </summary>
	private void SetGuideDialog(GameObject obj, string name, string desc)
	{
		GameObject titleObj = UI_Utill.findGameObjectRecursively(obj, "Title");
		if (titleObj)
		{
			UILabel titleLabel = titleObj.GetComponent<UILabel>();
			titleLabel.text = name;
		}
		GameObject descObj = UI_Utill.findGameObjectRecursively(obj, "Desc");
		if (descObj)
		{
			UILabel descLabel = descObj.GetComponent<UILabel>();
			descLabel.text = desc;
		}
	}

	public void OnTouch()
	{
		if (this.isTouch)
		{
			return;
		}
		this.isTouch = true;
		this.OnTouchEvent();
	}

	/// <summary>
	/// For text lines and Warning events, a visible hand means the message is fully shown, so the
	/// tutorial advances. Otherwise the typing is cut short and the whole message appears, which
	/// also shows the hand. Guide events close their popup and advance on the first touch. Any
	/// other type or event does nothing.
	/// </summary>
	private void OnTouchEvent()
	{
		if (TutorialManager.PrgsConvType == "text")
		{
			if (this.IsHandView())
			{
				TutorialManager.OnNextStep(true);
			}
			else
			{
				this.SetText(this._msgString, false);
			}
		}
		if (TutorialManager.PrgsConvType == "event")
		{
			if (TutorialManager.PrgsEvent == "ShowAttrGuide")
			{
				this.ShowAttrGuide(false, null);
				TutorialManager.OnNextStep(true);
			}
			else if (TutorialManager.PrgsEvent == "ShowAttrArrow")
			{
				this.ShowAttrArrow(false, null);
				TutorialManager.OnNextStep(true);
			}
			else if (TutorialManager.PrgsEvent == "ShowJoystickGuide")
			{
				this.ShowJoystickGuide(false, null);
				TutorialManager.OnNextStep(true);
			}
			else if (TutorialManager.PrgsEvent == "Warning")
			{
				if (this.IsHandView())
				{
					TutorialManager.OnNextStep(true);
				}
				else
				{
					this.SetText(this._msgString, false);
				}
			}
		}
		this.isTouch = false;
	}

	public void SetHandView(bool active)
	{
		this.m_Hand.SetActive(active);
	}

	public bool IsHandView()
	{
		return this.m_Hand.activeSelf;
	}

	/// <summary>
	/// Creates a model once per dp_type: "player" clones the player hero, and anything else is
	/// created as an enemy monster, with some types rescaled. On reuse, the player clone's name is
	/// refreshed. Every call reactivates the model, moves it to the UI layer, turns off ground
	/// checking, sets the stand pose and sets render queue 3200.
	/// </summary>
	private CActor GetModel(string dp_type)
	{
		CActor cActor = null;
		if (!this.dp_list.ContainsKey(dp_type))
		{
			if (dp_type == "player")
			{
				cActor = PlayerHeros.GetClone(PlayerHeros.Player);
			}
			else
			{
				cActor = ActorManager.CreateEnemyMonster(dp_type);
				if (dp_type == "Gigas")
				{
					cActor.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
				}
				else if (dp_type == "Edward")
				{
				}
				else if (dp_type == "SkeletonMonarch")
				{
					cActor.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				}
				else if (dp_type == "Ent")
				{
					cActor.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				}
			}
			this.dp_list.Add(dp_type, cActor);
		}
		else
		{
			cActor = this.dp_list[dp_type];
			if (dp_type == "player")
			{
				cActor.Status.NAME = PlayerHeros.Player.Status.NAME;
			}
		}
		cActor.gameObject.SetActive(true);
		cActor.ChangeLayerMask("UI");
		cActor.CheckGroundY = false;
		cActor.BattleStand();
		UI_Utill.setRenderQ(cActor.gameObject, 3200);
		return cActor;
	}

	/// <summary>
	/// Loads NPC models from ResourceDB by name and gives each a new CNPC status whose ID and NAME
	/// are that name; they are cached the same way as in GetModel.
	/// </summary>
	private CActor GetNPCModel(string npcName)
	{
		CActor cActor = null;
		if (!this.dp_list.ContainsKey(npcName))
		{
			GameObject npcObj = ResourceDB.GetInstance(npcName);
			cActor = npcObj.AddComponent<CNPC>();
			cActor.Status = new CStatus();
			cActor.Status.TYPE = "NPC";
			cActor.Status.ID = npcName;
			cActor.Status.NAME = npcName;
			cActor.Status.CLASS = "None";
			this.dp_list.Add(npcName, cActor);
		}
		else
		{
			cActor = this.dp_list[npcName];
		}
		cActor.gameObject.SetActive(true);
		cActor.ChangeLayerMask("UI");
		cActor.CheckGroundY = false;
		cActor.BattleStand();
		UI_Utill.setRenderQ(cActor.gameObject, 3200);
		return cActor;
	}

	public void SetSpeechModel(TutorialConv conv)
	{
		string dp_type = conv.dp_type;
		string location = conv.location;
		string speakerName = string.Empty;
		// Hides the portrait and all cached models first, so only the current speaker is shown.
		this.m_NPCTexture.gameObject.SetActive(false);
		foreach (CActor model in this.dp_list.Values)
		{
			model.gameObject.SetActive(false);
		}
		CActor cActor = null;
		// Checks "system" and "peco" with Contains before the exact match for "npc"; any other
		// value is treated as a model type. A "system" line gets no name, so the name box is
		// hidden. A "peco" line shows a 2D portrait loaded by dp_type.
		if (dp_type.Contains("system"))
		{
			speakerName = string.Empty;
		}
		else if (dp_type.Contains("peco"))
		{
			speakerName = conv.name;
			Texture mainTexture = Resources.Load("Textures/Scenario/" + dp_type) as Texture;
			this.m_NPCTexture.mainTexture = mainTexture;
			this.m_NPCTexture.gameObject.SetActive(true);
		}
		else if (dp_type == "npc")
		{
			speakerName = conv.name;
			cActor = this.GetNPCModel(conv.name);
		}
		else
		{
			cActor = this.GetModel(dp_type);
		}
		// For a 3D speaker, the shown name comes from the model's status. The model is parented to
		// the anchor named by location and copies its position and rotation, with Ent lifted 0.5
		// units. Any other location leaves the model where it was.
		if (cActor != null)
		{
			speakerName = cActor.Status.NAME;
			this.m_PosCenter.transform.localScale = Vector3.one;
			this.m_PosLeft.transform.localScale = Vector3.one;
			this.m_PosRight.transform.localScale = Vector3.one;
			if (location == "center")
			{
				cActor.transform.parent = this.m_PosCenter.transform;
				if (dp_type != "Ent")
				{
					cActor.transform.position = this.m_PosCenter.transform.position;
				}
				else
				{
					cActor.transform.position = new Vector3(this.m_PosCenter.transform.position.x, this.m_PosCenter.transform.position.y + 0.5f, this.m_PosCenter.transform.position.z);
				}
				cActor.transform.rotation = this.m_PosCenter.transform.rotation;
			}
			if (location == "left")
			{
				cActor.transform.parent = this.m_PosLeft.transform;
				if (dp_type != "Ent")
				{
					cActor.transform.position = this.m_PosLeft.transform.position;
				}
				else
				{
					cActor.transform.position = new Vector3(this.m_PosLeft.transform.position.x, this.m_PosLeft.transform.position.y + 0.5f, this.m_PosLeft.transform.position.z);
				}
				cActor.transform.rotation = this.m_PosLeft.transform.rotation;
			}
			if (location == "right")
			{
				cActor.transform.parent = this.m_PosRight.transform;
				if (dp_type != "Ent")
				{
					cActor.transform.position = this.m_PosRight.transform.position;
				}
				else
				{
					cActor.transform.position = new Vector3(this.m_PosRight.transform.position.x, this.m_PosRight.transform.position.y + 0.5f, this.m_PosRight.transform.position.z);
				}
				cActor.transform.rotation = this.m_PosRight.transform.rotation;
			}
		}
		if (!string.IsNullOrEmpty(speakerName))
		{
			this.m_lblName.text = speakerName;
			this.m_NameBg.SetActive(true);
			GameObject nameBg = base.transform.Find("Tuto/Sprite/Label_BG").gameObject;
			GameObject portrait = base.transform.Find("Tuto/Texture").gameObject;
			// Centres the name box and portrait at x 0, then moves them to -1.15 for left or 1.15
			// for right, so any other location stays centred.
			nameBg.transform.position = new Vector3(0f, nameBg.transform.position.y, nameBg.transform.position.z);
			portrait.transform.position = new Vector3(0f, portrait.transform.position.y, portrait.transform.position.z);
			if (!string.IsNullOrEmpty(location))
			{
				if (location == "left")
				{
					nameBg.transform.position = new Vector3(-1.15f, nameBg.transform.position.y, nameBg.transform.position.z);
					portrait.transform.position = new Vector3(-1.15f, portrait.transform.position.y, portrait.transform.position.z);
				}
				if (location == "right")
				{
					nameBg.transform.position = new Vector3(1.15f, nameBg.transform.position.y, nameBg.transform.position.z);
					portrait.transform.position = new Vector3(1.15f, portrait.transform.position.y, portrait.transform.position.z);
				}
			}
		}
		else
		{
			this.m_NameBg.SetActive(false);
		}
	}

	public void SetSpeechDisplay(TutorialConv conv)
	{
		this.SetHandView(false);
		this.SetText(conv.message, true);
	}

	public void SetDialogText(string text)
	{
		this.m_lblDialog.text = text;
	}

	/// <summary>
	/// Turns the two-character sequence backslash-n into a line break and {username} into the
	/// player's name. With typeChar, the typing coroutine restarts from an empty label; otherwise
	/// the full text and the hand appear at once. StopCoroutine by name stops only coroutines
	/// started by that name string.
	/// </summary>
	private void SetText(string msgString, bool typeChar)
	{
		this._msgString = msgString.Replace("\\n", "\n");
		this._msgString = this._msgString.Replace("{username}", PlayerHeros.Player.Status.NAME);
		if (typeChar)
		{
			base.StopCoroutine("SetTextScript");
			this.SetDialogText(string.Empty);
			base.StartCoroutine("SetTextScript", this._msgString);
		}
		else
		{
			base.StopCoroutine("SetTextScript");
			this.SetDialogText(this._msgString);
			this.SetHandView(true);
		}
	}

	/// <summary>
	/// Appends one character every 0.04 seconds with a typing sound. A bracketed tag from '[' to
	/// ']' is appended whole along with the next character, so "[b]Hi" first shows "[b]H". Reaching
	/// the end shows the hand, which OnTouchEvent reads as done.
	/// </summary>
	private IEnumerator SetTextScript(string msgString)
	{
		int nIndex = 0;
		char[] chars = msgString.ToCharArray();
		while (true)
		{
			if (chars[nIndex] == '[')
			{
				int tagEnd = nIndex;
				while (chars[tagEnd] != ']')
				{
					tagEnd++;
				}
				this.m_lblDialog.text += msgString.Substring(nIndex, tagEnd - nIndex + 1);
				nIndex = tagEnd + 1;
				if (nIndex == chars.Length)
				{
					this.SetHandView(true);
					yield break;
				}
			}
			this.m_lblDialog.text += chars[nIndex];
			nIndex++;
			if (nIndex == chars.Length)
			{
				this.SetHandView(true);
				yield break;
			}
			AudioLive.PlayClip("U_Menu_Typing", true);
			yield return new WaitForSeconds(0.04f);
		}
	}

	public void CutScene()
	{
		this.bWait = true;
		base.transform.Find("Tuto").gameObject.SetActive(false);
		base.transform.Find("Scene").gameObject.SetActive(true);
		// The caption is the text already on the Scene label, which is read, cleared and typed
		// back in.
		UILabel sceneLabel = base.transform.Find("Scene/Label").GetComponent<UILabel>();
		string msg = sceneLabel.text;
		sceneLabel.text = string.Empty;
		base.StartCoroutine(this.setScenarioText(msg, sceneLabel));
	}

	/// <summary>
	/// Waits one second, types the caption at 0.04 seconds per character, then plays the label's
	/// TweenAlpha forward.
	/// </summary>
	private IEnumerator setScenarioText(string msg, UILabel label)
	{
		yield return new WaitForSeconds(1f);
		int nIndex = 0;
		char[] chars = msg.ToCharArray();
		while (true)
		{
			label.text += chars[nIndex];
			nIndex++;
			if (nIndex >= chars.Length)
			{
				break;
			}
			AudioLive.PlayClip("U_Menu_Typing", true);
			yield return new WaitForSeconds(0.04f);
		}
		TELSAVAN.Log("Start Label Alpha Tween");
		TweenAlpha tweenAlpha = label.transform.GetComponent<TweenAlpha>();
		tweenAlpha.PlayForward();
	}

	/// <summary>
	/// Waits one second before fading to black; OnTutoFade runs when the fade calls back.
	/// </summary>
	public void OnCutSceneEnd()
	{
		base.Invoke("WaitCutScene", 1f);
	}

	private void WaitCutScene()
	{
		AutoFade.StartFade(Color.black, new Action(this.OnTutoFade));
	}

	/// <summary>
	/// Swaps the Scene view back to Tuto, clears bWait and advances the tutorial.
	/// </summary>
	private void OnTutoFade()
	{
		base.transform.Find("Scene").gameObject.SetActive(false);
		base.transform.Find("Tuto").gameObject.SetActive(true);
		this.bWait = false;
		TutorialManager.OnNextStep(true);
	}
}
