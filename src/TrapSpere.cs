/*
 * Spear trap: from 5 s after start, and then every m_WaitTime seconds, it replays the trigger
 * object's animation. A Player-tagged collider entering the trigger takes 20 damage. The trap
 * stops once the tile is cleared.
 */
using UnityEngine;

public class TrapSpere : MonoBehaviour 
{
	public GameObject m_TriggerObject = null; 
	public float m_WaitTime = 2.0f;

	void Start()
	{
		if(RandomeTile.ms_isCleard)
			return;
		
		Invoke("Show", 5.0f);
	}

	void Show()
	{
		if(RandomeTile.ms_isCleard)
			return;
		
		m_TriggerObject.animation.Stop();
		m_TriggerObject.animation.Play();
		Invoke ("Show", m_WaitTime);
	}

	void OnTriggerEnter(Collider other)
	{
		if(RandomeTile.ms_isCleard)
			return;
		
		if(other.gameObject.CompareTag("Player"))
		{
			PlayerHeros.TrapDamage(20.0f,"Spere");
		}
	}

	void OnTriggerExit(Collider other)
	{
	}
}
