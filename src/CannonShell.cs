/*
 * Moves a shell in a straight line at 10 units per second and removes it after 20 units of travel.
 * When it comes within 0.7 units of the player on the horizontal plane, it explodes and deals 25
 * trap damage, unless the player is unbeatable.
 */
using UnityEngine;

public class CannonShell : MonoBehaviour {
	Vector3 InitPosition;
	Vector3 dir;

	public void Init(Transform from)
	{
		dir = from.forward.normalized;
		
		transform.position = InitPosition = from.position;
	}

	void Update () {
		Vector3 mov = dir * Time.deltaTime * 10f;
		transform.position += mov;

		if(Vector3.Distance(transform.position, InitPosition) >= 20f)
		{
			Destroy(gameObject);
			return;
		}

		// Heights are zeroed so a shell at any altitude still hits the player.
		Vector3 pos = transform.position;
		pos.y = 0f;
		Vector3 playerPos = PlayerHeros.Player.CurPosition;
		playerPos.y = 0f;

		if(Vector3.Distance(pos, playerPos) <= 0.7f)
		{
			// An unbeatable player lets the shell fly through, and only the range check removes
			// it.
			if(!PlayerHeros.unbeatable)
			{
				Destroy(gameObject);

				GameObject go = ResourceDB.GetInstance("explosion 12_1");
				if(go != null)
				{
					go.transform.position = PlayerHeros.Player.CurPosition;
					go.AddComponent<DelayDestroy>().delayTime = 2.0f;
				}

				if(!DungeonPanel.IsBossAutoMove)
				{				
					PlayerHeros.Player.ScenarioAnimation("damage_01");
				}

				PlayerHeros.TrapDamage(25f, "Cannon");
			}
		}
	}
}
