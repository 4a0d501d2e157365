/*
 * Each LateUpdate, places this object under the bone's x and z at the owner's height. During a
 * battle, once the dead owner drops below the position saved by BattlePosY, it takes the owner's
 * exact position.
 */
using UnityEngine;

public class Footstepfix : MonoBehaviour
{
	private CActor owner;
	private Transform bip;
	private Transform dummy;
	private Vector3 opos;
	private float y = 0f;
	
	public void Init(CActor actor, Transform _bip)
	{
		owner = actor;
		bip = _bip;
	}
	
	public void BattlePosY(Vector3 pos)
	{
		y = pos.y;
		opos = owner.transform.position;
	}
	
	void LateUpdate()
	{
		if (bip == null)
			return;
		
		Vector3 ownerPos = owner.transform.position;
		Vector3 thisPos = bip.position;
		if(BattleManager.IsBattle && owner.Status.IsDie && ownerPos.y < opos.y)
		{
			transform.position = ownerPos;
			return;
		}
		transform.position = new Vector3(thisPos.x, ownerPos.y, thisPos.z);
	}
}
