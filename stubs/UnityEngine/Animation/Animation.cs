// Stand-in for UnityEngine.Animation (Unity engine): the legacy clip player as plain state. Each clip has an
// AnimationState; a played state runs for its clip's length in scaled time and then stops. Nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        [SerializeField] private AnimationClip m_Clip;                                // the default clip
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] private bool m_PlayAutomatically = true;

        private Dictionary<string, AnimationState> states;

        public bool playAutomatically
        {
            get { return m_PlayAutomatically; }
            set { m_PlayAutomatically = value; }
        }

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new Dictionary<string, AnimationState>();
                    if (m_Animations != null)
                        foreach (var clip in m_Animations)
                            if (clip != null)
                                states[clip.name] = new AnimationState(clip);
                    if (m_Clip != null && !states.ContainsKey(m_Clip.name))
                        states[m_Clip.name] = new AnimationState(m_Clip);
                }
                return states;
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                return States.TryGetValue(name, out s) ? s : null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            States[newName] = new AnimationState(clip);
        }

        public bool isPlaying
        {
            get
            {
                foreach (var s in States.Values)
                    if (s.IsRunning) return true;
                return false;
            }
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            return m_Clip != null && Play(m_Clip.name);
        }

        /// <summary>Stops the other states and plays this one from the start; false if there is no such clip.</summary>
        public bool Play(string animation)
        {
            AnimationState target;
            if (!States.TryGetValue(animation, out target))
                return false;
            foreach (var s in States.Values)
                s.enabled = false;
            target.Start();
            return true;
        }

        /// <summary>No blending here: the same as Play.</summary>
        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            Play(animation);
        }

        public void Stop()
        {
            foreach (var s in States.Values)
                s.enabled = false;
        }
    }
}
