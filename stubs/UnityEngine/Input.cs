// Part of the Unity engine stand-in: input. Plain: there is no keyboard, mouse or touch, so no key or
// button is ever down, the mouse stays at the origin and there are no touches.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32, E = 101, P = 112, X = 120, Z = 122,
        KeypadMinus = 269, KeypadPlus = 270, LeftControl = 306
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }

    // It keeps the text it was opened with until the host types on the last one opened (EngineLoop.TypeOnKeyboard).
    public class TouchScreenKeyboard
    {
        public string text;
        public bool done, active = true;
        internal static TouchScreenKeyboard last;
        public static TouchScreenKeyboard Open(string text) => last = new TouchScreenKeyboard { text = text };
    }
}
