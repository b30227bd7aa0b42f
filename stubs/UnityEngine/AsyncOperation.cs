// Stand-in for UnityEngine.AsyncOperation (Unity engine): a scene load under way; it completes in the next frame
// (or, with allowSceneActivation false, waits at progress 0.9 until that is set).
using System;

namespace UnityEngine {
    public class AsyncOperation : YieldInstruction {
        internal Action activate;
        bool done;

        public bool isDone => done;

        public float progress => done ? 1f : Time.frameCountValue > startFrame ? 0.9f : 0f;

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        internal readonly int startFrame = Time.frameCountValue;

        /// <summary>Runs the load if it may; false while it waits for allowSceneActivation.</summary>
        internal bool TryComplete() {
            if (done) return true;
            if (!allowSceneActivation) return false;
            done = true;
            activate?.Invoke();
            return true;
        }
    }
}
