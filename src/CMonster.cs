/*
 * Runs a wandering field monster as a chain of coroutine states. The monster picks a random point
 * near spawnPosition, walks there, idles for 2 to 4 seconds and repeats, and while walking or
 * idling it checks every unpaused frame whether the player is within detection range. When it
 * spots the player, a boss with a pcamera plays a camera intro; any other monster shows a caution
 * mark and runs at the player until the battle-ready call accepts it. States hand off by assigning
 * executeState, and each loop exits once executeState no longer refers to itself. While IsPause
 * holds, the loops stop counting and the animation is frozen.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

public class CMonster : CActor
{
	// 찾았습니다.
	protected GameObject findMark = null;
	private Camera mainCamera;
	
	/// <summary>
	/// Set by State_MoveTargeting and read by State_StrollMove as the point to walk to.
	/// </summary>
	protected Vector3 moveTargetPos = Vector3.zero;
	/// <summary>
	/// Set when an enemy touches a wall or trigger layer and cleared on any collision exit. While
	/// it is set, the next target is spawnPosition itself instead of a random offset around it.
	/// </summary>
	protected bool isCollision = false;
	/// <summary>
	/// Detection needs both a height gap under findHeight and a 3D distance under findRange. For
	/// example, a player 1.0 above and 4.0 away is found, but one 1.3 above is never found,
	/// whatever the distance.
	/// </summary>
	protected float findHeight = 1.2f;
	protected float findRange = 4.2f;
	
	protected override void Awake()
	{
		base.Awake();
		gameObject.tag = "Monster";
		gameObject.layer = LayerMask.NameToLayer("Character");
		InitRenderObject();
		
		// The body stays non-kinematic but is frozen on every axis, so physics cannot move or turn
		// it. The states move it by writing the transform directly.
		if (rigidbody)
		{
			rigidbody.useGravity = false;
			rigidbody.isKinematic = false;
			rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ |
				RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
		}
		
		// The text before the first underscore selects the animation set, so "Wolf_03" gives
		// "Wolf". A name without an underscore is used whole, and Split always returns at least
		// one element.
		string[] split = gameObject.name.Split(new char[]{'_'});
		
		this.SetAnimationClips("Monster", split[0]);	
	}
	
	/// <summary>
	/// 서서 이동하면서 찾는다.
	/// </summary>
	public void StrollAndFind()
	{
		// 새로 등장하는 몬스터
		this.executeState = State_MoveTargeting;
	}
	
	void OnCollisionEnter(Collision other)
	{
		if (Status == null)
		{
			return;
		}
		
		// Only enemy-side monsters react. A layer whose name contains "Wall" or "Trigger" forces a
		// fresh target, which isCollision turns into the spawn point.
		if (Status.IFF == IFFType.Enemy)
		{
			string layerName = LayerMask.LayerToName(other.gameObject.layer);
			if (layerName.Contains("Wall") || layerName.Contains("Trigger"))
			{
				isCollision = true;
				this.executeState = State_MoveTargeting;
			}
		}
	}
	
	public void TutoVictory()
	{
		executeState = State_TotuVictory;
	}
	
	void OnCollisionExit(Collision collision)
	{
		// Cleared on leaving any collision, not only walls.
		isCollision = false;	
	}


	/// <summary>
	/// Undoes the camera swap made by Stat_Boss_Camera: the boss camera is disabled and the main
	/// camera object is reactivated.
	/// </summary>
	public void ResetPcam()
	{
		Camera bossCam = pcamera.GetComponent<Camera>();
		bossCam.enabled = false;
		PlayerControlManager.MainCamera.SetActive(true);
	}

	/// <summary>
	/// Returns true only when it has replaced executeState, so the calling state loops break at
	/// once. A boss with a pcamera goes to the intro without a caution mark. Any other monster
	/// creates the caution mark at its head dummy and parents it to itself so it follows the
	/// monster; State_FindAttack destroys it later.
	/// </summary>
	bool FindAndAttack()
	{
		if (Mathf.Abs(PlayerHeros.Player.CurPosition.y - transform.position.y) < findHeight)
		{
			float dist = Vector3.Distance(PlayerHeros.Player.CurPosition, transform.position);
			if (dist < findRange)
			{
				if (Status.IsBOSS && pcamera != null)
				{
					executeState = Stat_Boss_Camera;
					return true;
				}
				
				Transform findDummy = dummys.GetDummy("head");
				
				findMark = ResourceDB.GetInstance("Caution");
				findMark.transform.position = new Vector3(findDummy.position.x, findDummy.position.y, findDummy.position.z);
				findMark.transform.parent = this.transform;
				executeState = State_FindAttack;
				
				// 플레이어를 찾을 때 음향 
				AudioLive.PlayClip("UI_Find", true);
				return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Pauses player control, hides the player and the UI, and renders through the boss camera. It
	/// plays the camera's first clip to its end, plays casting_01 until its end event, then runs
	/// the game nearly frozen for a short span before restoring the player and starting battle
	/// readiness. Control resumes only after some other code replaces this state.
	/// </summary>
	protected IEnumerator Stat_Boss_Camera()
	{
		AudioLive.PlayBgMusic("bgm_BossPlay", 0, 0);
		
		PlayerHeros.Player.FieldStand();
		PlayerControlManager.Pause();
		
		transform.LookAt(PlayerHeros.Player.transform.position);
		PlayerControlManager.MainCamera.SetActive(false);
		PlayerHeros.Player.SetActive(false);
		DungeonScene.ms_Instance.ShowUI(false);
		
		Camera bossCam = pcamera.GetComponent<Camera>();
		bossCam.enabled = true;
		bossCam.clearFlags = CameraClearFlags.Color;
		// The culling mask is the OR of the Character, Default and Water layer bits, so only those
		// layers show in the intro.
		bossCam.cullingMask = (1 << LayerMask.NameToLayer("Character")) | (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Water"));
		AutoResolution.SetResolution(bossCam);
		
		// The fog distance is saved here and restored once the slow-motion step ends.
		float prevFog = RenderSettings.fogEndDistance;
		bossCam.farClipPlane = 300f;
		RenderSettings.fogEndDistance = 60f;
		
		Animation anim = pcamera.GetComponent<Animation>();
		
		BossEffect eff = BossEffect.Create(Status.NAME);
		
		float len = 0f;
		// The loop breaks after its first item, so only the first clip of the Animation component
		// plays. If there are no clips, len stays 0 and the wait below ends on its first frame.
		foreach (AnimationState bossState in anim) 
		{
			AnimationClip clip = anim.GetClip(bossState.name);
			anim.Play(bossState.name);
			len = clip.length;
			break;
		}
		
		float time = 0f;
		while (true)
		{
			time += Time.deltaTime;
			if (time >= len)
			{
				anim.Stop();
				break;
			}
			
			yield return null;
		}
		
		string ani = "casting_01";
		AnimationPlay(ani, string.Empty, 0.2f);
		while (true)
		{
			// endAniEvent must equal the clip name, so the loop waits for the end event of
			// casting_01.
			if (endAniEvent == ani)
			{
				//회전 멈추게 시간 감속
				Time.timeScale = 0.01f;
				break;
			}
			
			yield return null;
		}
		
		time = 0;
		while (true)
		{
			// fixedDeltaTime is a setting that Time.timeScale does not scale, so this counter
			// keeps advancing per frame while time runs at 0.01. Time.deltaTime would be scaled by
			// 0.01, so the 0.7 threshold would take 100 times as many frames.
			time += Time.fixedDeltaTime;
			if(time >= .7f)
			{
				Time.timeScale = 1.0f;
				PlayerHeros.Player.SetActive(true);
				PlayerHeros.Player.OnBattleReady_t(this);	
				break;
			}

			yield return null;
		}
		
		RenderSettings.fogEndDistance = prevFog;
		
		while (true)
		{
			// Player control stays paused until another state takes over from this one.
			if (executeState != Stat_Boss_Camera)
			{
				PlayerControlManager.Resume();
				break;
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Idles for 2 to 4 seconds and then asks for a new walk target. Detection is checked every
	/// unpaused frame, so the player can interrupt the idle.
	/// </summary>
	protected IEnumerator State_StrollIdle()
	{
		AnimationPlay("idle_01", string.Empty, 0.2f);
		
		float idleTime = Utils.RandomRange(2, 4);
		
		float time = 0f;
		while (true)
		{
			// The coroutine yields before disabling the animation, and time does not accumulate
			// while paused, so the idle resumes where it stopped.
			if(IsPause())
			{
				yield return null;
				if(animation.enabled)
				{
					animation.enabled = false;
				}
				continue;
			}
			
			if(animation.enabled == false)
			{
				animation.enabled = true;
			}

			if (executeState != State_StrollIdle)
				break;
			
			if (FindAndAttack())
				break;
			
			time += Time.fixedDeltaTime;
			if (idleTime <= time)
			{
				executeState = State_MoveTargeting;
				break;
			}
			
			yield return null;
		}
	}

	
	protected IEnumerator State_TotuVictory()
	{
		AnimationPlay("idle_02", string.Empty, 0.2f);
		
		while (true)
		{
			if (executeState != State_TotuVictory)
				break;
			
			if (endAniEvent == "idle_02")
			{
				endAniEvent = string.Empty;
				executeState = State_BattleStand;
				break;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Chooses the next walk target. Example: spawn (10,0,5) with random offsets 2 and -1 gives the
	/// target (12,0,4); y is always the spawn height.
	/// </summary>
	protected IEnumerator State_MoveTargeting()
	{
		AnimationPlay("idle_01", string.Empty, 0.2f);
		
		if (isCollision)
		{
			moveTargetPos = spawnPosition;
		}
		else
		{
			moveTargetPos = new Vector3(Utils.RandomRange(-3.0f, 3.0f), 0, Utils.RandomRange(-3.0f, 3.0f));
			moveTargetPos = spawnPosition + moveTargetPos;
		}
		
		// Waits one frame before handing over to the walking state.
		yield return null;
		
		executeState = State_StrollMove;
	}
	
	protected IEnumerator State_StrollMove()
	{
		AnimationPlay("walk_01", string.Empty, 0.2f);
		
		// The monster counts as arrived within 0.1 units. At 0.8 units per second, a 3-unit walk
		// takes about 3.75 seconds while the body turns toward the target.
		float keepDistance = 0.1f;
		while (true)
		{
			if(IsPause())
			{
				yield return null;
				if(animation.enabled)
				{
					animation.enabled = false;
				}
				continue;
			}
			
			if(animation.enabled == false)
			{
				animation.enabled = true;
			}

			if (executeState != State_StrollMove)
				break;
			
			if (FindAndAttack())
				break;
			
			if(Vector3.Distance(transform.position, moveTargetPos) > keepDistance)
			{
				Vector3 targetDir = moveTargetPos - transform.position;
				targetDir = targetDir.normalized;
				
				// The distance check above keeps this direction from being zero.
				Quaternion targetRotation = Quaternion.LookRotation(moveTargetPos - transform.position, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 3.5f);
				transform.position = Vector3.MoveTowards(transform.position, moveTargetPos, 0.8f * Time.deltaTime);
			}
			else
			{
				executeState = State_StrollIdle;
				break;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Runs at 6.5 units per second until within 1.5 units of the player. From there it calls
	/// OnBattleReady_t every unpaused frame until that call returns true, then removes the caution
	/// mark and stands idle.
	/// </summary>
	protected IEnumerator State_FindAttack()
	{
		AnimationPlay("run_01", string.Empty, 0.2f);
		
		float keepDistance = 1.5f;
		while (true)
		{
			if(IsPause())
			{
				yield return null;
				if(animation.enabled)
				{
					animation.enabled = false;
				}
				continue;
			}
			
			if(animation.enabled == false)
			{
				animation.enabled = true;
			}

			if (executeState != State_FindAttack)
				break;
			
			Vector3 targetPosition = PlayerHeros.Player.CurPosition;
			if(Vector3.Distance(transform.position, targetPosition) > keepDistance)
			{
				Vector3 targetDir = targetPosition - transform.position;
				targetDir = targetDir.normalized;
				Quaternion targetRotation = Quaternion.LookRotation(targetDir, Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.fixedDeltaTime * 8.0f);
				transform.position = Vector3.MoveTowards(transform.position, targetPosition, 6.5f * Time.deltaTime);
			}
			else
			{
				// 플레이어에게 공격
				if(PlayerHeros.Player.OnBattleReady_t(this))
				{
					Destroy(findMark);
					executeState = State_StandIdle;
					break;
				}
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Chat counts as a pause only in scenes whose name does not contain "Dungeon". Trigger
	/// actions, hit waits, the options panel, battles and battle readiness pause every scene.
	/// </summary>
	private bool IsPause()
	{
		bool talk = ChatObject.IsChatting;
		if (Application.loadedLevelName.Contains("Dungeon"))
		{
			talk = false;
		}
		
		if (PlayerControlManager.IsTriggerAction || PlayerHeros.Player.IsWaitHitObject || talk
		|| DungeonPanel.IsOption || BattleManager.IsBattle || PlayerHeros.Player.IsBattleReady)
		{
			return true;
		}
		else
			return false;
	}
	
	private void LateUpdate()
	{
		// In dungeon scenes outside battle, the nickname shows only while the monster is in front
		// of the main camera, which is when the viewport z is positive. The camera is looked up
		// once and cached.
		if (Application.loadedLevelName.Contains("Dungeon") && BattleManager.IsBattle == false)
		{
			if (mainCamera == null)
			{
				GameObject obj = PlayerControlManager.MainCamera;
				mainCamera = obj.GetComponent<Camera>();
			}
			
			if (mainCamera.WorldToViewportPoint(transform.position).z > 0)
			{
				ShowNickname(true);
			}
			else
			{
				ShowNickname(false);
			}
		}
	}
}
