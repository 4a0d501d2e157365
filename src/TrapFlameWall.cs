using UnityEngine;
using System.Collections;

/// <summary>
/// Floor trap that burns the player every 0.2 seconds while they stand in its trigger; it does
/// nothing once the room is cleared.
/// </summary>
public class TrapFlameWall : MonoBehaviour
{
	private bool InFlame = false;
	// Use this for initialization
	void Start()
	{
		if(RandomeTile.ms_isCleard)
			Destroy (gameObject);
	}

	void OnTriggerEnter(Collider other)
	{
		if(RandomeTile.ms_isCleard)
			return;
		
		if(InFlame == false && other.gameObject.CompareTag("Player"))
		{
			InFlame = true;
			// InFlame is set first because the coroutine loops only while it is true.
			StartCoroutine ("DamageFire");
		}
	}

	void OnTriggerExit(Collider other)
	{
		if(RandomeTile.ms_isCleard)
			return;
		
		if(InFlame == true && other.gameObject.CompareTag("Player"))
		{
			InFlame = false;	
			// The coroutine was started by name, so this string form stops the running loop
			// at once rather than on its next wake.
			StopCoroutine("DamageFire");
		}
	}

	IEnumerator DamageFire()
	{
		// Ticks 5 damage every 0.2 seconds, about 25 per second of contact.
		while(InFlame)
		{
			PlayerHeros.TrapDamage(5.0f,"FlameWall");
			yield return new WaitForSeconds(0.2f);
		}
	}
}
