using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Helper coroutines that call back after a delay, then destroy this component just before
/// invoking.
/// </summary>
public class DelayedCallStub : MonoBehaviour 
{
	int          _nframeCount  = 0;
	// Update is called once per frame
	void Update () 
	{
		++_nframeCount;
	}

	/// <summary>
	/// Waits only one fixed step. If the count, which Update also raises, is below nCount, the
	/// coroutine ends without calling and the stub stays.
	/// </summary>
	public IEnumerator FrameCountCall<T>(Action<T> func, T data, int nCount)
	{
		yield return new WaitForFixedUpdate();
		++_nframeCount;
		if (_nframeCount >= nCount)
		{
			DestroyImmediate(this);
			func((T)data);
		}
	}
	public IEnumerator FrameCountCall(Action func, int nCount)
	{
		yield return new WaitForFixedUpdate();
		++_nframeCount;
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
		func((T)data);
	}
	public IEnumerator OnTime(Action func)
	{
		yield return new WaitForFixedUpdate();
		DestroyImmediate(this);
		func();
	}
	/// <summary>
	/// WaitForSeconds uses scaled time, so a zero time scale stalls the call.
	/// </summary>
	public IEnumerator OnTime<T>(float fsec, Action<T> func, T data)
	{
		yield return new WaitForSeconds(fsec);
		DestroyImmediate(this);
		func((T)data);
	}
	public IEnumerator OnTime(float fsec, Action func)
	{
		yield return new WaitForSeconds(fsec);
		DestroyImmediate(this);
		func();
	}
}
