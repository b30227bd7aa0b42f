/*
 * Snapshots an object's animation setup when it is disabled and puts it back when it is enabled
 * again. At the first enable, a TransformState tree records the local transform, active flag,
 * sprite and sorting value of every descendant. On each disable, that tree is restored and the
 * Animator is rebound. The non-trigger parameters and each layer's current state are then read
 * into m_Parameters and m_LayerStates. The next enable writes those values back and replays each
 * layer from the recorded point; Init builds the two stores lazily on the first disable, so the
 * first enable has nothing to restore.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorResetter : MonoBehaviour
{
    public Animator Animator;

    /// <summary>
    /// Snapshot of the hierarchy taken once, on the first OnEnable, and never refreshed; its root
    /// entry is skipped, so only descendants are restored.
    /// </summary>
    private TransformState cache;

    /// <summary>
    /// Keyed by parameter name hash; triggers are left out, so they are neither saved nor restored.
    /// </summary>
    private Dictionary<int, AnimatorParameterValue> m_Parameters;

    /// <summary>
    /// One entry per Animator layer, indexed by layer number.
    /// </summary>
    private AnimatorLayerState[] m_LayerStates;

    /// <summary>
    /// Unity editor callback on adding or resetting the component; picks the first Animator on this
    /// object or its children.
    /// </summary>
    private void Reset()
    {
        Animator = GetComponentInChildren<Animator>();
    }

    private void Init()
    {
        if (Animator == null)
        {
            Debug.LogError("Object " + this + " does not have an Animator inside");
            return;
        }

        // Only the type is stored here; values stay at their defaults until the next OnDisable
        // reads them.
        m_Parameters = new Dictionary<int, AnimatorParameterValue>();
        foreach (AnimatorControllerParameter parameter in Animator.parameters)
        {
            if (parameter.type != AnimatorControllerParameterType.Trigger)
            {
                var value = new AnimatorParameterValue();
                value.m_Type = parameter.type;

                m_Parameters.Add(parameter.nameHash, value);
            }
        }

        // Entries start with hash 0 and time 0 and are filled in by OnDisable.
        m_LayerStates = new AnimatorLayerState[Animator.layerCount];
        for (int i = 0; i < m_LayerStates.Length; i++)
        {
            m_LayerStates[i] = new AnimatorLayerState();
        }
        
    }

    private void OnEnable()
    {
        if (cache == null)
        {
            cache = new TransformState(transform);
            cache.SkipThis = true;
        }

        // Both are null until Init has run at least once in OnDisable, so the first enable skips
        // restoring.
        if (Animator != null && m_Parameters != null)
        {
            foreach (var parameter in m_Parameters)
            {
                var type = parameter.Value.m_Type;

                if (type == AnimatorControllerParameterType.Float)
                {
                    Animator.SetFloat(parameter.Key, parameter.Value.m_Float);
                }
                else if (type == AnimatorControllerParameterType.Bool)
                {
                    Animator.SetBool(parameter.Key, parameter.Value.m_Bool);
                }
                else if (type == AnimatorControllerParameterType.Int)
                {
                    Animator.SetInteger(parameter.Key, parameter.Value.m_Int);
                }
            }
            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                // Starts each layer in its recorded state at its recorded normalized time, so a
                // value of 0.5 resumes halfway through the clip.
                Animator.Play(m_LayerStates[i].m_ShortNameHash, i, m_LayerStates[i].m_NormalizedTime);
            }

            // A zero-length update applies the parameters and Play calls right away instead of on
            // the next frame.
            Animator.Update(0);
        }
    }

    private void OnDisable()
    {
        // Init runs here rather than in Awake; if the Animator is still missing, it logs an error
        // and both stores stay null.
        if (Animator == null || m_Parameters == null)
        {
            Init();
        }

        //Rebind animators to reset animator`s inner state
        if(cache != null)
        {
            // Restores descendants to the first-enable snapshot; Apply finds children by index, so
            // each recorded child index must still exist.
            cache.Apply(transform);

            if (Animator != null)
            {
                // Runs after the transforms are restored.
                Animator.Rebind();
            }
        }

        if (Animator != null)
        {
            // Read after Rebind, so the stored values are whatever the Animator reports after
            // rebinding.
            foreach (var parameter in m_Parameters)
            {
                var type = parameter.Value.m_Type;

                if (type == AnimatorControllerParameterType.Float)
                {
                    parameter.Value.m_Float = Animator.GetFloat(parameter.Key);
                }
                else if (type == AnimatorControllerParameterType.Bool)
                {
                    parameter.Value.m_Bool = Animator.GetBool(parameter.Key);
                }
                else if (type == AnimatorControllerParameterType.Int)
                {
                    parameter.Value.m_Int = Animator.GetInteger(parameter.Key);
                }
            }

            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                // Only the current state is kept; a transition in progress is not recorded.
                var state = Animator.GetCurrentAnimatorStateInfo(i);
                m_LayerStates[i].m_ShortNameHash = state.shortNameHash;
                m_LayerStates[i].m_NormalizedTime = state.normalizedTime;
            }
        }
    }

    /// <summary>
    /// Recursive snapshot of one transform and all its children, matched later by child index.
    /// </summary>
    private class TransformState
    {
        /// <summary>
        /// When set, Apply leaves this node's own values alone but still recurses into its
        /// children; AnimatorResetter sets it on the root.
        /// </summary>
        public bool SkipThis;
        Vector3 Position;
        Vector3 Scale;
        Quaternion Rotation;
        bool Enabled;

        /// <summary>
        /// gotRnd and gotOrder record whether the component existed at capture time, so Apply only
        /// writes values that were actually read.
        /// </summary>
        bool gotRnd;
        Sprite UsedSprite;

        bool gotOrder;
        float Order;

        TransformState[] Substates;

        public TransformState(Transform _trans)
        {
            Position = _trans.localPosition;
            Scale = _trans.localScale;
            Rotation = _trans.localRotation;
            Enabled = _trans.gameObject.activeSelf;

            var spriteRenderer = _trans.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                gotRnd = true;
                UsedSprite = spriteRenderer.sprite;
            }

            var sort = _trans.GetComponent<AnimatableSortingOrder>();
            if (sort != null)
            {
                gotOrder = true;
                Order = sort.sortingLayer;
            }
            Substates = new TransformState[_trans.childCount];
            for (int childId = Substates.Length - 1; childId >= 0; --childId)
            {
                Substates[childId] = new TransformState(_trans.GetChild(childId));
            }
        }

        public void Apply(Transform _tran)
        {
            if (!SkipThis)
            {
                _tran.localPosition = Position;
                _tran.localScale = Scale;
                _tran.localRotation = Rotation;
                _tran.gameObject.SetActive(Enabled);

                if (gotRnd)
                {
                    var spriteRenderer = _tran.GetComponent<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = UsedSprite;
                    }
                }
                if (gotOrder)
                {
                    var sort = _tran.GetComponent<AnimatableSortingOrder>();
                    if (sort != null)
                    {
                        sort.sortingLayer = Order;
                    }
                }
            }
            for (int childId = Substates.Length - 1; childId >= 0; --childId)
            {
                // Fewer children than at capture makes GetChild throw, while extra children are
                // ignored.
                Substates[childId].Apply(_tran.GetChild(childId));
            }
        }
    }
    private class AnimatorParameterValue
    {
        public AnimatorControllerParameterType m_Type;
        public float m_Float;
        public bool m_Bool;
        public int m_Int;
    }

    private class AnimatorLayerState
    {
        public int m_ShortNameHash;
        public float m_NormalizedTime;
    }
}
