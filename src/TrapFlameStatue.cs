/*
 * Burns the player while they stay in the trigger: entering starts a coroutine that deals 5 damage
 * every 0.2 seconds, and exiting stops it. Show turns on the effect and animation, and disabling
 * hides them and flattens the z scale.
 */
using UnityEngine;
using System.Collections;

public class TrapFlameStatue : MonoBehaviour {
	public GameObject m_Effect;
	public float m_StartDelay = 0;
	bool InFlame = false;
	bool start = false;
	float atime = 0;


	void Start()
	{
		if(RandomeTile.ms_isCleard)
		{
			// With m_Effect null, Show and OnDisable leave the effect and animation alone.
			Destroy(m_Effect);
			m_Effect = null;
		}
	}

	void OnDisable()
	{
		if(m_Effect)
		{
			m_Effect.SetActive(false);

			animation.enabled = false;
			transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 0);
		}
	}

	public void Show()
	{
		start = true;

		if(m_Effect)
		{
			m_Effect.SetActive(true);
			animation.enabled = true;
			animation.Play();
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(RandomeTile.ms_isCleard)
			return;

		if(!InFlame && other.gameObject.CompareTag("Player"))
		{			
			TELSAVAN.Log("Enter");
			InFlame = true;
			// Starting the coroutine by name lets StopCoroutine stop it, and InFlame prevents a
			// second copy from starting.
			StartCoroutine("DamageFire");
		}
	}

	void OnTriggerExit(Collider other)
	{
		if(RandomeTile.ms_isCleard)
			return;

		if(InFlame && other.gameObject.CompareTag("Player"))
		{
			InFlame = false;
			StopCoroutine("DamageFire");
		}
	}
	
	IEnumerator DamageFire()
	{
		while(InFlame)
		{
			PlayerHeros.TrapDamage(5f, "FlameStatue");
			yield return new WaitForSeconds(0.2f);
		}
	}
}
