/*
 * Plays the defeat banner. After 0.2 s the background and title appear and the title springs in
 * from five times its size. After another 0.5 s the panel holds for 1 s, fades out over 0.5 s and
 * hides. Appear, Disappear and Complete start each other in turn, firing onShow_Start,
 * onShow_Complete and onHide_Complete in that order.
 */
using UnityEngine;
using System.Collections;


public class ResultLose : Panel
{
	public GameObject spriteBG;
	public GameObject spriteTitle;

	
	public override void Show(System.Func<IEnumerator> onHide_Complete)
	{	
		this.onHide_Complete = onHide_Complete;	
		StartCoroutine( Appear() );
	}

	protected override IEnumerator Appear()
	{
		if (onShow_Start!=null)
		StartCoroutine( onShow_Start.Invoke() );
	
		transform.position = Vector3.zero;
		
		spriteBG.SetActive(false);
		spriteTitle.SetActive(false);
		
		yield return new WaitForSeconds(0.2f);
		
		spriteBG.SetActive(true);
		spriteTitle.SetActive(true);
		
		spriteTitle.iScaleFrom().Scale(new Vector3(5f, 5f, 0f)).Time(0.3f).EaseType(iTween.EaseType.spring).Start();
		
		yield return new WaitForSeconds(0.5f);
		spriteBG.SetActive(true);
		
		StartCoroutine( Disappear() );
	}
	
	protected override IEnumerator Disappear()
	{
		if (onShow_Complete!=null)
		StartCoroutine( onShow_Complete.Invoke() );
		
		yield return new WaitForSeconds(1f);
		// Fades the whole panel to zero alpha over 0.5 s; the next 1 s wait outlasts the fade.
		TweenAlpha.Begin(gameObject, 0.5f, 0f);
		yield return new WaitForSeconds(1f);
		
		StartCoroutine( Complete() );
	}
	
	protected override IEnumerator Complete()
	{
		if (onHide_Complete!=null)
		StartCoroutine( onHide_Complete.Invoke() );

		yield return null;
		
		Hide();
	}

	public override void Hide()
	{
		base.Hide();
		
		UIWidget alpha = this.gameObject.GetComponent<UIWidget>();
		// Alpha goes back to 1 after hiding, which undoes the fade so the next Show starts
		// visible.
		alpha.alpha = 1.0f;
	}
}
