/*
 * On the first contact with a Player-tagged collider, deals 10 damage, disables its own collider
 * so it triggers once, and plays the animation.
 */
using UnityEngine;

public class TrapBamboo : MonoBehaviour {
	public GameObject m_Trigger;	
	
	void Start()
	{
		if(RandomeTile.ms_isCleard)
		{
			m_Trigger.animation.Stop();
		}
	}
	
	void OnTriggerEnter (Collider other) {
		if(RandomeTile.ms_isCleard)
			return;
				
		if(other.gameObject.CompareTag("Player"))
		{
			PlayerHeros.TrapDamage(10f, "Bamboo");
			this.collider.enabled = false;
			m_Trigger.animation.Play();
		}
	}
}
