using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the tutorial chapters (TutorialData, Resources "Scenario/TutorialTalk_{id}") step by step.
/// A "text" step is shown in TutorialDialog and a touch moves on. An "event" step sets PrgsEvent
/// (evt_type) and does what it names; a focus step asks the UI named by evt_action to point out
/// its control (SetTutorialData -> SetFocusData), any other event waits until the game code calls
/// OnNextStep or ContinueTutorial. The character's chapter and clear flag come from the server
/// (char_info "tutorial", "tutorial_clear"); a chapter is kept as a quest (QuestId).
/// </summary>
public class TutorialManager : MonoSingleton<TutorialManager>
{
	public static TutorialState ms_State = TutorialState.Complete;
	public static int ms_TutorialId = 0;

	public static TutorialConv m_CurrentConversation = null;
	public static string PrgsConvType = string.Empty;
	public static string PrgsEvent = string.Empty;
	public static CActor FocusTarget = null;
	public static bool m_bIsWarning = false;

	static TutorialChapter m_Chapter = null;
	static int m_Step = -1;
	static bool m_bWait = false;
	static GameObject m_FocusData = null;
	static Action m_OnEnd = null;
	static int ms_OwnerAsks = 0;

	// the UIs that point out their controls for a focus step (evt_action)
	static Dictionary<string, Action<string>> ms_FocusOwners = new Dictionary<string, Action<string>>()
	{
		{ "LobbyMain", LobbyMain.SetTutorialData },
		{ "LotteryItem", LotteryItem.SetTutorialData },
		{ "LotteryUnit", LotteryUnit.SetTutorialData },
		{ "PopAllyParty", PopAllyParty.SetTutorialData },
		{ "PopDungeonParty", PopDungeonParty.SetTutorialData },
		{ "PopLeaderSkill", PopLeaderSkill.SetTutorialData },
		{ "PopPartyManager", PopPartyManager.SetTutorialData },
		{ "WorldmapScene", WorldmapScene.SetTutorialData },
	};

	static Dictionary<string, string> ms_DefaultWeapon = new Dictionary<string, string>()
	{
		{ "Defender", "Club_War" },
		{ "DarkWarrior", "Blade_Salamander" },
		{ "Gunner", "Rifle_GrimReaper" },
		{ "Magician", "Wand_Abyss" },
	};

	/// <summary>
	/// A battle in the tutorial scene: picks there go through TutorialFocus.
	/// </summary>
	public static bool TutorialBattle
	{
		get { return TutorialScene.instance != null && BattleManager.IsBattle; }
	}

	public static void SetData(int tutorialId, int tutorialClear)
	{
		ms_TutorialId = tutorialId;
		if (tutorialClear != 0)
			ms_State = TutorialState.Complete;
		else
			ms_State = tutorialId <= 1 ? TutorialState.FristStart : TutorialState.Progress;
	}

	static TutorialChapter LoadChapter(int chapterId)
	{
		if (TutorialData.GetData(chapterId) == null)
			TutorialData.LoadFromLocal(chapterId);
		return TutorialData.GetData(chapterId);
	}

	/// <summary>
	/// Starts the character's current chapter when it belongs to this place; false otherwise.
	/// </summary>
	public static bool StartTutorial(TutorialCondition condition)
	{
		if (ms_State == TutorialState.Complete || m_Chapter != null)
			return false;

		TutorialChapter chapter = LoadChapter(ms_TutorialId);
		if (chapter == null || chapter.ChapterCondition != condition.ToString())
			return false;

		TELSAVAN.Log("Tutorial Start = " + chapter.ChapterId + " " + chapter.ChapterName);
		m_Chapter = chapter;
		m_Step = -1;
		m_bIsWarning = false;
		if (!string.IsNullOrEmpty(chapter.QuestId))
			QuestManager.RegisterTutorialQuest(chapter);

		OnNextStep(true);
		return true;
	}

	public static bool IsPrgsTutorial()
	{
		return m_Chapter != null;
	}

	public static bool IsPrgsTutorial(int chapterId)
	{
		return m_Chapter != null && (chapterId == -1 || m_Chapter.ChapterId == chapterId);
	}

	public static bool IsPrgsTutorial(TutoChapterName chapterName)
	{
		return m_Chapter != null && ((int)chapterName == -1 || m_Chapter.ChapterName == chapterName.ToString());
	}

	public static bool IsPrgsEvent(string prgsEvent)
	{
		return m_Chapter != null && PrgsEvent == prgsEvent;
	}

