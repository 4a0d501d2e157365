/*
 * Sends a chat emote. SetData binds a ChatActionInfo to the button's sprite and label. A click
 * posts the info's content to the scene's ChatObject under the player's name, then ignores further
 * clicks for one second.
 */
using UnityEngine;
using System.Collections;

public class EmotionButton : MonoBehaviour
{
    [HideInInspector]
    public ChatActionInfo emotionInfo;
    public UILabel nameLable;

    bool isRepeatCheck;

    public void SetData(ChatActionInfo info)
    {
        emotionInfo = info;

        GetComponent<UIButton>().normalSprite = info.Icon;
        // The label shows the content with every "/" removed, but the unchanged content is what
        // gets sent.
        nameLable.text = info.Content.Replace("/", string.Empty);
    }

    public void OnClickEmotion()
    {
        if (isRepeatCheck == true)
            return;

        ChatObject chat = GameObject.FindObjectOfType<ChatObject>();
        chat.On_SendChatMsg(PlayerHeros.Player.Status.NAME, emotionInfo.Content, Utils.ColorInt(255, 220, 00));
        StartCoroutine(BlockRepeat());
    }

    IEnumerator BlockRepeat()
    {
        isRepeatCheck = true;
        yield return new WaitForSeconds(1f);
        isRepeatCheck = false;
    }
}
