// Part of the engine stand-in (stubs/Unity): the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c != null) c.done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
                if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        internal static void Clear() => running.Clear();

        // Resumes every coroutine whose wait ends in this phase.
        internal static void Run(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
                if (!c.done && Ready(c, phase)) Step(c);
            running.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.waitingFor)
            {
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate && Time.frameCount > c.yieldedFrame;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= c.resumeTime;
                case Coroutine inner: return phase == Phase.Update && inner.done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > c.yieldedFrame;
            }
        }

        static void Step(Coroutine c)
        {
            if (c.owner.destroyed)
            {
                c.done = true;
                return;
            }
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                c.done = true;
                // As Unity: a coroutine waiting for this one goes on at once.
                foreach (Coroutine waiting in running.ToArray())
                    if (!waiting.done && waiting.waitingFor == c) Step(waiting);
                return;
            }
            object wait = c.routine.Current;
            c.yieldedFrame = Time.frameCount;
            if (wait is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
            if (wait is IEnumerator nested) wait = Start(c.owner, nested) ?? (object)null;
            c.waitingFor = wait;
        }
    }
}
