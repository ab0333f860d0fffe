// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation()
        {
        }

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        // A scene load: 0.3 a frame up to 0.9, then done on the frame after activation is allowed.
        internal void Tick()
        {
            if (progress < 0.9f)
            {
                progress = Math.Min(progress + 0.3f, 0.9f);
            }
            else if (allowSceneActivation)
            {
                progress = 1f;
                isDone = true;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waitingOn;
        private float resumeAt;
        internal int steppedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // null (or anything else) waits one frame.
        internal bool Ready => waitingOn is WaitForSeconds ? Time.time >= resumeAt
            : waitingOn is Coroutine other ? other.done
            : !(waitingOn is AsyncOperation operation) || operation.isDone;

        // Runs the routine to its next yield and notes what it waits on; an IEnumerator runs nested.
        internal void Step()
        {
            steppedFrame = EngineLoop.FrameCount;
            bool more = false;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                EngineLoop.Report(e);
            }
            if (!more && !done)
            {
                Stop();
            }
            if (done)
            {
                return;
            }
            waitingOn = routine.Current is IEnumerator nested ? owner.StartCoroutine(nested) : routine.Current;
            if (waitingOn is WaitForSeconds wait)
            {
                resumeAt = Time.time + wait.seconds;
            }
        }

        internal void Stop()
        {
            done = true;
            EngineLoop.coroutines.Remove(this);
        }
    }
}
