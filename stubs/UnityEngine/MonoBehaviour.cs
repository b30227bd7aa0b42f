// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the base of the game's scripts. The engine calls its
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...) found by name; it runs coroutines.
using System.Collections;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool awoken, onEnableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        /// <summary>Starts the coroutine method of that name (no arguments); StopCoroutine(name) stops it.</summary>
        public Coroutine StartCoroutine(string methodName) {
            var m = Lifecycle.Find(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.Runs(routine));

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);

        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }
}
