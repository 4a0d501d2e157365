/*
 * Fades an actor out by running the alpha of _Color and _RimColor on its Toon-shader materials
 * from 1 to 0 over 0.9 seconds. It then starts the completion coroutine with the actor's boss
 * flag, drops the actor 10 units, and sets those alphas back to 1.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

public class DieEffect : MonoBehaviour
{
	public System.Func<bool, IEnumerator> On_Complete;
	
	SkinnedMeshRenderer[] smr;
	Color[] color;
	Color[] outline;
	CActor thisActor;
	private List<Material> mat = new List<Material>();
	
	public void ToDie(CActor actor,  System.Func<bool, IEnumerator> On_Complete = null)
	{
		thisActor = actor;
		this.On_Complete = On_Complete;  
		// Only materials whose shader name contains "Toon" are faded. Renderer.material returns a
		// per-renderer instance, so other objects sharing the material are unaffected.
		smr = GetComponentsInChildren<SkinnedMeshRenderer>();
		for(int i = 0; i < smr.Length; i++)
		{
				if(smr[i].renderer.material.shader.name.Contains("Toon"))
			mat.Add(smr[i].renderer.material);
		}

		color = new Color[mat.Count];
		outline = new Color[mat.Count];
		StartCoroutine(Disappear(0.0f));
	}

	IEnumerator Disappear(float delay)
	{
		float timer = 0.0f;
		float endTime = 0.9f;
		for(int i = 0; i < mat.Count; i++)
		{
			color[i] = mat[i].GetColor("_Color");
			outline[i] = mat[i].GetColor("_RimColor");
		}
		
		yield return new WaitForSeconds(delay);
		
		while(true)
		{
			timer += Time.deltaTime;
			for(int i = 0; i < mat.Count; i++)
			{
				// Alpha comes from elapsed time alone. For example, at 0.45 seconds the alpha is
				// 0.5, and from 0.9 seconds on it is 0.
				color[i].a = Mathf.Lerp(1.0f, 0.0f, Mathf.Clamp01(timer/endTime));
				outline[i].a = color[i].a;
				mat[i].SetColor("_Color", color[i]);
				mat[i].SetColor("_RimColor", outline[i]);
			}
	
			// With no matching materials the loop ends on its first frame without indexing color.
			if(mat.Count == 0 || color[0].a <= 0)
			{
				if (On_Complete != null)
				{
					// The completion coroutine runs on this component, not on the actor.
					StartCoroutine(On_Complete(thisActor.Status.IsBOSS));
					On_Complete = null;
				}
				Vector3 pos = thisActor.transform.position;
				thisActor.transform.position = new Vector3(pos.x, pos.y - 10, pos.z);
				for(int i = 0; i < mat.Count; i++)
				{
					color[i].a = 1.0f;
					outline[i].a = 1.0f;
					mat[i].SetColor("_Color", color[i]);
					mat[i].SetColor("_RimColor", outline[i]);
				}
					break;
			}
			yield return null;
		}
	}
}
