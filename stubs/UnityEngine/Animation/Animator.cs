// Stand-in for UnityEngine.Animator (Unity engine): a Mecanim animator as plain state. Parameters live in a
// dictionary keyed by name hash; each layer has a current state whose normalized time runs with scaled time
// (Time.time * speed / length). A state's length is that of the controller's clip with the state's name, else 1 s.
// There is no state machine: triggers and bools are stored only, states change by Play/CrossFade.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        const float DefaultLength = 1f;

        class Parameter
        {
            public AnimatorControllerParameterType type;
            public float value;     // float, int, bool (1/0) and trigger (1/0) alike
        }

        class LayerState
        {
            public int hash;
            public float length = DefaultLength;
            public float startNormalized;   // normalized time at startTime
            public float startTime;
        }

        readonly Dictionary<int, Parameter> parameterValues = new Dictionary<int, Parameter>();
        readonly List<int> parameterOrder = new List<int>();
        readonly List<LayerState> layers = new List<LayerState>();

        [SerializeField] private RuntimeAnimatorController m_RuntimeAnimatorController;
        private float m_Speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_RuntimeAnimatorController; }
            set { m_RuntimeAnimatorController = value; layers.Clear(); }
        }

        /// <summary>Initialized once it has a controller and its object is active.</summary>
        public bool isInitialized
        {
            get { return m_RuntimeAnimatorController != null && gameObject.activeInHierarchy; }
        }

        public float speed
        {
            get { return m_Speed; }
            set
            {
                // Normalized times so far are kept; from now on they run at the new speed.
                foreach (var l in layers)
                {
                    l.startNormalized = Normalized(l);
                    l.startTime = Time.time;
                }
                m_Speed = value;
            }
        }

        public int layerCount
        {
            get { return m_RuntimeAnimatorController == null ? 0 : System.Math.Max(1, layers.Count); }
        }

        /// <summary>The parameters this animator has been given so far, in order of first use.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var result = new AnimatorControllerParameter[parameterOrder.Count];
                for (int i = 0; i < result.Length; i++)
                    result[i] = new AnimatorControllerParameter(parameterOrder[i], parameterValues[parameterOrder[i]].type);
                return result;
            }
        }

        /// <summary>CRC-32 of the UTF-8 name: the same string always gives the same hash.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFF);
        }

        // ---- parameters

        void Set(int hash, AnimatorControllerParameterType type, float value)
        {
            Parameter p;
            if (!parameterValues.TryGetValue(hash, out p))
            {
                p = new Parameter();
                parameterValues[hash] = p;
                parameterOrder.Add(hash);
            }
            p.type = type;
            p.value = value;
        }

        float Get(int hash)
        {
            Parameter p;
            return parameterValues.TryGetValue(hash, out p) ? p.value : 0f;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 1f); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 0f); }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public bool GetBool(int id) { return Get(id) != 0f; }

        public void SetInteger(int id, int value) { Set(id, AnimatorControllerParameterType.Int, value); }
        public int GetInteger(int id) { return (int)Get(id); }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, AnimatorControllerParameterType.Float, value); }
        public float GetFloat(int id) { return Get(id); }

        // ---- states

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            while (layers.Count <= layer)
            {
                var l = new LayerState { startTime = Time.time };
                // Layer 0 starts in the controller's first clip, the stand-in's default state.
                if (layers.Count == 0 && m_RuntimeAnimatorController != null && m_RuntimeAnimatorController.animationClips.Length > 0)
                    Enter(l, StringToHash(m_RuntimeAnimatorController.animationClips[0].name), 0f);
                layers.Add(l);
            }
            return layers[layer];
        }

        float Normalized(LayerState l)
        {
            return l.startNormalized + (Time.time - l.startTime) * m_Speed / l.length;
        }

        void Enter(LayerState l, int hash, float normalizedTime)
        {
            l.hash = hash;
            l.length = DefaultLength;
            if (m_RuntimeAnimatorController != null)
                foreach (var clip in m_RuntimeAnimatorController.animationClips)
                    if (clip != null && StringToHash(clip.name) == hash && clip.Length > 0f)
                    {
                        l.length = clip.Length;
                        break;
                    }
            l.startNormalized = normalizedTime;
            l.startTime = Time.time;
        }

        /// <summary>True when the m_RuntimeAnimatorController has a clip named like the state.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            if (m_RuntimeAnimatorController == null) return false;
            foreach (var clip in m_RuntimeAnimatorController.animationClips)
                if (clip != null && StringToHash(clip.name) == stateID)
                    return true;
            return false;
        }

        /// <summary>Makes the state current. A normalizedTime of -Infinity starts a new state at 0 and leaves the
        /// current one running.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var l = Layer(layer);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (l.hash == stateNameHash) return;
                normalizedTime = 0f;
            }
            Enter(l, stateNameHash, normalizedTime);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>No blending here: the target state becomes current at once.</summary>
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateHashName, layer, normalizedTimeOffset);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTimeOffset);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
        {
            Play(StringToHash(stateName));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = Layer(layerIndex);
            return new AnimatorStateInfo(l.hash, Normalized(l), l.length);
        }

        /// <summary>Advances every layer by deltaTime seconds (times speed) at once.</summary>
        public void Update(float deltaTime)
        {
            foreach (var l in layers)
                l.startNormalized += deltaTime * m_Speed / l.length;
        }

        /// <summary>Back to the start: parameters to their defaults, layers to the default state.</summary>
        public void Rebind()
        {
            foreach (var p in parameterValues.Values)
                p.value = 0f;
            layers.Clear();
        }
    }
}
