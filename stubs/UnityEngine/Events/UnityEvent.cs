// Stand-in for UnityEngine.Events (Unity engine): UnityEvent, the listeners set in the inspector (saved with the
// object) and the runtime listeners, called by Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>A listener set in the inspector: a public method without arguments of the target object's component
    /// of the named type (asset form {"m_Target":"./path","m_TargetAssemblyTypeName":"Type","m_MethodName":"Name"}).</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_TargetAssemblyTypeName;
        public string m_MethodName;

        internal void Invoke()
        {
            Object target = m_Target;
            if (target is GameObject go && !string.IsNullOrEmpty(m_TargetAssemblyTypeName))
                foreach (Component c in go.GetComponents<Component>())
                    if (c.GetType().Name == m_TargetAssemblyTypeName || c.GetType().FullName == m_TargetAssemblyTypeName)
                        target = c;
            if (target == null)
                return;
            MethodInfo method = target.GetType().GetMethod(m_MethodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (method != null)
                method.Invoke(target, null);
            else
                Debug.LogError("No method " + m_MethodName + " on " + target.name);
        }
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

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
            foreach (PersistentCall call in m_PersistentCalls)
                call.Invoke();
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
