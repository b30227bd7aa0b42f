/*
 * Base component that drives a unit's look through an Animator, or through a Spine skeleton in
 * subclasses. Callers report movement with OnMove and OnStop. OnStop plays a random idle state and
 * starts a coroutine that keeps feeding a random animator parameter until the unit moves again.
 * Static helpers spawn and destroy appearance prefabs and loop random idle animations on a
 * coroutine that the caller owns. Subclasses decide facing through Reverted and TurnToward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class UnitAppearance : MonoBehaviour, ISerializationCallbackReceiver
{
    public Animator Animator;
    public Transform ScalingNode;

    public bool CallWithTriggers;

    public StringHashed OnPauseAnimation;

    protected Transform trans;

    public abstract bool Reverted { get; set; }

    [SerializeField] private List<AnimationState> _idleAnimationStates = new List<AnimationState>();
    /// <summary>
    /// Older serialized data stores only idle names here; OnAfterDeserialize moves them into the
    /// list above.
    /// </summary>
    [SerializeField, HideInInspector] private List<StringHashed> idleAnimationStates = new List<StringHashed>();

    public List<AnimationState> IdleAnimationStates
    {
        get { return _idleAnimationStates; }
    }

    public bool IsMoving;

    public enum FlipState : byte { Unchanged, Right, Left }

    private Coroutine randomUpdater;

    [System.Serializable]
    public class AnimationState
    {
        [Tooltip("Фиксированый поворот для указанной анимации")]
        public FlipState FlipState;

        [Tooltip("Дополнительное время в секундах до смены на следующую анимацию/передвижение")]
        public float DurationOffset;

        [Tooltip("Имя анимации")]
        public StringHashed AnimationName = "Idle";


        public AnimationState() {}

        public AnimationState(StringHashed _name, FlipState _state = FlipState.Unchanged, float _durationOffset = 0)
        {
            AnimationName = _name;
            DurationOffset = _durationOffset;
        }

        public string Value {
            get { return AnimationName.Value; }
        }

        public int Hash {
            get { return AnimationName.Hash; }
        }

        public static implicit operator string(AnimationState _value)
        {
            return _value.AnimationName.Value;
        }

        public static implicit operator int(AnimationState _value)
        {
            return _value.AnimationName.Hash;
        }

        /// <summary>
        /// Builds an entry with default flip and zero duration offset.
        /// </summary>
        public static explicit operator AnimationState(string _value)
        {
            return new AnimationState(_value);
        }

        public override string ToString()
        {
            return AnimationName;
        }
    }

    
    public bool IsAnimatorReady
    {
        get { return Animator != null && Animator.isInitialized; }
    }

    /// <summary>
    /// If no Animator is on this object, an inactive child's Animator is accepted too. ScalingNode
    /// falls back to this transform when it is not assigned.
    /// </summary>
    protected virtual void Awake()
    {
        Animator = GetComponent<Animator>();
        if (!Animator) Animator = GetComponentInChildren<Animator>(true);
        trans = transform;

        if (!ScalingNode) ScalingNode = trans;
    }

    public virtual void TurnToPlayer()
    {
        // Faces a point offset by (1,1,1) from the unit's own position.
        TurnToward(trans.position + Vector3.one);
    }

    public abstract void TurnToward(Vector3 _position);

    /// <summary>
    /// In trigger mode, the hash is set as an animator trigger. Otherwise the state is played
    /// directly, and only if layer 0 has it, so an unknown hash does nothing.
    /// </summary>
    public virtual void TriggerState(int _animNameHash)
    {
        if (!IsAnimatorReady) return;

        if (CallWithTriggers) {
            Animator.SetTrigger(_animNameHash);
        }
        else if (Animator.HasState(0, _animNameHash)) {
            Animator.Play(_animNameHash);
        }
    }

    public virtual void TriggerState(string _animName)
    {
        TriggerState(Animator.StringToHash(_animName));
    }

    public static UnitAppearance Spawn(Transform _appearanceNode, Transform _appearancePrefab)
    {
        var _appearanceObj = Instantiate(_appearancePrefab);
        _appearanceObj.parent = _appearanceNode;
        _appearanceObj.localPosition = Vector3.zero;
        // The new instance is parented and centred under _appearanceNode before the scale tween
        // starts from its current local scale.
        TweenScaleMulti.Begin(_appearanceObj.gameObject, 0.75f, _appearanceObj.transform.localScale, Vector3.one * 0.05f, Vector3.one * 1.1f, Vector3.one);
        return _appearanceObj.GetComponent<UnitAppearance>();
    }

    public static void Despawn(UnitAppearance _appearance)
    {
        if (!_appearance) return;
        Destroy(_appearance.gameObject);
    }

    public virtual void OnMove(Vector3 position, float speed = 1f)
    {
        IsMoving = true;

        TriggerState(Hash.idMove);

        if (IsAnimatorReady)
        {
            // The speed is clamped to 0.1–2.5, so a value of 5 becomes 2.5 and a value of 0
            // becomes 0.1.
            Animator.SetFloat("speed", Mathf.Clamp(speed, 0.1f, 2.5f));
        }
    }

    public virtual void OnStop()
    {
        IsMoving = false;

        if (CallWithTriggers) {
            Animator.ResetTrigger(Hash.idMove);
        }

        if (IsAnimatorReady && IdleAnimationStates.Count > 0)
        {
            // The random updater runs before the idle pick so the parameter keeps changing while
            // idle.
            StartRandomUpdater();

            AnimationState[] animations = IdleAnimationStates.ToArray();
            TriggerState(animations.GetRandom().Hash);
        }
    }

    /// <summary>
    /// Any running updater is stopped first, so at most one updater per instance is tracked.
    /// </summary>
    public void StartRandomUpdater()
    {
        if (!IsAnimatorReady)
            return;

        if (randomUpdater != null) StopCoroutine(randomUpdater);
        randomUpdater = StartCoroutine(randomUpdateRoutine());
    }

    IEnumerator randomUpdateRoutine()
    {
        // The unit is checked only after each one-second wait, so the updater stops up to a second
        // after movement starts and clears its handle.
        while (true) {
            Animator.SetFloat(Hash.random, Random.value);
            yield return new WaitForSeconds(1);
            if (IsMoving) {
                randomUpdater = null;
                break;
            }
        }
    }

    public virtual void OnPause()
    {
        if(string.IsNullOrEmpty(OnPauseAnimation.Value))
            return;

        Animator.Play(OnPauseAnimation.Hash);
    }

    public float CurrentAnimationTime()
    {
        if (!Animator) return 0;
        var _state = Animator.GetCurrentAnimatorStateInfo(0);
        return _state.length;
    }

    public float CurrentAnimationTimeLeft()
    {
        if (!Animator) return 0;
        var _state = Animator.GetCurrentAnimatorStateInfo(0);
        // For example, a length of 2 s at normalizedTime 0.25 leaves 2 × 0.75 = 1.5 s.
        return _state.length * (1 - _state.normalizedTime);
    }

    public Coroutine WaitForAnim(bool _precise = false)
    {
        return StartCoroutine(!_precise ? RWaitForAnim() : RWaitForAnimPrecise());
    }

    private IEnumerator RWaitForAnim()
    {
        // Waits one frame so that a state started this frame is the one reported as current.
        yield return null;
        float _lengthLeft;

        _lengthLeft = Animator.GetCurrentAnimatorStateInfo(0).length * (1 - Animator.GetCurrentAnimatorStateInfo(0).normalizedTime);

        yield return new WaitForSeconds(_lengthLeft);
    }

    /// <summary>
    /// Polls every frame until the current layer-0 state's short name hash differs from the one
    /// seen at the start.
    /// </summary>
    private IEnumerator RWaitForAnimPrecise()
    {
        AnimatorStateInfo _info = Animator.GetCurrentAnimatorStateInfo(0);
        int _hash = _info.shortNameHash;

        while (_hash == Animator.GetCurrentAnimatorStateInfo(0).shortNameHash) {
            yield return null;
        }

    }

    private float _speed;

    public float speed
    {
        get
        {
            return _speed;
        }
        set
        {
            _speed = value;
            // The setter writes straight to the animator parameter, so Animator must be set before
            // it is used.
            Animator.SetFloat(Hash.idSpeed, _speed);
        }
    }

    /// <summary>
    /// Runs in the editor and adds an AnimatorResetter if the object has none.
    /// </summary>
    private void OnValidate()
    {
        AnimatorResetter _resetter = GetComponent<AnimatorResetter>();

        if (_resetter == null)
        {
            gameObject.AddComponent<AnimatorResetter>();
        }
    }

    /// <summary>
    /// Whatever routine _routine refers to is stopped first. The Animator is used if present;
    /// otherwise the unit's SkeletonAnimation is tried. If neither is found, or the idle list is
    /// empty, no loop starts.
    /// </summary>
    public static void StartAnimationLoop(UnitAppearance _unit, MonoBehaviour _owner, ref Coroutine _routine)
    {
        _owner.StopCoroutine(ref _routine);

        if (_unit == null || _unit.IdleAnimationStates.Count == 0) return;

        var animator = _unit.Animator;

        if (animator != null)
        {
            _owner.StartCoroutine(UpdateAnimation(animator, _unit.IdleAnimationStates), ref _routine);
            return;
        }

        var spine = _unit.GetComponent<SkeletonAnimation>();

        if (spine != null) _owner.StartCoroutine(UpdateAnimation(spine, _unit.IdleAnimationStates), ref _routine);
    }


    static IEnumerator UpdateAnimation(Animator _animator, List<AnimationState> _animations)
    {
        while (true)
        {
            AnimationState rndAnimation = _animations.GetRandom();
            _animator.Play(rndAnimation.Hash);

            // Waits a frame so that the state info belongs to the animation just played. For
            // example, a length of 2 s at normalizedTime 0.1 with a 0.5 offset waits 1.8 + 0.5 =
            // 2.3 s.
            yield return null;
            AnimatorStateInfo _info = _animator.GetCurrentAnimatorStateInfo(0);

            yield return new WaitForSeconds(_info.length * (1 - _info.normalizedTime) + rndAnimation.DurationOffset);
        }
    }

    static IEnumerator UpdateAnimation(SkeletonAnimation _spine, List<AnimationState> _animations)
    {
        while (true)
        {
            AnimationState rndAnimation = _animations.GetRandom();
            _spine.AnimationName = rndAnimation;

            yield return null;
            var state = _spine.state.GetCurrent(0);
            // The Spine track's remaining time is EndTime minus Time on track 0, plus the entry's
            // offset.
            yield return new WaitForSeconds(state.EndTime - state.Time + rndAnimation.DurationOffset);
        }
    }


    #region ISerializationCallbackReceiver implementation

    public void OnBeforeSerialize()
    {}

    /// <summary>
    /// Each legacy name is appended as an AnimationState with default flip and zero offset. The
    /// legacy list is then set to null, so those names are not converted a second time.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (idleAnimationStates.Count > 0)
        {
            foreach (StringHashed idleAnimationState in idleAnimationStates)
            {
                _idleAnimationStates.Add(new AnimationState(idleAnimationState));
            }
            idleAnimationStates = null;
        }
    }

    #endregion

}
