/*
 * Defers a callback by attaching a DelayedCallStub component to the target GameObject and running
 * one of the stub's coroutines on the shared DelayedCall singleton. A stub is added only when the
 * object has none, so each object carries one pending call at a time through these methods. A
 * request on an inactive object, or on one that already has a stub, runs the callback at once
 * instead of deferring it. removeDelayCall takes the stub off again.
 */
using UnityEngine;

public class DelayedCall : MonoSingleton<DelayedCall> {

	public static void onFrameCountCall<T>( GameObject go, int nCount, System.Action<T> func, T data )
	{
		// An inactive object cannot host the wait, so the callback runs synchronously here with
		// data; a null func is skipped.
		if( ! go.activeSelf ) {
			TELSAVAN.Log( "DelayedCallStub gameObject is inactive!!" );
			if( func != null ) {
				func.Invoke( data );
			}
			return;
		}

		// An existing stub means a call is already pending on this object, so this one is not
		// queued but run immediately.
		var comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			TELSAVAN.Log( "gameObject already have DelayedCallStub !!" );
			if( func != null ) {
				func.Invoke( data );
			}
			return;
		}

		// The string overload returns an untyped Component, hence the GetComponent that follows to
		// get a DelayedCallStub reference.
		go.AddComponent( "DelayedCallStub" );
		comp = go.GetComponent<DelayedCallStub>();
		
		// The coroutine runs on the singleton rather than on the stub, using the stub's iterator.
		instance.StartCoroutine( comp.FrameCountCall<T>( func, data, nCount ));
	}

	public static void onFrameCountCall( GameObject go, int nCount, System.Action func )
	{
		// This overload checks activity through UI_Utill.IsActive, while the generic one tests
		// go.activeSelf.
		if( ! UI_Utill.IsActive( go ) ) {
			TELSAVAN.Log( "DelayedCallStub gameObject is inactive!!" );
			if( func != null ) {
				func.Invoke();
			}
			return;
		}

		var comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			TELSAVAN.Log( "gameObject already have DelayedCallStub !!" );
			if( func != null ) {
				func.Invoke();
			}
			return;
		}

		go.AddComponent( "DelayedCallStub" );
		comp = go.GetComponent<DelayedCallStub>();

		instance.StartCoroutine( comp.FrameCountCall( func, nCount ));
	}

	public static void onFixedUpdateCall<T>( GameObject go, System.Action<T> func, T data )
	{
		if( ! go.activeSelf ) {
			TELSAVAN.Log( "DelayedCallStub gameObject is inactive!!" );
			if( func != null ) {
				func.Invoke( data );
			}
			return;
		}

		var comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			TELSAVAN.Log( "gameObject already have DelayedCallStub !!" );
			if( func != null ) {
				func.Invoke( data );
			}
			return;
		}

		go.AddComponent("DelayedCallStub");
		comp = go.GetComponent<DelayedCallStub>();
		
		instance.StartCoroutine( comp.OnTime<T>( func, data ));
	}

	public static void onFixedUpdateCall( GameObject go, System.Action func )
	{
		if( ! UI_Utill.IsActive( go ) ) {
			TELSAVAN.Log( "DelayedCallStub gameObject is inactive!!" );
			if( func != null ) {
				func.Invoke();
			}
			return;
		}

		var comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			TELSAVAN.Log( "gameObject already have DelayedCallStub !!" );
			if( func != null ) {
				func.Invoke();
			}
			return;
		}
		
		go.AddComponent("DelayedCallStub");
		comp = go.GetComponent<DelayedCallStub>();

		instance.StartCoroutine( comp.OnTime( func ));
	}

	public static void delayCall<T>( GameObject go, float sec, System.Action<T> func, T data )
	{
		if( ! go.activeSelf ) {
			TELSAVAN.Log( "DelayedCallStub gameObject is inactive!!" );
			if( func != null ) {
				func.Invoke( data );
			}
			return;
		}

		DelayedCallStub comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			TELSAVAN.Log( "gameObject already have DelayedCallStub !!" );
			if( func != null ) {
				func.Invoke( data );
			}
			return;
		}

		go.AddComponent("DelayedCallStub");
		comp = go.GetComponent<DelayedCallStub>();

		instance.StartCoroutine( comp.OnTime<T>( sec, func, data ));
	}

	/// <summary>
	/// DestroyImmediate removes the stub within this frame, so a delayCall made right after finds
	/// no stub and can schedule again.
	/// </summary>
	public static void removeDelayCall( GameObject go )
	{
		var comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			DestroyImmediate( comp );
		}
	}

	public static void delayCall( GameObject go, float sec, System.Action func )
	{
		if( ! go.activeSelf ) {
			TELSAVAN.Log( "DelayedCallStub gameObject is inactive!!" );
			if( func != null ) {
				func.Invoke();
			}
			return;
		}

		var comp = go.GetComponent<DelayedCallStub>();
		if( comp != null ) {
			TELSAVAN.Log( "gameObject already have DelayedCallStub !!" );
			if( func != null ) {
				func.Invoke();
			}
			return;
		}

		go.AddComponent("DelayedCallStub");
		comp = go.GetComponent<DelayedCallStub>();

		instance.StartCoroutine( comp.OnTime( sec, func ));
	}
}
