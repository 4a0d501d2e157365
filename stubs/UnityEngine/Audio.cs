// Part of the Unity engine stand-in: audio. Plain: nothing is heard; a source counts as playing from Play
// until Stop, or until its clip's length has passed when it does not loop.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        float started = -1f;
        public AudioClip clip;
        public float volume = 1f;
        public bool mute, loop, playOnAwake = true;
        public bool isPlaying => started >= 0f && clip != null && (loop || Time.realtimeSinceStartup - started < clip.length);
        public void Play() => started = Time.realtimeSinceStartup;
        public void Stop() => started = -1f;
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
