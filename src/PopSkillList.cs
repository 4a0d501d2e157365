/*
 * Wraps a SkillList in a lobby popup. SetData forwards the actor, the joystick is off while the
 * popup exists, and the back key or close button destroys it; OnDestroy undoes both.
 */
using System;
using UnityEngine;

public class PopSkillList : MonoBehaviour
{
    public SkillList _skillList;

    private void Start()
    {
		UI_Tweener.TweenAlpha( gameObject , 0.7f , 0 , 1.0f);
        PlayerControlManager.ActivateJoystick(false);
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close );


    }
    void OnDestroy()
    {
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_Close);
    }

    public void SetData( CActor actor )
    {
        _skillList.SetData(actor);
    }

    public void OnClick_Close()
    {
        Destroy(this.gameObject);
    }
}
