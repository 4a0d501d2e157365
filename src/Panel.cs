/*
 * Base class for panels that open and close by toggling their GameObject and that remember their
 * starting local position. The Show overloads and Hide(Func) do nothing here and are left for
 * subclasses. Hide() restores the saved position and drops the three callbacks, and each coroutine
 * hook waits one fixed update by default.
 */
using UnityEngine;
using System.Collections;

public class Panel : MonoBehaviour
{
	public bool IsOpen { get; set; }
	
	protected Vector3 originPosition;


	/// <summary>
	/// Subclasses that override Awake must call this, so originPosition is recorded before Hide
	/// uses it.
	/// </summary>
	protected virtual void Awake()
	{
		originPosition = this.transform.localPosition;
	}
	
	public virtual void Open()
	{
		IsOpen = true;
		this.gameObject.SetActive(true);
	}
	
	public virtual void Close()
	{
		IsOpen = false;
		this.gameObject.SetActive(false);
	}
	
	
	public virtual void Show() { }
	
	public virtual void Show(System.Func<IEnumerator> onHide_Complete) { }
	
	public virtual void Show(System.Func<IEnumerator> onShow_Complete, System.Func<IEnumerator> onHide_Complete) { }
	
	public virtual void Show(string str) { }
	
	public virtual void Show(string str, System.Func<IEnumerator> onHide_Complete) { }
	
	public virtual void Show(string str, System.Func<IEnumerator> onShow_Complete, System.Func<IEnumerator> onHide_Complete) { }
	
	
	public virtual void Hide()
	{
		this.transform.localPosition = originPosition;
		
		onShow_Start = null;
		
		onShow_Complete = null;
		
		onHide_Complete = null;
	}
	
	public virtual void Hide(System.Func<IEnumerator> onHide_Complete) { }
	
	
	protected virtual IEnumerator Appear()
	{
		yield return new WaitForFixedUpdate();
	}
	
	protected virtual IEnumerator Disappear()
	{
		yield return new WaitForFixedUpdate();
	}
	
	
	protected virtual IEnumerator Complete()
	{
		yield return new WaitForFixedUpdate();
	}
	
	public System.Func<IEnumerator> onShow_Start;

	public System.Func<IEnumerator> onShow_Complete;

	public System.Func<IEnumerator> onHide_Complete;
}
