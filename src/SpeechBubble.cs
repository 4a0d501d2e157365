/*
 * Shows a chat bubble that follows an actor's head or a world transform and ends after a set time.
 * Awake places it under a shared UI object. Text stores the target and calls MakeLabel, which
 * wraps the text, sets the height offset and restarts the Disappear timer. LateUpdate moves the
 * bubble each frame, and EndBubble runs the callback, then disables or destroys the bubble.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpeechBubble : MonoBehaviour {
    public Action On_EndBubble = null;
    private CActor thisActor = null;
    private Transform targetTF = null;
    private UILabel label = null;
    /// <summary>
    /// Awake reads this before any caller can set it, so only the value serialized on the prefab
    /// decides the parent. In farm mode, bubbles are deactivated rather than destroyed when they
    /// end.
    /// </summary>
    public bool FarmMode = false;

    private int line = 1;
    private const float baseOffset = 0.4f;
    private float offset = baseOffset;
    public float duration = 5f;
    /// <summary>
    /// One parent object under the UI root, shared by all non-farm bubbles and created by the first
    /// of them.
    /// </summary>
    static GameObject chatSpeechs = null;

    void Awake() {
        if(!FarmMode && NGUIScene.GetUIRoot() != null) {
            if(chatSpeechs == null) {
                chatSpeechs = new GameObject("chatSpeechs");
                chatSpeechs.transform.parent = NGUIScene.GetUIRoot().transform;
            }
            this.transform.parent = chatSpeechs.transform;
            chatSpeechs.transform.localScale = Vector3.one;
        }
        this.transform.name = "ChatMsg";
        this.transform.localScale = Vector3.one;

        label = this.GetComponentInChildren<UILabel>();
    }

    void LateUpdate() {

        if(thisActor){
            // An actor target takes precedence over a transform target.
            transform.position = thisActor.GetHeadPosToScreen(CameraMode.Field, offset);
        }
        else if(targetTF){
            Vector3 position = Vector3.zero;
            Camera mainCamera = Camera.main;
            // The world position above the target goes through the main camera's viewport into the
            // UI camera's world space. With no main camera, the bubble sits at the origin.
            if(mainCamera){
                Vector3 targetPos = targetTF.position;
                targetPos.y += offset;
                position = mainCamera.WorldToViewportPoint(targetPos);
                position = NGUIScene.GetCamera().ViewportToWorldPoint(position);
                position.z = 0;
            }
            transform.position = position;
        }

        // Outside farm mode, a bubble ends as soon as player control is off.
        if(!FarmMode && !PlayerControlManager.IsControl) {
            EndBubble();
        }
    }

    public void Text(string str, Color color) {
        line = 1;
        MakeLabel(str, color);
    }

    public void Text(CActor actor, string str, Color color) {
        line = 1;
        thisActor = actor;
        MakeLabel(str, color);
    }

    public void Text(Transform tf, string str, Color color) {
        line = 1;
		targetTF = tf;
        MakeLabel(str, color);
    }

    void MakeLabel(string str, Color color) {
         // 라벨이 없으면 나가요~
        if(label == null)
            return;

        str = str.Replace("\n", string.Empty);
        // Words are joined with spaces. A break is added before the next word once the text
        // reaches 14 characters on line one, or 28 characters in total on line two; nothing breaks
        // after line three. For example, "hello there my good friend" breaks after "my", at 15
        // characters, and ends on two lines.
        string[] strs = str.Split(new char[] {' '});
        string one = string.Empty;
        foreach(string word in strs) {
            if(line == 1 && one.Length >= 14) {
                one += "\n";
                line++;
            } else if(line == 2 && one.Length >= 28) {
                one += "\n";
                line++;
            }
            one += word + " ";
        }

        // The head offset scales with line count from the base value. For example, 0.4 with
        // three lines gives 0.6, on every call.
        offset = baseOffset * line * 0.5f;

	    label.text = one;
        label.color = color;
        // Stopping coroutines first means a new Text call restarts the full duration, so the old
        // timer cannot end the bubble.
        StopAllCoroutines ();
        StartCoroutine (Disappear());
	}

    public void SetOutline() {
        label.effectStyle = UILabel.Effect.Outline;
    }

    IEnumerator Disappear() {
        yield return new WaitForSeconds(duration);
        EndBubble();
    }

    /// <summary>
    /// The targets are cleared so that a reactivated farm bubble does not follow its old target.
    /// </summary>
    void EndBubble() {
        if(On_EndBubble != null)
            On_EndBubble();

        thisActor = null;
        targetTF = null;
        if(FarmMode) {
            this.gameObject.SetActive(false);
        } else {
            Destroy(this.gameObject);
        }
    }
}
