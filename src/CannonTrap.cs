/*
 * Runs a repeating fire cycle. It starts 0.2 seconds after Start and then repeats every m_WaitTime
 * seconds, playing a muzzle effect and animation. Another 0.2 seconds later it spawns a shell
 * aimed along fire_dummy's forward direction.
 */
using UnityEngine;

public class CannonTrap : MonoBehaviour {
	public GameObject m_Shell;	
	Transform m_FirePosition;

	public float m_WaitTime = 5.0f;
	
	void Start()
	{
		if(RandomeTile.ms_isCleard)
			return;
		
		m_FirePosition = gameObject.transform.Find("fire_dummy");

		Invoke("Fire", 0.2f);
	}
	
	void Fire()
	{
		if(gameObject.activeInHierarchy && (PlayerHeros.Player != null))
		{
			GameObject go = ResourceDB.GetInstance("Cannon_Shot");
			if(go != null)
			{
				go.transform.parent = m_FirePosition;
				go.transform.position = m_FirePosition.position;
				go.AddComponent<DelayDestroy>().delayTime = 2.0f;
			}
			
			animation.Stop();
			animation.Play();
			
			Invoke("FireShell", 0.2f);
		}
		
		// This is rescheduled even when the trap is inactive or has no player, so the cycle keeps
		// polling.
		Invoke("Fire", m_WaitTime);
	}
	
	void FireShell()
	{
		GameObject go = (GameObject)Instantiate(m_Shell);
		CannonShell cs = go.AddComponent<CannonShell>();
		AssetBundleManager.RefreshShader(go);
		cs.Init( transform.Find("fire_dummy") );
	}
}
