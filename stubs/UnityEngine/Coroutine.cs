// Stands in for the Unity engine: coroutines and the yield instructions (WaitForSeconds, WaitForEndOfFrame,
// WaitForFixedUpdate, Coroutine, AsyncOperation) that EngineLoop resumes them on.
using System.Collections;
using System.Collections.Generic;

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

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    // Something that finishes in the background; a coroutine that yields it waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's engine drives an AsyncOperation's completion; here it counts as done at once
        /// when doneCheck is unset, and progress reads 1 whenever isDone holds. Unity's
        /// allowSceneActivation, priority and completed event are absent.
        /// </summary>
        internal System.Func<bool> doneCheck;
        internal System.Func<float> progressCheck;

        public bool isDone
        {
            get { return doneCheck == null || doneCheck(); }
        }

        public float progress
        {
            get { return isDone ? 1f : progressCheck == null ? 0f : progressCheck(); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal int yieldSerial;
        internal float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }
}
