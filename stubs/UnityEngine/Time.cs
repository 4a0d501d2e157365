// Part of the Unity engine stand-in: Time. EngineLoop advances it with the real clock, frame by frame;
// timeScale scales the game time.
namespace UnityEngine
{
    public static class Time
    {
        internal static float frameDelta, fixedTime;
        internal static bool inFixedUpdate;

        public static float time { get; internal set; }
        public static float deltaTime => inFixedUpdate ? fixedDeltaTime : frameDelta;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup => (float)EngineLoop.clock.Elapsed.TotalSeconds;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => EngineLoop.Frame;

        internal static void Advance(float realDelta)
        {
            unscaledDeltaTime = realDelta;
            unscaledTime += realDelta;
            // Not capped here, whereas Unity clamps the frame's step to Time.maximumDeltaTime.
            frameDelta = realDelta * timeScale;
            time += frameDelta;
        }
        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = frameDelta = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