	/// <summary>
	/// Moves to the next step; run = false leaves it waiting for ContinueTutorial (a scene or a
	/// popup has to come first).
	/// </summary>
	public static void OnNextStep(bool run = false)
	{
		if (m_Chapter == null)
			return;

		m_Step++;
		if (m_Step >= m_Chapter.Conversations.Count)
		{
			EndChapter();
			return;
		}

		m_CurrentConversation = m_Chapter.Conversations[m_Step];
		PrgsConvType = m_CurrentConversation.type;
		PrgsEvent = PrgsConvType == "event" ? m_CurrentConversation.evt_type : string.Empty;

		if (run)
		{
			RunStep();
		}
		else
		{
			m_bWait = true;
			TutorialDialog.Create().ShowDialog(false);
		}
	}

	/// <summary>
	/// Runs the current step again, e.g. once the scene or popup it points at is there.
	/// </summary>
	public static void ContinueTutorial(Action onEnd = null)
	{
		if (m_Chapter == null)
			return;

		if (onEnd != null)
			m_OnEnd = onEnd;

		if (m_Step < 0)
			OnNextStep(true);
		else
			RunStep();
	}

	static void RunStep()
	{
		m_bWait = false;
		TutorialConv conv = m_CurrentConversation;
		TutorialDialog dialog = TutorialDialog.Create();

		if (conv.type != "event")
		{
			ShowTextDialog(conv);
			return;
		}

		TutorialScene scene = TutorialScene.instance;
		switch (conv.evt_type)
		{
		case "ShowAttrGuide": dialog.Open(); dialog.ShowAttrGuide(true, conv); return;
		case "ShowAttrArrow": dialog.Open(); dialog.ShowAttrArrow(true, conv); return;
		case "ShowJoystickGuide": dialog.Open(); dialog.ShowJoystickGuide(true, conv); return;
		case "Warning": ShowTextDialog(conv); return;
		case "CutScene": dialog.Open(); dialog.CutScene(); return;
		case "FadeChapter2": dialog.Close(); AutoFade.StartFade(Color.black, TutorialScene.TutorialChapter2); return;
		case "FadeChapter3": dialog.Close(); AutoFade.StartFade(Color.black, () => { TutorialScene.TutorialChapter3(); OnNextStep(true); }); return;
		case "CallAllyTeam": dialog.Close(); scene.CallAllyTeam(); return;
		case "LookAllyTeam": dialog.Close(); scene.LookAllyTeam(); return;
		case "StartTutorialBattle": scene.StartTutorialBattle(); OnNextStep(true); return;
		case "ActiveSkill": scene.ActiveSkill(); OnNextStep(true); return;
		case "EnemyWallDestroy": scene.EnemyWallDestroy(); OnNextStep(true); return;
		case "AutoBattle": global::TutorialBattle.AutoBattle(true); OnNextStep(true); return;
		case "WaitForGachaReward": OnNextStep(true); return;	// continued once the draw's reward list is closed
		case "EnemyTargetting1":
		case "EnemyTargetting2":
			dialog.Close();
			FocusTarget = TutorialScene.GetActivateEnemyTarget();
			if (FocusTarget != null)
				TutorialFocus.Create().SetFocus_Actor(FocusTarget);
			return;
		case "ShowObject": ShowObject(conv.evt_action, true); OnNextStep(true); return;
		case "HideObject": ShowObject(conv.evt_action, false); OnNextStep(true); return;
		case "Pause": PlayerControlManager.Pause(); OnNextStep(true); return;
		case "Resume": PlayerControlManager.Resume(); OnNextStep(true); return;
		case "LoadLevel": dialog.Close(); OnNextStep(); instance.StartCoroutine(LoadLevelOnceFaded(conv.evt_action)); return;
		}

		// a focus step, or a step the game code ends
		dialog.ShowDialog(false);
		Action<string> owner;
		if (!string.IsNullOrEmpty(conv.evt_action) && ms_FocusOwners.TryGetValue(conv.evt_action, out owner))
			instance.StartCoroutine(AskOwnerOnceOpen(conv, owner));
		else if (m_FocusData != null)
			ApplyFocus();
	}

