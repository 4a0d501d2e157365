/*
 * Plays a battle-start banner. Show stores two callbacks and starts Appear, which starts
 * Disappear, which starts Complete, so each stage runs as a new coroutine. Along the way the title
 * scales in, the show-complete callback starts, the panel fades out, and the hide-complete
 * callback starts before Hide. Each callback runs as its own coroutine and is not waited on, so
 * the banner keeps its fixed timing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleStart : Panel {
	
	public GameObject spriteBG;
	public GameObject spriteTitle;
	
	
	
	#region Pulbic Method
	public override void Show (Func<IEnumerator> onShow_Complete, Func<IEnumerator> onHide_Complete)
	{
		this.onShow_Complete = onShow_Complete;
		this.onHide_Complete = onHide_Complete;
		
		StartCoroutine(Appear());
	}
	#endregion
	
	#region Protected Method
	//----------------------------------------------------------------------------------------------------
	protected override IEnumerator Appear ()
	{
		
		AudioLive.PlayClip("Battle_Start", true);
		
		if(onShow_Start != null) StartCoroutine(onShow_Start());
	

		transform.position = Vector3.zero;
		
		// Switching both sprites off and then on again makes Unity run their enable handling once
		// more each time the banner is shown.
		spriteBG.SetActive(false);
		spriteTitle.SetActive(false);
		spriteBG.SetActive(true);
		spriteTitle.SetActive(true);
		
		// The title starts at five times its size and springs back to its set scale over 0.3
		// seconds.
		iTweenExtension.iScaleFrom(spriteTitle).Scale(new Vector3(5f, 5f, 0.0f)).Time(0.3f).EaseType(iTween.EaseType.spring).Start();
		
		yield return new WaitForSeconds(0.5f);
		
		spriteBG.SetActive(true);
		
		StartCoroutine(Disappear()); 
		
		yield return null;
	}
	//----------------------------------------------------------------------------------------------------
	protected override IEnumerator Disappear ()
	{
		if(onShow_Complete != null) StartCoroutine(onShow_Complete());
		
		yield return new WaitForSeconds(0.5f);
		
		
		// The alpha fade takes 0.2 seconds, so the 0.5 second wait that follows leaves the panel
		// fully transparent before Complete runs.
		TweenAlpha.Begin(this.gameObject, 0.2f, 0f);
		
		yield return new WaitForSeconds(0.5f);
		
		StartCoroutine(Complete());		
	}
	//----------------------------------------------------------------------------------------------------
	protected override IEnumerator Complete ()
	{
		if(onHide_Complete != null)StartCoroutine(onHide_Complete());
		yield return null;
	
		
		Hide();
	}
	//----------------------------------------------------------------------------------------------------
	public override void Hide ()
	{
		base.Hide ();
		
		

		// Alpha is set back to 1 after the fade, so the next Show starts fully visible.
		UIWidget v_widget = gameObject.GetComponent<UIWidget>();
		v_widget.alpha = 1;
	}
	#endregion
}
