// Stand-in for UnityEngine's coroutines (Unity engine): Coroutine, YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction, WaitWhile, and the scheduler (internal) that resumes them each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Unity's WaitUntil, WaitForFixedUpdate and WaitForSecondsRealtime have no counterpart in this
    /// stub.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Yielded, it keeps the coroutine waiting (one frame at a time) while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>A running coroutine: a stack of nested IEnumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction {
        internal enum Wait { Frame, Seconds, EndOfFrame, Routine, Operation }

        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator first;
        internal bool done;
        internal Wait wait;
        internal int frame;
        internal float until;
        internal Coroutine routine;
        internal AsyncOperation operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            this.owner = owner;
            this.methodName = methodName;
            first = routine;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator e) => ReferenceEquals(first, e);

        internal bool Ready(bool endOfFrame) {
            if (wait == Wait.EndOfFrame) return endOfFrame && Time.frameCountValue >= frame;
            if (endOfFrame) return false;
            switch (wait) {
                case Wait.Frame: return Time.frameCountValue > frame;
                case Wait.Seconds: return Time.frameCountValue > frame && Time.time >= until;
                case Wait.Routine: return routine.done;
                default: return operation.isDone;
            }
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        internal void Step() {
            while (!done) {
                if (stack.Count == 0) { done = true; return; }
                var e = stack.Peek();
                bool more;
                try {
                    more = e.MoveNext();
                } catch (Exception ex) {
                    Debug.LogException(ex);
                    done = true;
                    return;
                }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                frame = Time.frameCountValue;
                switch (e.Current) {
                    case WaitForSeconds w:
                        wait = Wait.Seconds;
                        until = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        if (Engine.phase == Engine.Phase.EndOfFrame) frame++;
                        return;
                    case Coroutine c:
                        if (c.done) continue;
                        wait = Wait.Routine;
                        routine = c;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        wait = Wait.Operation;
                        operation = op;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    default:
                        wait = Wait.Frame;
                        return;
                }
            }
        }
    }

    internal static class Coroutines {
        internal static List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
            // A null routine is logged here and gives null, while Unity's StartCoroutine throws a
            // NullReferenceException for it.
            if (routine == null) {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.destroyed || !owner.gameObjectRef.live) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine, methodName);
            all.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which) {
            foreach (var c in all)
                if (c.owner == (object)owner && !c.done && which(c)) {
                    c.done = true;
                    c.stack.Clear();
                }
        }

        /// <summary>Resumes every coroutine whose wait is over (the normal pass after Update, or the end-of-frame pass).</summary>
        internal static void Resume(bool endOfFrame) {
            foreach (var c in all.ToArray())
                if (!c.done && c.Ready(endOfFrame)) c.Step();
            all.RemoveAll(c => c.done);
        }
    }
}