	/// <summary>
	/// The popup or scene a focus step points into may still be opening (a summon popup the player opens): its owner
	/// is asked once it is there, unless the step has gone on or was run again meanwhile.
	/// </summary>
	static IEnumerator AskOwnerOnceOpen(TutorialConv conv, Action<string> owner)
	{
		int ask = ++ms_OwnerAsks;
		while (UnityEngine.Object.FindObjectOfType(Type.GetType(conv.evt_action)) == null)
		{
			yield return null;
			if (ask != ms_OwnerAsks || m_CurrentConversation != conv)
				yield break;
		}
		owner(conv.evt_type);
	}

	/// <summary>
	/// AutoFade drops a load asked for while it fades: a touch can end the talk before the last fade has faded in.
	/// </summary>
	static IEnumerator LoadLevelOnceFaded(string level)
	{
		while (AutoFade.isFading)
			yield return null;
		AutoFade.LoadLevelAdditive(level, Color.black);
	}

	public static void ShowTextDialog(TutorialConv conv)
	{
		if (conv == null)
			return;

		TutorialDialog dialog = TutorialDialog.Create();
		dialog.Open();
		dialog.SetSpeechModel(conv);
		dialog.SetSpeechDisplay(conv);
	}

	/// <summary>
	/// The control the current step points at; a waiting step keeps it for ContinueTutorial.
	/// </summary>
	public static void SetFocusData(Component target)
	{
		SetFocusData(target != null ? target.gameObject : null);
	}

	public static void SetFocusData(GameObject target)
	{
		if (target == null)
		{
			TELSAVAN.LogError("Tutorial focus target is null = " + PrgsEvent);
			return;
		}

		m_FocusData = target;
		if (m_Chapter != null && !m_bWait && PrgsConvType == "event")
			ApplyFocus();
	}

	static void ApplyFocus()
	{
		GameObject target = m_FocusData;
		m_FocusData = null;
		// the touched control runs its own click after this callback, so the next step waits a frame
		TutorialFocus.Create().SetFocus(PrgsEvent, target, 0f, false, false, () => instance.StartCoroutine(NextStepLater()));
	}

	static IEnumerator NextStepLater()
	{
		yield return null;
		OnNextStep(true);
	}

	/// <summary>
	/// The actor of the object becomes the only pick TutorialFocus lets through; null clears it.
	/// </summary>
	public static void SetFocusObj(GameObject obj)
	{
		FocusTarget = obj != null ? obj.GetComponent<CActor>() : null;
		if (obj != null)
			TutorialFocus.Create().SetFocusObj(obj);
	}

	public static void ShowObject(string objName, bool active)
	{
		GameObject obj = GameObject.Find(objName);
		GameObject field = GameObject.Find("Field");
		if (obj == null && field != null)
			obj = UI_Utill.findGameObjectRecursively(field, objName);
		if (obj != null)
			obj.SetActive(active);
	}

	public static string GetTutorialDefaultWeapon(string heroId)
	{
		string weaponId;
		return ms_DefaultWeapon.TryGetValue(heroId, out weaponId) ? weaponId : ms_DefaultWeapon["Defender"];
	}

	public static void SaveTutorialData(string key, string value)
	{
		ExtendPlayerPrefs.SetString("TutorialData_" + key, value);
	}

	public static string GetTutorialData(string key)
	{
		return ExtendPlayerPrefs.GetString("TutorialData_" + key, string.Empty);
	}

	/// <summary>
	/// Chapter done: its quest is completed (the server keeps the progress) and the next chapter,
	/// if any, waits for its place. The tutorial scene goes on to the lobby.
	/// </summary>
	static void EndChapter()
	{
		TutorialChapter chapter = m_Chapter;
		m_Chapter = null;
		m_Step = -1;
		m_bWait = false;
		m_CurrentConversation = null;
		PrgsConvType = PrgsEvent = string.Empty;
		FocusTarget = null;
		m_FocusData = null;
		TutorialDialog.Destroy();
		TutorialFocus.Destory();

		if (!string.IsNullOrEmpty(chapter.QuestId))
			QuestManager.CompleteTutorialQuest(chapter);

		if (chapter.NextId > 0)
		{
			ms_TutorialId = chapter.NextId;
			ms_State = TutorialState.Progress;
		}
		else
		{
			ms_State = TutorialState.Complete;
		}
		TELSAVAN.Log("Tutorial End = " + chapter.ChapterId + " -> " + ms_TutorialId);

		Action onEnd = m_OnEnd;
		m_OnEnd = null;
		if (onEnd != null)
			onEnd();

		if (Application.loadedLevelName == "Tutorial")
			AutoFade.LoadLevelAdditive("Lobby", Color.black);
	}
}
