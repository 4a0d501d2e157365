/*
 * Drives a camera that orbits the target's child transform named "cameraTo", placing it from a
 * pitch, a yaw, a distance and a world-space x/z offset. The public view methods write the ideal*
 * values, CalcTransform eases the current values toward them, and ApplyTransform turns the current
 * values into the camera's rotation and position. ResetCamera must run first to bind both
 * transforms; its LookAtPose coroutine then sets isPose, which LateUpdate needs before it moves
 * the camera each frame. LateUpdate does nothing while BattleManager.IsBattle is true. A back-view
 * mode slerps the rotation toward a helper object, and SetBattleEndView runs a scripted pull-in
 * and small turn before a callback.
 */
using UnityEngine;

/// <summary>
/// Plain holder for the same five view quantities the camera eases between; it has no behavior of
/// its own.
/// </summary>
public class ViewInfo
{
	public float distance;
	public float vertical;
	public float horizontal;
	public float relativeVerticalPos;
	public float relativeHorizontalPos;

	public ViewInfo()
	{}
}


public class FollowCamera : MonoBehaviour
{
	private Transform cameraTransform;
	private Transform targetTransform;

	/// <summary>
	/// Target x/z from the previous ApplyFollowMove call; both start at zero, so the first delta is
	/// the target's whole x/z position.
	/// </summary>
	private float prev_x;
	private float prev_z;
	private float dx;
	private float dz;

	/// <summary>
	/// Targets written by the public view methods; the matching private fields below chase them in
	/// CalcTransform.
	/// </summary>
	public float idealDistance;
	public float idealVertical;
	public float idealHorizontal;
	public float idealRelativeVerticalPos;
	public float idealRelativeHorizontalPos;


	private float distance;
	private float vertical;
	private float horizontal;
	private float relativeVerticalPos;
	private float relativeHorizontalPos;
	private float wheel;

	
	/// <summary>
	/// Pitch limits in degrees that ClampAngle applies during zoom and vertical drag.
	/// </summary>
	private float yMin = 13f;
    private float yMax = 25f;

    /// <summary>
    /// Distance limits applied when zooming.
    /// </summary>
    private float dMin = 5f;
    private float dMax = 11f;


    private float xSpeed = 19f;
    private float ySpeed = 19f;
    private float dSpeed = 4f;

    /// <summary>
    /// Read by ApplyTransform's normal mode: true eases toward the ideal values, false snaps to
    /// them.
    /// </summary>
    private bool isSmooth = true;
    private float damping = 4f;


    [HideInInspector]
	public bool verticalLimit = true;

	[HideInInspector]
	public bool isPose;

	[HideInInspector]
	public bool isPause;
	
	/// <summary>
	/// Snapshot taken by SetTargetview, which SceneView and leaving back view restore.
	/// </summary>
	private float _Distance;
	private float _Vertical;
	private float _Horizontal;

	private float hoffset = 1;
	private bool backview;
	private GameObject dummy;

    public Transform CameraTransform
    {
        get { return cameraTransform; }
    }

    void Start() {
	}

    void OnEnable()
    {
        TELSAVAN.Log("FollowCamera OnEnable");
    }

    void OnDisable()
    {
        TELSAVAN.Log("FollowCamera OnDisable");
    }

    public void SetActive(bool active)
    {
        enabled = active;
    }


    /// <summary>
    /// A null argument logs an error and returns before anything is bound, so earlier bindings stay
    /// in place.
    /// </summary>
    public void ResetCamera(Camera camera, Transform target)
    {
        if (camera == null)
        {
            TELSAVAN.LogError("camera is null");
            return;
        }
        if (target == null)
        {
            TELSAVAN.LogError("target is null");
            return;
        }

		cameraTransform = camera.transform;
		targetTransform = target.FindChild("cameraTo").transform;

        StartCoroutine(LookAtPose());
	}


