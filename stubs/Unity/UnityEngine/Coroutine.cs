// Part of the engine stand-in (stubs/Unity): Coroutine and the things a coroutine can yield.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waitingFor;
        internal int yieldedFrame;
        internal float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public class AsyncOperation
    {
        internal bool doneValue;

        public bool isDone => doneValue;
    }
}
