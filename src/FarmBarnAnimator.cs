/*
 * Plays animations for one barn or animal object that belongs to an Owner controller, and walks
 * animals along the Owner's path. Callers set a state through MouseEnter, TryStartAnimation or
 * StartAnimation, which record currentState and inProcess. For a non-animal Owner, the state and
 * the Owner's AnimatorName pick a named Animator state to play. For an animal Owner, the state
 * sets the IsHungry and IsReady bools and either starts a walking coroutine or stops it and fires
 * a random idle trigger. While walking, the coroutine reads the other members of Owner.animators
 * to pick free points and push away from overlaps, and it tells the FarmBarnAppearance when
 * movement starts and stops.
 */
using UnityEngine;
using System.Collections;
using System;

public class FarmBarnAnimator : MonoBehaviour
{
    /// <summary>
    /// Format template filled by StartAnimation: with AnimatorName "corn" and subState 2 it gives
    /// "grow_corn_2".
    /// </summary>
    public const string grow = "grow_{0}_{1}";
    public const string ready = "ready_";
    public const string harwest = "harvest_";
    public const string idle = "idle";

    public bool inProcess=false;

    public static event Action<FarmBarnAnimator> OnClick;

    public Vector3 myPosition { 
        get{ return transform.position; } 
    }

    Animator anim;
    /// <summary>
    /// Looks up the Animator on this object first, then in children, and caches it; if neither has
    /// one it stays null and the lookup repeats on every access.
    /// </summary>
    private Animator animator {
        get {
            if (anim == null) anim = (GetComponent<Animator>() != null) ? GetComponent<Animator>() : GetComponentInChildren<Animator>();

            return anim;
        }
    }

    /// <summary>
    /// Plays the named state on layer 0 only if the controller has it, so a missing clip only logs
    /// a warning.
    /// </summary>
    public void SwitchToState(string _animName) {

        if (animator.runtimeAnimatorController == null) {
            return;
        }

        if (animator.HasState(0, Animator.StringToHash(_animName))) {
            animator.Play(_animName);
        } else {
            Debug.LogWarning("Animation with name " + _animName + " is not found");
        }
    }   

    public FarmBarnAnimatorsController Owner;
    public FarmBarmAnimState currentState=FarmBarmAnimState.idle;

    [SerializeField] private FarmBarnAppearance appearance;

    /// <summary>
    /// Both parameter setters do nothing until Owner is assigned.
    /// </summary>
    public void SetBool(string _name, bool _value)
    {
        if (Owner != null)
        {
          animator.SetBool(_name, _value);
        }
    }

    public void SetTrigger(string _trigger)
    {
        if (Owner != null)
        {
           animator.SetTrigger(_trigger);
        }
    }

    /// <summary>
    /// Non-animal Owners map each state to a clip name. Animal Owners drive the bools and movement
    /// instead, and only the grow state makes them walk. With no Owner, only the two fields are
    /// updated.
    /// </summary>
    public void StartAnimation(FarmBarmAnimState state,int subState=1) {
       

        currentState = state;
        inProcess = true; 
        if (Owner!=null) {


            if (!Owner.IsAnimal) {

                switch (state)
                {
                    case FarmBarmAnimState.grow: SwitchToState(string.Format(grow, Owner.AnimatorName, subState)); break;
                    case FarmBarmAnimState.harvest: SwitchToState(harwest + Owner.AnimatorName); break;
                    case FarmBarmAnimState.ready: SwitchToState(ready + Owner.AnimatorName); break;
                }

            } else {

                switch (state)
                {
                    case FarmBarmAnimState.grow:

                                SetBool("IsHungry", false);
                                SetBool("IsReady", false);

                                MoveAround(Owner.PathData.Path);
                        break;
                    case FarmBarmAnimState.harvest:

                                SetBool("IsHungry", true);
                                SetBool("IsReady", false);
                                // The int overload of Random.Range excludes its maximum, so this
                                // fires Idle1, Idle2 or Idle3.
                                SetTrigger("Idle" + UnityEngine.Random.Range(1, 4));
                                StopWalking();

                        break;
                    case FarmBarmAnimState.ready:

                                SetBool("IsHungry", false);
                                SetBool("IsReady", true);
                                SetTrigger("Idle" + UnityEngine.Random.Range(1, 4));
                                StopWalking();

                        break;
                }
            
            }

        }


    }

    /// <summary>
    /// Returns false without replaying when the state is already current, so repeated calls don't
    /// restart a clip.
    /// </summary>
    public bool TryStartAnimation(FarmBarmAnimState state, int subState = 1) {

        if (currentState == state)
        {
            return false;
        }
        inProcess = true;
        StartAnimation(state,subState);
        return true;
    }
    /// <summary>
    /// Replays the grow state with a new subState, but only while an animation is marked in
    /// process.
    /// </summary>
    public void TryStartAnimation(int subState)
    {
        if (!inProcess)
        {
            return;
        }
        inProcess = true;
        StartAnimation(FarmBarmAnimState.grow, subState);
    }

    /// <summary>
    /// Returns non-animal objects to the idle clip, and only once inProcess has been cleared.
    /// </summary>
    public void StopAnimation() {
        if (Owner!=null)
            if (!Owner.IsAnimal && !inProcess)
                SwitchToState(idle);
    }

