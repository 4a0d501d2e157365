/*
 * Connects a moving platform's sensor to its MoveLandTrigger. The player entering marks the
 * platform occupied. Docking with an object named sensor then sends an aboard player toward
 * exitPoint or into automatic movement.
 */
using UnityEngine;

public class MoveLandSensor : MonoBehaviour {
	public MoveLandTrigger m_MoveObject;
			
	void OnCollisionEnter(Collision col)
	{
		if(col.gameObject.name == "sensor")
		{
			m_MoveObject.DockingLand(this.collider, col.collider);
			
			if(m_MoveObject.CharacterIsIn)
			{
				if(DungeonPanel.IsBossAutoMove)
				{
					PlayerHeros.Player.AutoMoveInField();		
				} 
				else
				{
					PlayerHeros.Player.MoveToTarget( transform.Find("exitPoint").position );
				}
			}
		}
	}
				
	void OnTriggerEnter( Collider other )
	{
		if(other.gameObject.name == "Player")
		{
			if(!m_MoveObject.CharacterIsIn)
			{
				m_MoveObject.EnterPlayer();
			}
		}				
	}
}