	/// <summary>
	/// Sets a fixed opening view (13 units away, 25° pitch, 180° yaw) with current values equal to
	/// ideal, so the first ApplyTransform places the camera there. It also sets isPause, which
	/// makes RotationMoving return early. ApplyTransform returns true on every call, so the loop
	/// ends on its first pass and isPose is set in the same frame.
	/// </summary>
	System.Collections.IEnumerator LookAtPose() 
	{
        TELSAVAN.Log("@@@@@ follow camera : LookAtPose()");

        isPause = true;
		isPose = false;

		cameraTransform.LookAt (targetTransform);
		idealDistance = 13;
		idealVertical = 25;
		idealHorizontal = 180;
		idealRelativeVerticalPos = -1;
		idealRelativeHorizontalPos = 0;

		distance = idealDistance;
		vertical = idealVertical;
		horizontal = idealHorizontal;
		relativeHorizontalPos = idealRelativeHorizontalPos;
		relativeVerticalPos = idealRelativeVerticalPos;

		while(true)
		{
			bool ideal = ApplyTransform();
			
			if(ideal)
				break;
			
			yield return null;
		}

		isPose = true;
	}


	/// <summary>
	/// LateUpdate runs after the Update of other scripts, so the camera works from the target's
	/// position for this frame.
	/// </summary>
	void LateUpdate () 
	{
        if (BattleManager.IsBattle)
            return;

		if(!cameraTransform || !targetTransform || !isPose)
			return;

		ApplyFollowMove();
		ApplyTransform();
	}

	
	/// <summary>
	/// Wraps one turn back into range, then clamps unless min equals max, which turns clamping off;
	/// e.g. 370 with limits 13..25 becomes 10 and then 13.
	/// </summary>
	private float ClampAngle(float angle, float min, float max)
	{
		if(angle < -360) { angle += 360; }
		if(angle > 360) { angle -= 360; }
		
		if(min != max)
			angle = Mathf.Clamp(angle, min, max);	
		
		return angle;
	}

	private float ClampDistance(float dist, float min, float max)
	{
		if(min != max)
			dist = Mathf.Clamp(dist, min, max);	
		
		return dist;	
	}



	/// <summary>
	/// Aims behind the target's facing (its yaw plus 180), 4 units away at nearly level pitch;
	/// targetTransform is read, so ResetCamera must run first. Clearing isPose stops LateUpdate,
	/// leaving the coroutine alone in control of the camera.
	/// </summary>
	public void SetBattleEndView(System.Action callback)
	{
		RenderSettings.fogEndDistance = 150;

		idealHorizontal = targetTransform.rotation.eulerAngles.y + 180;
		idealDistance = 4;
		idealVertical = 0.58f ;
		idealRelativeHorizontalPos = 0;
		idealRelativeVerticalPos = 0;

		isPose = false;
		isSmooth = true;
		StartCoroutine(CamState_EndView(callback));
	}

	/// <summary>
	/// Eases for about one second of summed frame time, then calls StageWin and turns the yaw 13
	/// degrees further with a lerp factor of deltaTime × damping × 1.5 (0.1 at 60 fps), snapping
	/// once within 1 degree. The callback runs only after that turn ends.
	/// </summary>
	private System.Collections.IEnumerator CamState_EndView(System.Action callback)
	{
		float fTime = 0f;
		while (true)
		{
			fTime += Time.deltaTime;

			if (fTime >= 1f)
			{
				ApplyImmediate();
				break;
			}
			
			ApplyTransform();
			yield return null;
		}

		PlayerHeros.Player.StageWin();


		float xRot = cameraTransform.rotation.eulerAngles.x;

		

		float CurY = cameraTransform.rotation.eulerAngles.y;
		float TargetY = CurY + 13;

		while (true)
		{
			CurY = Mathf.Lerp(CurY, TargetY, Time.deltaTime * damping * 1.5f);
			cameraTransform.rotation = Quaternion.Euler (xRot, CurY, 0);

			if (Mathf.Abs(CurY - TargetY) <= 1f)
			{
				cameraTransform.rotation = Quaternion.Euler (xRot, TargetY, 0);
				break;
			}

			yield return null;
		}

		if (callback != null)
		{
			callback();
		}
	}


