/*
 * Tornado trap that wanders within ±m_RangeX and ±m_RangeZ around its start point and damages the
 * player while within 2 units. Move and State_StrollIdle call each other in turn: walk to a random
 * point, idle a random time, then choose a new point.
 */
using UnityEngine;
using System.Collections;

public class TrapTornado : MonoBehaviour 
{
	private Vector3 m_InitPos;
	public float m_RangeX = 3;
	public float m_RangeZ = 3;
	public float m_MoveSpeed = 1.0f;	

	void Awake()
	{
		m_InitPos = transform.position;
	}

	// Use this for initialization
	void Start () 
	{
		// Takes the start position again, because placement between Awake and Start would change
		// the wander centre.
		m_InitPos = transform.position;
		if(RandomeTile.ms_isCleard)
			Destroy (gameObject);
	}

	void OnEnable()
	{
		// Starts a new wander loop each time the object is enabled.
		StartCoroutine(Move());
	}
	
	// Update is called once per frame
	float	m_LastDamageTime = 0;
	void Update () 
	{
		if(PlayerHeros.Player == null)
			return;

		float distance = Vector3.Distance(PlayerHeros.Player.CurPosition, transform.position);
		if(distance <= 2)
		{
			// Uses real time, so the 0.2 s limit ignores timeScale; for example, after a hit at
			// 10.0 the next one can land at 10.2 or later. A value of zero means the player has
			// not been hit yet.
			if(m_LastDamageTime == 0 || (Time.realtimeSinceStartup-m_LastDamageTime >= 0.2f))
			{
				m_LastDamageTime = Time.realtimeSinceStartup;
				PlayerHeros.TrapDamage(5.0f, "Tornado");
			}
		}		
	}
	
	IEnumerator Move()
	{
		// Offset on the ground plane with y fixed at 0; with a range of 3, x and z each fall
		// between -3 and 3 of the start.
		Vector3 moveTargetPos = new Vector3(Utils.RandomRange(-m_RangeX, m_RangeX), 0,  Utils.RandomRange(-m_RangeZ, m_RangeZ));
		moveTargetPos = m_InitPos + moveTargetPos;
		
		while (true) 
		{
			if(Vector3.Distance(transform.position, moveTargetPos) > 0.1f)
			{
				Vector3 targetDir = moveTargetPos - transform.position;
				targetDir = targetDir.normalized;
				// Determine the target rotation.  This is the rotation if the transform looks at the target point.
				Quaternion targetRotation = Quaternion.LookRotation(moveTargetPos - transform.position, Vector3.up);
				// Smoothly rotate towards the target point.
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 3.5f);
				transform.position = Vector3.MoveTowards(transform.position, moveTargetPos, m_MoveSpeed * Time.deltaTime);
			}
			else
			// if moving is done break loop
			{
				StartCoroutine(State_StrollIdle());
				break;
			}
			yield return null;
		}
	}
			
	IEnumerator State_StrollIdle()
	{
		// Idle length in seconds, counted in scaled time.
		float tt = (Utils.RandomRange(2, 4));
		float dt = 0;
		while (true)
		{
			dt += Time.deltaTime;
			if (tt <= dt)
			{
				StartCoroutine(Move());
				break;
			}
			yield return null;
		}

	}
	
}