    /// <summary>
    /// startJob true maps to grow and false to harvest. inProcess is set even when the state is
    /// unchanged and the call returns early. This method reads Owner without a null check, so Owner
    /// must be set.
    /// </summary>
    public void MouseEnter(bool startJob=true) {

        
        inProcess = true;

        FarmBarmAnimState s = startJob ? FarmBarmAnimState.grow : FarmBarmAnimState.harvest;

        if (currentState == s)
        {
            return;
        }

        StartAnimation(s);

        if (!Owner.IsAnimal)
            Owner.StartGrowAnim(currentState,this);
    }
    
    #region Travel
    public Transform Trans { get { return transform; } }

    public bool IsMoving { get; protected set; }

    /// <summary>
    /// StopAllCoroutines ends every coroutine on this behaviour, including any running
    /// WalkingRoutine.
    /// </summary>
    public void StopWalking()
    {
        IsMoving = false;
        StopAllCoroutines();
        MoveStop();
    }

    private void MoveStop()
    {
        appearance.OnStop();
    }

    private void MoveAround(UnitPath _pathData,UnitPathPosition _firstPoint=null)
    {
        // Stopping first keeps at most one walking routine running per animal.
        StopWalking();
        StartCoroutine(WalkingRoutine(_firstPoint,_pathData));
    }


    private float GetSpeed()
    {
        return Owner.speed;
    }

    /// <summary>
    /// Used as the collision radius in WalkingRoutine.
    /// </summary>
    private float GetSize()
    {
        return 0.5f;
    }

    private void MoveStart(Vector3 targetPosition, Vector3 startPosition)
    {
        appearance.OnMove(targetPosition, startPosition, 1f);
    }

    private void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {

        // MoveTowards never overshoots, so the position eventually equals the destination exactly
        // and the walk loop can end.
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
    }
    #endregion



    #region WalkingRoutine

    /// <summary>
    /// Loops forever: pick a free random point near the current path point, walk to it, then wait
    /// and advance to the next path point. Only StopWalking ends it.
    /// </summary>
    private IEnumerator WalkingRoutine(UnitPathPosition currentPoint, UnitPath _pathData)
    {

        var myTransform = transform;
        UnitPathPosition lastPoint = null;
        if (currentPoint == null) {
            currentPoint = _pathData.GetRandom();
        }
        float speed = GetSpeed();
        float size = GetSize();
        FarmBarnAnimator[] animators = Owner.animators;


        while (true)
        {

            //Find free point
            Vector3 destination;

            int tryCount = 0;

            while (true)
            {

                // The point is compared with localPosition values, so it is treated as a position
                // in the parent's space.
                destination = currentPoint.GetRandomPoint(true, myTransform.parent);

                bool pointOccupied = false;

                //Deadlock
                for (int i = 0; i < animators.Length; i++)
                {
                    if (animators[i] == this) continue;
                    // A point closer than 1.25 (0.5 plus 0.75) to any other animal counts as
                    // occupied.
                    if ((destination - animators[i].gameObject.transform.localPosition).magnitude < (size + 0.75f))
                    {
                        pointOccupied = true;
                        break;
                    }
                }

                // Allows up to six samples in all. After the fifth retry the last point is used
                // even if it is occupied.
                if (pointOccupied && tryCount < 5)
                {
                    tryCount++;
                    continue;
                }

                break;
            }

            float occupyTimer = 0f;
            float lastDistance = float.MaxValue;
            bool deadLocked = false;




            IsMoving = true;
            MoveStart(destination, transform.localPosition);

            // Setting IsMoving to false from outside also ends this loop.
            while (myTransform.localPosition != destination && IsMoving)
            {
                MoveStep(myTransform, destination, speed);

                //Deadlock

                float minDistance = float.MaxValue;
                bool hitted = false;

                for (int i = 0; i < animators.Length; i++)
                {
                    if (animators[i] == this) continue;
                    Vector3 overlap = myTransform.localPosition - animators[i].gameObject.transform.localPosition;

                    // This holds the distance to the last other animal checked, not the smallest
                    // distance.
                    minDistance = overlap.magnitude;

                    if (minDistance < size)
                    {
                        hitted = true;
                                    //move out
                        myTransform.localPosition += overlap * Mathf.Max(0, size - minDistance) * Time.deltaTime * 3;
                    }
                    
                }

                if (hitted)
                {

                    // Time only accumulates while overlapping and not getting farther away. One
                    // second in total counts as a deadlock.
                    if (lastDistance >= minDistance)
                    {
                        occupyTimer += Time.deltaTime;
                    }

                }

                lastDistance = minDistance;

                if (occupyTimer >= 1f)
                {
                    deadLocked = true;
                    break;
                }

                yield return null;
            }

            IsMoving = false;
            MoveStop();

            // After a deadlock the walk resumes from the path point nearest the current world
            // position. The previous point is treated as last so that GetNext can move on from it.
            if (deadLocked)
            {
                lastPoint = currentPoint;
                currentPoint = _pathData.GetNearest(myTransform.position);
            }

            UnitPathPosition nextPoint = _pathData.GetNext(currentPoint, lastPoint);

            // After a deadlock the wait is cut to 5 percent so the animal moves away quickly.
            yield return new WaitForSeconds(UnityEngine.Random.Range(nextPoint.Wait.Left, nextPoint.Wait.Right) * (deadLocked ? 0.05f : 1f));

            lastPoint = currentPoint;
            currentPoint = nextPoint;
        }

    }
    #endregion
}
