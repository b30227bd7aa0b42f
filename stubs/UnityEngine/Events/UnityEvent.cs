// Stand-in for UnityEngine.Events (Unity engine): UnityEvent, a list of runtime listeners called by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        // Runtime listeners are not serialized, so a copied object starts without them (as in Unity).
        [NonSerialized] private List<UnityAction> calls;

        private List<UnityAction> Calls => calls ?? (calls = new List<UnityAction>());

        public void AddListener(UnityAction call)
        {
            Calls.Add(call);
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        public void Invoke()
        {
            // A copy, so listeners may add or remove listeners while being called.
            foreach (UnityAction call in Calls.ToArray())
                call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> calls;

        private List<UnityAction<T0>> Calls => calls ?? (calls = new List<UnityAction<T0>>());

        public void AddListener(UnityAction<T0> call)
        {
            Calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls.ToArray())
                call(arg0);
        }
    }
}
