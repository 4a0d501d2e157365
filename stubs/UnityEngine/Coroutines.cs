// Part of the Unity engine stand-in: coroutines and what they yield. EngineLoop resumes a coroutine
// in the frame phase its yielded value asks for (see EngineLoop.Ready).
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string name;                  // set when started by method name
        internal object wait;                  // what it last yielded
        internal int frame, tick;              // when it yielded
        internal float until;                  // end of a WaitForSeconds
        internal bool done;
        internal Coroutine waiter, nestedIn;   // a coroutine waiting on this one; the one a yielded IEnumerator runs for

        // Stopping a coroutine stops the nested one it is running; one waiting on it is not resumed.
        internal void Stop()
        {
            done = true;
            if (wait is Coroutine c && c.nestedIn == this) c.Stop();
        }
    }
}
