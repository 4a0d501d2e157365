/*
 * Single-use helper component. Each coroutine waits, removes this component with DestroyImmediate,
 * then invokes its callback, so the callback runs after the stub is gone.
 */
using System;
using System.Collections;
using UnityEngine;

public class DelayedCallStub : MonoBehaviour 
{
	/// <summary>
	/// Raised by Update once per frame and by each FrameCountCall once after its fixed step.
	/// </summary>
	int          _nframeCount  = 0;
	// Update is called once per frame
	void Update () 
	{
		++_nframeCount;
	}

	/// <summary>
	/// Waits one fixed step, then until the count, which Update also raises, reaches nCount,
	/// before calling.
	/// </summary>
	public IEnumerator FrameCountCall<T>(Action<T> func, T data, int nCount)
	{
		yield return new WaitForFixedUpdate();
		++_nframeCount;
		while (_nframeCount < nCount) yield return null;
		if (_nframeCount >= nCount)
		{
			DestroyImmediate(this);
			func(data);
		}
	}
	/// <summary>
	/// Same wait as the generic overload: if the count is 1 after the fixed step, an nCount of 3
	/// needs two more Update calls.
	/// </summary>
	public IEnumerator FrameCountCall(Action func, int nCount)
	{
		yield return new WaitForFixedUpdate();
		++_nframeCount;
		while (_nframeCount < nCount) yield return null;
		if (_nframeCount >= nCount)
		{
			DestroyImmediate(this);
			func();
		}
	}

	public IEnumerator OnTime<T>(Action<T> func, T data)
	{
		yield return new WaitForFixedUpdate();
		DestroyImmediate(this);
		func(data);
	}
	public IEnumerator OnTime(Action func)
	{
		yield return new WaitForFixedUpdate();
		DestroyImmediate(this);
		func();
	}
	public IEnumerator OnTime<T>(float fsec, Action<T> func, T data)
	{
		yield return new WaitForSeconds(fsec);
		DestroyImmediate(this);
		func(data);
	}
	public IEnumerator OnTime(float fsec, Action func)
	{
		yield return new WaitForSeconds(fsec);
		DestroyImmediate(this);
		func();
	}
}
