// Stands in for the EasyTouch add-on (EasyTouch, EasyJoystick, Gesture, MovingJoystick): the events
// and settings src/ uses. There is no touch input here, so nothing raises the events.
using UnityEngine;
#pragma warning disable CS0067 // nothing raises the events: there is no touch input

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaPinch;
}

public class MovingJoystick
{
	public string joystickName;
	public Vector2 joystickAxis;
}

public class EasyTouch : MonoBehaviour
{
	public delegate void SimpleTapHandler(Gesture gesture);
	public delegate void DoubleTapHandler(Gesture gesture);
	public delegate void LongTapStartHandler(Gesture gesture);
	public delegate void LongTapHandler(Gesture gesture);
	public delegate void LongTapEndHandler(Gesture gesture);
	public delegate void SwipeStartHandler(Gesture gesture);
	public delegate void SwipeHandler(Gesture gesture);
	public delegate void SwipeEndHandler(Gesture gesture);
	public delegate void TouchStart2FingersHandler(Gesture gesture);
	public delegate void Cancel2FingersHandler(Gesture gesture);
	public delegate void PinchInHandler(Gesture gesture);
	public delegate void PinchOutHandler(Gesture gesture);
	public delegate void PinchEndHandler(Gesture gesture);

	public static event SimpleTapHandler On_SimpleTap;
	public static event DoubleTapHandler On_DoubleTap;
	public static event LongTapStartHandler On_LongTapStart;
	public static event LongTapHandler On_LongTap;
	public static event LongTapEndHandler On_LongTapEnd;
	public static event SwipeStartHandler On_SwipeStart;
	public static event SwipeHandler On_Swipe;
	public static event SwipeEndHandler On_SwipeEnd;
	public static event TouchStart2FingersHandler On_TouchStart2Fingers;
	public static event Cancel2FingersHandler On_Cancel2Fingers;
	public static event PinchInHandler On_PinchIn;
	public static event PinchOutHandler On_PinchOut;
	public static event PinchEndHandler On_PinchEnd;

	/// <summary>
	/// The two flags are only stored and nothing here reads them, whereas in EasyTouch these
	/// setters switch pinch and twist recognition on or off for the running gesture detector.
	/// </summary>
	static bool enablePinch = true, enableTwist = true;
	public static void SetEnablePinch(bool enable) { enablePinch = enable; }
	public static void SetEnableTwist(bool enable) { enableTwist = enable; }
}

public class EasyJoystick : MonoBehaviour
{
	public delegate void JoystickMoveStartHandler(MovingJoystick move);
	public delegate void JoystickMoveHandler(MovingJoystick move);
	public delegate void JoystickMoveEndHandler(MovingJoystick move);
	public delegate void JoystickTouchStartHandler(MovingJoystick move);
	public delegate void JoystickTapHandler(MovingJoystick move);
	public delegate void JoystickDoubleTapHandler(MovingJoystick move);
	public delegate void JoystickTouchUpHandler(MovingJoystick move);

	public static event JoystickMoveStartHandler On_JoystickMoveStart;
	public static event JoystickMoveHandler On_JoystickMove;
	public static event JoystickMoveEndHandler On_JoystickMoveEnd;
	public static event JoystickTouchStartHandler On_JoystickTouchStart;
	public static event JoystickTapHandler On_JoystickTap;
	public static event JoystickDoubleTapHandler On_JoystickDoubleTap;
	public static event JoystickTouchUpHandler On_JoystickTouchUp;

	public Vector2 JoystickPositionOffset;
	// src/ reads and sets it under both spellings.
	public bool visible = true;
	public bool Visible { get { return visible; } set { visible = value; } }
}