	/// <summary>
	/// Lerp with t = deltaTime × damping closes a fixed share of each gap per frame: at 60 fps and
	/// damping 4, t ≈ 0.067, so a distance of 13 aiming at 4 becomes about 12.4. Yaw is lerped as a
	/// plain number, so 350 heading to 10 sweeps through 180 instead of taking the short way.
	/// </summary>
	private void CalcTransform(bool smooth)
	{
		if(smooth) 
		{
			distance = Mathf.Lerp(distance, idealDistance, Time.deltaTime * damping);
			vertical = Mathf.Lerp(vertical, idealVertical, Time.deltaTime * damping);
			horizontal = Mathf.Lerp(horizontal, idealHorizontal, Time.deltaTime * damping);
			relativeVerticalPos = Mathf.Lerp(relativeVerticalPos, idealRelativeVerticalPos, Time.deltaTime * damping);
			relativeHorizontalPos = Mathf.Lerp(relativeHorizontalPos, idealRelativeHorizontalPos, Time.deltaTime * damping);	
		} 
		else 
		{
			distance = idealDistance;
			vertical = idealVertical;
			horizontal  = idealHorizontal;
			relativeVerticalPos = idealRelativeVerticalPos;
			relativeHorizontalPos = idealRelativeHorizontalPos;
		}
	}

	
	/// <summary>
	/// Normal mode rotates by pitch and yaw, steps back by distance along the view axis from the
	/// target, then shifts by the relative offset on world x and z.
	/// </summary>
	private bool ApplyTransform()
	{
		if(!backview){
			CalcTransform(isSmooth);
			cameraTransform.rotation =  Quaternion.Euler(vertical, horizontal, 0); 
			cameraTransform.position =  cameraTransform.rotation * new Vector3(0, 0, -distance) + targetTransform.position;
			cameraTransform.position += new Vector3(relativeHorizontalPos,0,relativeVerticalPos);
		
		} else {
			// Back view always eases the scalar values, whatever isSmooth says, and slerps the
			// rotation toward the helper's forward at 0.3 of the base rate when more than 90° away
			// and 0.5 otherwise.
			CalcTransform(true);
			
			Quaternion _quat = Quaternion.LookRotation(dummy.transform.forward,Vector3.up);
			float _checkAngle = Quaternion.Angle(cameraTransform.rotation, _quat);
			
			if(_checkAngle>90)  {
				hoffset = 0.3f;
			}else{
				hoffset = 0.5f;
			}
			
			cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, _quat,(Time.deltaTime * damping) * hoffset);
			
			
			cameraTransform.position =  cameraTransform.rotation * new Vector3(0, 0, -distance) + targetTransform.position;
			cameraTransform.position += new Vector3(relativeHorizontalPos,0,relativeVerticalPos);	
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Moves the camera by the target's x/z change since the last call and leaves its height alone.
	/// </summary>
	private void ApplyFollowMove()
	{
		dx = targetTransform.position.x - prev_x;
		dz = targetTransform.position.z - prev_z;
		
		cameraTransform.position = new Vector3(cameraTransform.position.x+dx, cameraTransform.position.y, cameraTransform.position.z + dz);
		
		prev_x = targetTransform.position.x;
		prev_z = targetTransform.position.z;
	}
	
	
	/// <summary>
	/// Copies the ideal values into the current ones without touching the transform; the next
	/// ApplyTransform shows them.
	/// </summary>
	public void ApplyImmediate()
	{
		distance = idealDistance;
		vertical = idealVertical;
		horizontal  = idealHorizontal;
		relativeVerticalPos = idealRelativeVerticalPos;
		relativeHorizontalPos = idealRelativeHorizontalPos;
	}


	/// <summary>
	/// Positive input raises distance and pitch together; e.g. dd 0.5 from 13 and 25 gives 15,
	/// clamped to 11, and 34.5, clamped to 25. Zero input is ignored.
	/// </summary>
	public void ZoomInOut(float dd)
	{
		if (dd != 0)
		{
            wheel = dd;

			idealDistance += wheel * dSpeed;
			idealDistance = ClampDistance (idealDistance, dMin, dMax);
			
			idealVertical += wheel * ySpeed;
			idealVertical = ClampAngle (idealVertical, yMin, yMax);
		}
	}


	/// <summary>
	/// The flag is stored before the null check, so it takes effect even when no camera is bound
	/// yet; the helper object is created once and kept under the camera's parent.
	/// </summary>
	public void BackView(bool _backview)
	{
		backview = _backview;
		
		if ( cameraTransform == null )
		{
			return;
		}

		if (dummy == null)
		{
			dummy = new GameObject("dummy");
			dummy.transform.parent = cameraTransform.parent;
		}
		
		
		if (backview)
		{
			
			idealHorizontal = targetTransform.rotation.eulerAngles.y ;
			horizontal = idealHorizontal;
				
			dummy.transform.rotation = cameraTransform.rotation;
			// The helper ends with the current pitch and the target's yaw, and back-view frames
			// slerp toward its forward.
			dummy.transform.rotation = Quaternion.Euler(vertical, horizontal, 0);
		} 
		else 
		{
			// Returns yaw to the value saved by SetTargetview, which ApplyTransform then eases
			// toward.
			idealHorizontal = _Horizontal;
		}
	}


	/// <summary>
	/// Restores distance, pitch and yaw from the SetTargetview snapshot, but not the relative
	/// offsets, then applies the view once.
	/// </summary>
	public void SceneView()
	{
		distance = _Distance;
		vertical = _Vertical;
		horizontal = _Horizontal;

		ApplyTransform();
	}


	/// <summary>
	/// Horizontal drag changes yaw scaled by frame time; vertical drag changes pitch only when
	/// verticalLimit is false, clamped to 13..25.
	/// </summary>
	public void RotationMoving(Vector2 deltaPosition)
	{
        if (isPause)
            return;

		idealHorizontal += deltaPosition.x * Time.deltaTime * xSpeed;

		if(!verticalLimit)
		{
			idealVertical -= deltaPosition.y * Time.deltaTime * ySpeed;
			idealVertical = ClampAngle (idealVertical, yMin, yMax);
		}
	}



	/// <summary>
	/// Sets the ideal and current values alike, saves the snapshot and places the camera at once,
	/// so nothing eases; cameraTransform must already be bound by ResetCamera.
	/// </summary>
	public void SetTargetview(SceneSetting setting)
	{               
		idealDistance = setting.GetDistance();
		idealVertical = setting.GetVertical() ;
		idealHorizontal = setting.GetHorizontal() ;
		idealRelativeHorizontalPos = setting.GetRelativeHorizontalPos();
		idealRelativeVerticalPos = setting.GetRelativeVerticalPos() ; 
		   
		distance = idealDistance;
		vertical = idealVertical;
		horizontal  = idealHorizontal;
		relativeHorizontalPos = idealRelativeHorizontalPos;
		relativeVerticalPos = idealRelativeVerticalPos;
		
		_Distance = distance;
		_Vertical = vertical;
		_Horizontal = horizontal;

		cameraTransform.rotation =  Quaternion.Euler(vertical, horizontal, 0); 
		cameraTransform.position =  cameraTransform.rotation * new Vector3(0, 0, -distance) + targetTransform.position;
		cameraTransform.position += new Vector3(relativeHorizontalPos,0,relativeVerticalPos);
	}
}
