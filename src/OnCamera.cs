using UnityEngine;
using System;

/// <summary>
/// Forwards Unity's renderer visibility messages to optional callbacks, which CNPC points at its
/// own visibility handlers.
/// </summary>
public class OnCamera : MonoBehaviour
{
	public System.Action On_BecameVisible;
	public System.Action On_BecameInvisible;
	
	CActor thisActor;
	
	public void Init(CActor actor)
	{
		thisActor = actor;
	}
	void OnBecameVisible()
	{
		if (On_BecameVisible != null)
		{
			On_BecameVisible();
		}
	}
	
	void OnBecameInvisible()
	{
		if (On_BecameInvisible != null)
		{
			On_BecameInvisible();
		}
	}
}
