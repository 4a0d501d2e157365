/*
 * Runs a stationary NPC. It shows its name label within 26 units while visible and a screen-space
 * talk button within 2 units, and during a talk it renders through its own pcamera. Static members
 * drive a shared camera sequence on whichever NPC is SequenceNPC: Step1 plays camera_01, Step2
 * plays camera_02 forward and Step2_r plays it backward, each calling a callback when it ends.
 * EndTalk cancels running steps through the sequenceRun counter, resets that camera and restores
 * the talk buttons and layers. The static talkto flag stops label and button updates on every NPC
 * while any conversation is open.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class CNPC : CActor
{
	/// <summary>
	/// CameraSequence compares the requested step with the last step it started. None is the value
	/// after EndTalk, so any step can start again.
	/// </summary>
	public enum PCameraStep
	{
		None,
		Reset,
		Step1,
		Step2,
		Step2_r
	}

	public bool canTalk = true;
	
	[HideInInspector]
	public BoxCollider m_ColliionBox;
	
	private GameObject m_TalkBtn;
	
	/// <summary>
	/// Loop condition of UpdateLabel. Clearing it ends the loop at the next 0.1 s check, which then
	/// hides the nickname.
	/// </summary>
	private bool bUpdateLabel = true;
	
	/// <summary>
	/// Static, so one conversation freezes the labels and talk buttons of all NPCs.
	/// </summary>
	public static bool talkto = false;
	
	
	public GameObject TalkButton
	{
		get
		{
			return m_TalkBtn;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		gameObject.tag = "NPC";
		gameObject.layer = LayerMask.NameToLayer("Character");
		ChangeLayerMask("Character");
		
		InitRenderObject();
		
		if (rigidbody)
		{
			rigidbody.useGravity = false;
			rigidbody.isKinematic = true;
			rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ |
				RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
		}
		
		m_ColliionBox = this.GetComponent<BoxCollider>();
		
		string[] split = gameObject.name.Split(new char[]{'_'});
		
		this.SetAnimationClips("NPC", split[0]);

		// The camera's starting pose, which State_PCamera_Reset puts back. Step1 records the pose
		// again each time it runs.
		pposition = pcamera.transform.position;
		protation = pcamera.transform.rotation;
		
		m_TalkBtn = NGUIScene.AddChild("Prefabs/UI/NpcTalkBtn", false);
		UIButton talkBtn = m_TalkBtn.GetComponentInChildren<UIButton>();
		m_TalkBtn.SetActive(false);
		
		// The handler is bound by the method name "onBtnTalk", so renaming that private method
		// breaks the click.
		talkBtn.onClick.Add(new EventDelegate(this, "onBtnTalk"));
		
		// One shared container under the UI root holds every NPC's button. It is created by the
		// first NPC that needs it, and TalkTo and EndTalk hide or show the whole container at
		// once.
		Transform talkbtnRoot = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
		if (talkbtnRoot == null)
		{
			talkbtnRoot = new GameObject ("NPC_TALK_BTN").transform;
			talkbtnRoot.parent = NGUIScene.GetUIRoot().transform;
			talkbtnRoot.transform.localScale = Vector3.one;
			talkbtnRoot.transform.position = Vector3.zero;
			talkbtnRoot.transform.rotation = Quaternion.identity;
		}
		m_TalkBtn.transform.parent = talkbtnRoot;
		
		Transform body = (transform.FindChild("body"));
		if (body != null)
		{
			// OnCamera sits on the body child so that the visibility messages of the body's
			// renderer reach this NPC's handlers.
			onCamera = body.gameObject.AddComponent<OnCamera>();
			onCamera.Init(this);
			onCamera.On_BecameVisible = OnBecameVisible;
			onCamera.On_BecameInvisible = OnBecameInvisible;
		}
		else
		{
			TELSAVAN.LogError("NPC body is null = "+ gameObject.name);
		}
	}
	
	void Start()
	{
		ShowNickname(true);
		StartCoroutine(UpdateLabel());
	}
	
	public void RemoveTalkButton()
	{
		Object.Destroy(m_TalkBtn);
		m_TalkBtn = null;
	}
	
	private void onBtnTalk()
	{
		if (ChatObject.IsChatting)
			return;
		
		PlayerHeros.Player.TalkToNPC(this);
	}
	
	public void StopLabelUpdate()
	{
		StopCoroutine("UpdateLabel");
		bUpdateLabel = false;
	}
	
	IEnumerator UpdateLabel()
	{
		while(bUpdateLabel)
		{
			if(!talkto)
			{
				// For example, at 30 units the label is hidden whatever the visibility, and at 20
				// units it is shown only if isVisible. A hidden NPC in range keeps its current
				// label state.
				if(Vector3.Distance(transform.position, PlayerHeros.Player.CurPosition) >= 26)
				{
					ShowNickname(false);
				}
				else if(isVisible)
				{
					ShowNickname(true);
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		ShowNickname(false);
	}
	
	public override void SetActive(bool active)
	{
		base.SetActive(active);
		
		if (!active)
		{
			if (m_TalkBtn != null && m_TalkBtn.activeSelf)
			{
				m_TalkBtn.SetActive(false);
			}
		}
	}
	
	void Update()
	{
		if(!talkto)
        {
			if(m_TalkBtn == null)
				TELSAVAN.LogError("talkBtn is null");
			
			if (m_TalkBtn != null && PlayerHeros.Player != null)
			{
				// The button shows within 2 units and hides beyond that. activeSelf is checked
				// first so that SetActive runs only on a change.
				if (!m_TalkBtn.activeSelf && Vector3.Distance(transform.position, PlayerHeros.Player.CurPosition) <= 2)
				{
					m_TalkBtn.SetActive(true);
				}
				else if (m_TalkBtn.activeSelf && Vector3.Distance(transform.position, PlayerHeros.Player.CurPosition) > 2)
				{
					m_TalkBtn.SetActive(false);
				}
				
				if (m_TalkBtn.activeSelf)
				{
					// While shown, the button follows the NPC's head projected onto the screen
					// each frame.
					m_TalkBtn.transform.position = GetHeadPosToScreen(CameraMode.Field, 0);
				}
			}
        }
	}
	
	/// <summary>
	/// Applies the same 26-unit label rule as UpdateLabel, then enables or disables every child
	/// renderer to match.
	/// </summary>
	public override void SetVisible(bool visible)
	{
		isVisible = visible;
		if(Vector3.Distance(transform.position, PlayerHeros.Player.CurPosition) >= 26)
		{
			ShowNickname(false);
		}
		else
		{
			ShowNickname(isVisible);
		}
		
		Renderer[] list = gameObject.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < list.Length; i++)
		{
			list[i].enabled = isVisible;
		}
	}
	
	public void WaitForPlayer()
	{
		executeState = State_Idle01;
	}
		
	/// <summary>
	/// Moves the skinned meshes and the shadow to the given layer. TalkTo uses "TalkNPC" so that
	/// only the talking NPC passes its pcamera's culling mask.
	/// </summary>
	void ChangeLayer(string layer)
	{
		SkinnedMeshRenderer[] meshRenderer = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (meshRenderer != null)
        {
			for (int i = 0; i < meshRenderer.Length; ++i)
			{
				meshRenderer[i].gameObject.layer = LayerMask.NameToLayer(layer);
			}
			shadow.layer = LayerMask.NameToLayer(layer);
        }
	}
	
	public static CNPC SequenceNPC { get; set; }
	private static PCameraStep SequenceStep { get; set; }
	private static bool IsSequence { get; set; }
	
	public static void PauseTalk(bool bPause)
	{	
		// Does nothing when no sequence NPC is set.
		if (SequenceNPC == null)
			return;
		
		Camera pCam = SequenceNPC.pcamera.GetComponent<Camera>();
		pCam.enabled = !bPause;
	}
	
	public static void CameraSequenceEnd()
	{
		// Putting the clip time at its length and playing shows camera_01 at its last frame.
		Animation pAnimation = SequenceNPC.pcamera.GetComponent<Animation>();
		pAnimation["camera_01"].time = pAnimation["camera_01"].length;
		pAnimation.Play("camera_01");
	}
	
	/// <summary>
	/// Checks run in order. With no SequenceNPC the call only logs. While a step runs, only the
	/// stored callback is replaced, so the requested step is dropped but its callback fires when
	/// the running step ends. A request for the last step started calls the callback at once.
	/// Anything else starts that step. Reset runs immediately and does not set IsSequence.
	/// </summary>
	public static void CameraSequence(PCameraStep sequence, Action On_StepCompleted = null, bool isAnim = true)
	{	
		if (SequenceNPC == null)
		{
			TELSAVAN.Log("SequenceNPC is null!!!! = "+ sequence);
			return;
		}
		
		if (IsSequence)
		{
			SequenceNPC.On_StepCompleted = On_StepCompleted;
			return;
		}
		
		if (SequenceStep == sequence)
		{
			if (On_StepCompleted != null)
				On_StepCompleted();
			On_StepCompleted = null;
			return;
		}
		switch (sequence)
		{
		case PCameraStep.Reset:
			{
				SequenceNPC.State_PCamera_Reset();
			}
			break;
		case PCameraStep.Step1:
			{
				SequenceNPC.StartCoroutine(SequenceNPC.State_PCamera_Step1(On_StepCompleted, isAnim));
			}
			break;
		case PCameraStep.Step2:
			{
				SequenceNPC.StartCoroutine(SequenceNPC.State_PCamera_Step2(On_StepCompleted, isAnim));
			}
			break;
		case PCameraStep.Step2_r:
			{
				SequenceNPC.StartCoroutine(SequenceNPC.State_PCamera_Step2_r(On_StepCompleted, isAnim));
			}
			break;
		}
	}
	
	private Vector3 pposition;
	private Quaternion protation;
	
	private Action On_StepCompleted;
	
	/// <summary>
	/// Generation counter. Each step coroutine records it at start and ends silently once EndTalk
	/// has increased it, so a cancelled step never calls its callback.
	/// </summary>
	private static int sequenceRun;
	
	private void State_PCamera_Reset()
	{
		SequenceStep = PCameraStep.Reset;
		
		pcamera.transform.position = pposition;
		pcamera.transform.rotation = protation;
	}
	
	private IEnumerator State_PCamera_Step1(Action On_StepCompleted, bool isAnim = true)
	{
		SequenceStep = PCameraStep.Step1;
		IsSequence = true;
		int run = sequenceRun;
		this.On_StepCompleted = On_StepCompleted;

		// The pose is saved before camera_01 moves the camera, so that Reset returns to it.
		pposition = pcamera.transform.position;
		protation = pcamera.transform.rotation;

		Animation pAnimation = pcamera.GetComponent<Animation>();
		pAnimation.Play("camera_01");
		
		float time = 0f;
		// Completion is judged by elapsed deltaTime against the clip length, not by asking the
		// animation whether it is still playing.
		float len = pAnimation["camera_01"].length; 
		while (true)
		{
			if (run != sequenceRun)
				yield break;
			time += Time.deltaTime;
			if (time >= len)
			{
				IsSequence = false;
				Action callback = this.On_StepCompleted;
				this.On_StepCompleted = null;
				if (callback != null)
				{
					callback();
				}
				
				break;
			}
			
			yield return null;
		}
	}
	
	private IEnumerator State_PCamera_Step2(Action On_StepCompleted, bool isAnim = true)
	{
		SequenceStep = PCameraStep.Step2;
		IsSequence = true;
		int run = sequenceRun;
		this.On_StepCompleted = On_StepCompleted;
		
		Animation pAnimation = pcamera.GetComponent<Animation>();
		pAnimation["camera_02"].speed = 1f;
		pAnimation.Play("camera_02");
		
		float time = 0f;
		float len = pAnimation["camera_02"].length; 
		while (true)
		{
			if (run != sequenceRun)
				yield break;
			time += Time.deltaTime;
			if (time >= len)
			{
				IsSequence = false;
			Action callback = this.On_StepCompleted;
			this.On_StepCompleted = null;
			if (callback != null)
			{
				callback();
			}
									
			break;
			}
			
			yield return null;
		}
	}
	
	private IEnumerator State_PCamera_Step2_r(Action On_StepCompleted, bool isAnim = true)
	{
		SequenceStep = PCameraStep.Step2_r;
		IsSequence = true;
		int run = sequenceRun;
		this.On_StepCompleted = On_StepCompleted;
		
		Animation pAnimation = pcamera.GetComponent<Animation>();
		// Playing at speed -1 from the clip's end runs camera_02 backward. The step ends when the
		// clip time reaches 0.
		pAnimation["camera_02"].speed = -1f;
		pAnimation["camera_02"].time = pAnimation["camera_02"].length;
		pAnimation.Play("camera_02");
		
		float time = 0f;
		while (true)
		{
			if (run != sequenceRun)
				yield break;
			time = pAnimation["camera_02"].time;
			if (time <= 0f)
			{
				IsSequence = false;
				Action callback = this.On_StepCompleted;
				this.On_StepCompleted = null;
				if (callback != null)
				{
					callback();
				}
				
				break;
			}
			
			yield return null;
		}
	}
	
	private IEnumerator State_Idle01()
	{
		AnimationPlay("idle_01", string.Empty, 0.2f);
		
		// Idles for 6 to 18 seconds, then plays idle_02 once and returns here when its end event
		// arrives.
		float idleTime = Utils.RandomRange(6, 18);
		float time = 0f;
		while (true)
		{
			
			if (executeState != State_Idle01)
				break;
			
			time += Time.deltaTime;
			if(idleTime <= time)
			{
				executeState = State_Idle02;
				break;
			}
			yield return null;
		}
	}
	
	private IEnumerator State_Idle02()
	{
		AnimationPlay("idle_02", string.Empty, 0.2f);
		
		while (true)
		{
			
			if (executeState != State_Idle02)
				break;
			
			if (endAniEvent == "idle_02")
			{
				endAniEvent = string.Empty;
				executeState = State_Idle01;
				break;
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Switches this NPC to a talk: it plays idle_02, moves the NPC to the TalkNPC layer, closes
	/// the character menu and shows the NPC's camera.
	/// </summary>
	public void TalkTo()
	{
		executeState = State_Idle02;
		
		ChangeLayer("TalkNPC");
		
		CharMenu charMenu = (CharMenu)NGUIScene.GetPanel("CharMenu");
		if(charMenu != null) charMenu.Close();
		
		Camera pCam = pcamera.GetComponent<Camera>();
		pCam.enabled = true;
		pCam.clearFlags = CameraClearFlags.Color;
		// Only the TalkNPC and Default layers render through the talk camera.
		pCam.cullingMask = (1 << LayerMask.NameToLayer("TalkNPC")) | (1 << LayerMask.NameToLayer("Default"));
		AutoResolution.SetResolution(pCam);
		
		canTalk = false;
		talkto = true;
		
		Transform talkbtnRoot = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
		if (talkbtnRoot != null)
		{
			talkbtnRoot.gameObject.SetActive(false);
		}
	}
	
	public void EndTalk()
	{
		// These lines must run before CameraSequence(Reset). A set IsSequence would make that call
		// only swap the callback and skip the reset. SequenceNPC is still set at that call, so the
		// reset applies to the sequence NPC's camera, and clearing the step afterwards lets any
		// later step start.
		IsSequence = false;
		sequenceRun++;
		if (SequenceNPC != null)
			SequenceNPC.pcamera.GetComponent<Animation>().Stop();
		CameraSequence(PCameraStep.Reset);
		SequenceStep = PCameraStep.None;
		SequenceNPC = null;
		executeState = State_Idle01;
		
		ChangeLayer("Character");
		
		Camera pCam = pcamera.GetComponent<Camera>();
		pCam.enabled = false;
		canTalk = true;
		talkto = false;
		if (m_TalkBtn != null)
		{
			m_TalkBtn.SetActive(true);
		}
		Transform talkbtnRoot = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
		if (talkbtnRoot != null)
		{
			talkbtnRoot.gameObject.SetActive(true);
		}
	}
}
