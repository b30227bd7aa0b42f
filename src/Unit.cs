/*
 * Moves a scene object toward a point, a list of points, a Bezier path, random spots in an area,
 * or positions on a waypoint graph, running one walk at a time. It also keeps a separate
 * appearance component informed of each move and stop. Each Move or MoveAround call first runs
 * StopWalking, then starts one coroutine and keeps it in moveCoroutine. That routine calls
 * MoveStart, then MoveStep each frame, then MoveStop, which update the appearance, MoveVector and
 * the onMove and onStop listeners. The routines check IsMoving and IsPaused between frames, and
 * Create builds a unit from code while Awake or InitManual prepares one placed in the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;


using UnityEngine;



/// <summary>
/// SelectionBase makes a click on a child in the Scene view select this object instead.
/// </summary>
[SelectionBase]
public class Unit : MonoBehaviour {

    /* Delegates */

    protected Action<Unit> onStop;
    /// <summary>
    /// Backing delegates for the OnStop and OnMove events; MoveStop and MoveStep invoke them.
    /// </summary>
    protected Action<Unit, Vector3> onMove;



    /* Accessors */

    [SerializeField, UsedImplicitly]
    public Transform appearanceNode;
    [SerializeField, UsedImplicitly]
    public Transform appearancePrefab;

    /// <summary>
    /// MoveStart, MoveStep and MoveStop call into it directly, so it must be set before any walk
    /// starts.
    /// </summary>
    [HideInInspector, UsedImplicitly]
    public UnitAppearance appearance;

    /// <summary>
    /// Create finds or makes a child named bubble node and stores its transform here.
    /// </summary>
    public Transform bubbleNode;

    /// <summary>
    /// Every movement reads and writes this transform; Awake fills it in when it is left empty in
    /// the Inspector.
    /// </summary>
    public Transform Trans;



    /* Public */

    public bool IsPaused;
    /// <summary>
    /// Range in seconds of the random wait between points in a point list and between targets in
    /// the area walks.
    /// </summary>
    public float WaitMin = 1.5f;
    public float WaitMax = 4.5f;

    /// <summary>
    /// The offset from the current position to the target, set on each MoveStep and zeroed on start
    /// and stop; DoLocalAvoidance reads it on other units to tell whether two units move in
    /// opposing or matching directions.
    /// </summary>
    protected Vector3 MoveVector = Vector3.zero;



    #region External

    public event Action<Unit> OnStop {
        add { onStop += value; }
        remove { onStop -= value; }
    }

    public event Action<Unit, Vector3> OnMove {
        add { onMove += value; }
        remove { onMove -= value; }
    }

    /// <summary>
    /// True from a Move call until StopWalking, OnDisable or the end of a path-graph leg; the
    /// movement loops stop stepping once it turns false.
    /// </summary>
    public bool IsMoving {
        get;
        protected set;
    }
	#endregion



	#region Internal

	/// <summary>
	/// Despawns any current appearance first, so calling it again leaves only one; without a prefab
	/// it falls back to a UnitAppearance on this object.
	/// </summary>
	protected void SetupAppearance() {
		UnitAppearance.Despawn(appearance);
		appearance = appearancePrefab != null
			? UnitAppearance.Spawn(appearanceNode, appearancePrefab)
			: GetComponent<UnitAppearance>();
    }

    /// <summary>
    /// The appearance is built here only when a prefab is set and none is assigned, as with
    /// Inspector setup; Create sets the prefab after AddComponent has already run Awake, so it
    /// calls SetupAppearance itself.
    /// </summary>
    protected virtual void Awake() {
        if (Trans == null) Trans = transform;

        if (appearance == null && appearancePrefab != null) {
            SetupAppearance();
        }
    }
    #endregion



    #region Experimental

    /// <summary>
    /// Unlike the parameterless overload, a null prefab has no fallback: the old appearance is
    /// despawned and nothing replaces it.
    /// </summary>
    protected void SetupAppearance(Transform prefab) {
        appearancePrefab = prefab;
        UnitAppearance.Despawn(appearance);

        if (appearancePrefab != null) {
            appearance = UnitAppearance.Spawn(appearanceNode, appearancePrefab);
        }
    }

    /// <summary>
    /// Builds a root object with an appearance node child at its origin, adds the unit component
    /// and a bubble node, and returns the unit with the component disabled.
    /// </summary>
    public static TUnit Create<TUnit>(GameObject _prefab) where TUnit : Unit {
        var go = new GameObject();

        var nodeGo = new GameObject("appearence");
        nodeGo.transform.SetParent(go.transform, false);
        nodeGo.transform.localPosition = Vector3.zero;

        // AddComponent runs Awake at once, before the node and prefab fields below are set.
        var unit = go.AddComponent<TUnit>();
        unit.appearanceNode = nodeGo.transform;
        unit.appearancePrefab = _prefab.transform;

        unit.SetupAppearance();

        var bubbleNodeGo = unit.gameObject.FindChildGameObject("bubble node");
        Transform bubbleNode;
        // When no bubble node is found, one is made 2 units above the root and turned by the
        // billboard helper toward the main camera.
        if (bubbleNodeGo == null)
        {
            bubbleNodeGo = new GameObject("bubble node");
            bubbleNode = bubbleNodeGo.transform;
            bubbleNode.localScale = Vector3.one;
            bubbleNode.localPosition = new Vector3(0, 2, 0);
            Billboard.ApplyBillboardRotation(bubbleNode, Camera.main, false, false, true);

        }
        else
        {
            bubbleNode = bubbleNodeGo.transform;
        }

        unit.bubbleNode = bubbleNode;
        // Because worldPositionStays is false the local offset is kept, so a new node sits at (0,
        // 2, 0) relative to the root.
        bubbleNode.SetParent(go.transform, false);

		unit.enabled = false;

		return unit;
    }

    /// <summary>
    /// Used when unit setup in the editor
    /// </summary>
    public void InitManual() {
        // A unit that already has an appearance is left as is; otherwise the unit's own transform
        // serves as both node and prefab.
        if (appearance != null) return;
        appearanceNode = transform;
        appearancePrefab = transform;
        appearance = GetComponent<UnitAppearance>() ?? gameObject.AddComponent<UnitAppearance>();
    }

    #endregion



    EntityView _view;
    protected EntityView View {
        // Looked up on first use and then cached; CheckFree and DoLocalAvoidance skip the other
        // unit equal to View.Entity.
        get { return _view ?? (_view = GetComponent<EntityView>()); }
    }

    /// <summary>
    /// Units per second, used by MoveStep through Vector3.MoveTowards; at 1 and 60 frames a second,
    /// each step moves about 0.0167.
    /// </summary>
    protected virtual float GetSpeed() {
        return 1f;
    }

    protected virtual float GetHalfSize() {
        return 0.25f;
    }

    /// <summary>
    /// The default of null turns off both CheckFree and DoLocalAvoidance.
    /// </summary>
    protected virtual List<Unit> GetOthers() {
        return null;
    }

    /// <summary>
    /// This checks the coroutine rather than IsMoving, so it stays true during the waits between
    /// targets.
    /// </summary>
    public bool IsWalking() {
        return moveCoroutine != null;
    }

    public virtual void StopWalking() {
        if (moveCoroutine == null) return;
        var routine = moveCoroutine;
        // Cleared before MoveStop, so the stop listeners already see the unit as not moving.
        IsMoving = false;
        MoveStop();
        // MoveStop runs listeners that may start a new walk or stop this one, so the walk is
        // stopped only if it is still the one that was running.
        if (moveCoroutine != routine) return;
        StopCoroutine(moveCoroutine);
        moveCoroutine = null;
    }

	private Coroutine moveCoroutine;
	private UnityEngine.Coroutine pauseRoutine;

	/// <summary>
	/// A new call cancels the pending timer, so the pause ends _time after the latest call:
	/// Pause(2) followed by Pause(1) half a second later unpauses 1.5 seconds after the first call.
	/// The iTween-driven Bezier walk does not check IsPaused.
	/// </summary>
	public void Pause(float _time) {
		if (pauseRoutine != null) {
			StopCoroutine(pauseRoutine);
			pauseRoutine = null;
		}

		IsPaused = true;
		pauseRoutine = this.CallTimeout(() => {
			IsPaused = false;
		}, _time);
    }

    /// <summary>
    /// Returns true in every case; on an inactive object IsMoving is still set, but no coroutine
    /// starts, so IsWalking stays false.
    /// </summary>
    public virtual bool Move(Vector3 _point) {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_point));
        return true;
    }

    public virtual bool Move(params Vector3[] _points) {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_points));
        return true;
    }

    public virtual void Move(BezierPath _path) {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_path));
    }

    /// <summary>
    /// Wanders until stopped, choosing targets inside the area around the center in parent-local
    /// space.
    /// </summary>
    public virtual void MoveAround(Vector3 _center, Vector2 _area) {
        StopWalking();
        if (gameObject.activeSelf)
			moveCoroutine = StartCoroutine(WalkingRoutine(_center, _area));
    }

    public virtual void MoveAroundGlobal(Vector3 _center, Vector2 _area) {
        StopWalking();
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(WalkingRoutineGlobal(_center, _area));
    }

	/// <summary>
	/// Without path data it falls back to wandering around the current position within a 1 by 1
	/// area; when the first point is null, the graph position nearest the unit is used.
	/// </summary>
	public virtual void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null) {
		StopWalking();
		if (gameObject.activeSelf)
			moveCoroutine = StartCoroutine( _pathData != null ? 
				WalkingRoutine( _firstPoint, _pathData )
				: WalkingRoutine( Trans.position, new Vector3(1, 0, 1) ) );
    }

    IEnumerator MovingRoutine(BezierPath _path) {
        if (_path.count == 0) {
            // One frame passes first, so the walk is set before StopWalking ends it.
            yield return null;
            StopWalking();
        } else {
            // iTween moves the transform for the summed node distance divided by speed, then calls
            // StopWalking by message; that call is what ends the endless loop below.
            var speed = GetSpeed();

            var length = 0f;
            // Sums the distances from the first node to the next-to-last node; with four nodes,
            // that is segments 0-1 and 1-2.
            for (var i = 1; i < (_path.count-1); i++) {
                length += Vector3.Distance(_path[i], _path[i - 1]);
            }

            var start = _path.nodes.First().position;
            Trans.position = start;

            MoveStart(start);

            var cachedPosition = Trans.localPosition;

            iTween.MoveTo(gameObject, iTween.Hash(
                "path", _path.nodes,
                "time", length / speed,
                "looktime", 0.5f,
                "easetype", "linear",
                "oncomplete", "StopWalking"
            ));

            while (true) {
                yield return null;
                var position = Trans.localPosition;
                // With speed 0, MoveStep moves nothing and only reports a point one frame ahead: a
                // move from (0,0,0) to (0.1,0,0) reports (0.2,0,0).
                MoveStep(Trans, position + (position - cachedPosition), 0f);
                cachedPosition = position;
            }
        }
    }

    IEnumerator MovingRoutine(params Vector3[] _path) {
        if (_path.Length == 0) {
            yield return null;
            StopWalking();
            yield break;
        }
        var speed = GetSpeed();

        var i = 0;
        // One frame passes before the first step, so the caller has stored moveCoroutine before
        // StopWalking can run below.
        yield return null;
        while (i < _path.Length) {
            IsMoving = true;
            var destination = _path[i];
            // Only the first point raises MoveStart; later points go straight to stepping.
            if (i == 0) {
                MoveStart(destination);
            }
            // A target counts as reached within the square root of 0.3, about 0.55 units; clearing
            // IsMoving also ends the leg.
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving) {
                if (!IsPaused)
                    MoveStep(Trans, destination, speed);
                yield return null;
            }
            // The random wait falls only between points, never after the last one.
            if (++i < _path.Length) {
                yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            }
            while (IsPaused) {
                yield return null;
            }
        }
        // The routine ends itself through StopWalking, which also raises the stop listeners.
        StopWalking();
    }

    IEnumerator WalkingRoutine(Vector3 _center, Vector2 _area) {
        var speed = GetSpeed();

        // Targets are uniform in a rectangle the size of _area: with (4, 2), x lies in -2..2 and z
        // in -1..1 around the center, and y is unchanged.
        float halfWidth = _area.x * 0.5f;
        float halfHeight = _area.y * 0.5f;

        while (true) {
            IsMoving = true;
            var destination = _center + new Vector3(UnityEngine.Random.Range(-halfWidth, halfWidth), 0, UnityEngine.Random.Range(-halfHeight, halfHeight));
			
			MoveStart( destination );

			while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving) {
                if (!IsPaused)
					MoveStep( Trans, destination, speed );
				yield return null;
            }
            // Each reached target raises a stop before the wait, then the loop picks a new target.
            MoveStop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            while (IsPaused) {
                yield return null;
            }
        }
    }

    IEnumerator WalkingRoutineGlobal(Vector3 _center, Vector2 _area) {
        var parent = Trans.parent;
        var speed = GetSpeed();

        float halfWidth = _area.x * 0.5f;
        float halfHeight = _area.y * 0.5f;

        while (true) {
            IsMoving = true;
            var destination = _center + new Vector3(UnityEngine.Random.Range(-halfWidth, halfWidth), 0, UnityEngine.Random.Range(-halfHeight, halfHeight));
            // Converts the world target into the parent's local space, because movement and the
            // reached test both use localPosition; the parent is read once, at the start.
            if (parent != null) destination = parent.InverseTransformPoint(destination);

            MoveStart( destination );

            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving) {
                if (!IsPaused)
                    MoveStep( Trans, destination, speed );
                yield return null;
            }
            MoveStop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            while (IsPaused) {
                yield return null;
            }
        }
    }

    protected bool CheckFree(Vector3 _destination) {
        return CheckFree(_destination, GetOthers(), GetHalfSize());
    }

    protected float? DoLocalAvoidance() {
        return DoLocalAvoidance(GetOthers(), GetHalfSize());
    }

    protected bool CheckFree(Vector3 _destination, List<Unit> _others, float _size) {
        // A null list counts as free. A false result means some other unit lies within 0.75 of
        // size from the point.
        if (_others == null) return true;
        foreach (var o in _others) {
            if (o == null || o == View.Entity) continue;
            if (( _destination-o.Trans.localPosition ).magnitude < _size*0.75f) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Pushes this unit away from every other unit within twice _size, and returns a distance if
    /// any was that close, else null.
    /// </summary>
    protected float? DoLocalAvoidance(List<Unit> _others, float _size) {
        if (_others == null) return null;
        bool found = false;
        float distance = float.MaxValue;
        float dd = _size * 2;
        float dt = Time.deltaTime * 3;
        foreach (var o in _others) {
            if (o == null || o == View.Entity) continue;
            var dv = Trans.localPosition - o.Trans.localPosition;
            // Overwritten for every non-skipped unit, so the returned value is the distance to the
            // last unit examined, which need not be the one that caused a push.
            distance = dv.magnitude;
            if (distance < dd) {
                found = true;
                // The dot product of both MoveVectors, floored at -0.35. Below zero, the unit is
                // pushed apart by half the overlap and steps sideways along (dv.z, 0, -dv.x). Near
                // zero, it gets half the push and a quarter of the sidestep; otherwise it gets the
                // full push and no sidestep.
                float direction = Mathf.Max(-0.35f, Vector3.Dot(MoveVector, o.MoveVector));
                // With _size 0.25 at 60 frames a second, dt is 0.05; another unit 0.2 away gives
                // overlap 0.05 × 0.05 = 0.0025 and swap 0.3 × 0.05 × 0.5 = 0.0075. dv is not
                // normalized, so the push also scales with distance.
                float overlap = Mathf.Max(0, _size - distance) * dt;
                float swap = Mathf.Max(0, dd - distance) * dt * 0.5f;
                if (direction < 0) {
                    Trans.localPosition += dv * (overlap * 0.5f);
                    Trans.localPosition -= (direction - 0.1f) * new Vector3(dv.z, 0, -dv.x) * swap;
                } else if (Math.Abs(direction) < 0.01f) {
                    Trans.localPosition += dv * (overlap * 0.5f);
                    Trans.localPosition += new Vector3(dv.z, 0, -dv.x) * swap * 0.25f;
                } else {
                    Trans.localPosition += dv * overlap;
                }
            }
        }
        return found ? distance : (float?)null;
    }

    IEnumerator WalkingRoutine(UnitPathPosition currentPoint, UnitPath _pathData) {
        UnitPathPosition debugWPPreviosPointCache = null;
        // Without a start point, the graph position nearest the unit's world position is used.
        if (currentPoint == null) currentPoint = _pathData.GetNearest(Trans.position);

        var speed = GetSpeed();
        var halfSize = GetHalfSize();
        var others = GetOthers();
        while (true) {
            var tryCount = 0;
            var tryAgain = false;
            Vector3 destination;
            // Draws a random spot of the current graph position and redraws while CheckFree fails;
            // the post-increment allows six draws in all, and the last draw is used even if
            // occupied.
            do {
                destination = currentPoint.GetRandomPoint(true, Trans.parent);
                tryAgain = !CheckFree(destination, others, halfSize);
            } while (tryAgain && tryCount++ < 5);
            tryAgain = false;
            var totalTime = 0f;
            var localAvoidance = float.MaxValue;
            IsMoving = true;
			//we need to know when this unit reaches his destination
			MoveStart(  destination );
            // Exact equality is reachable because MoveTowards lands on the target once it is
            // within one step.
            while (Trans.localPosition != destination && IsMoving) {
                if (IsPaused) {
                    yield return null;
                    continue;
                }
                MoveStep( Trans, destination, speed );
                var local = DoLocalAvoidance(others, halfSize);
                // Blocked time grows on each frame where avoidance finds a unit and the distance
                // has not grown since the last frame; a frame with nobody near resets the
                // comparison value to MaxValue.
                if (local.HasValue) {
                    if (local.HasValue && localAvoidance >= local.Value)
                        totalTime += Time.deltaTime;
                }
                localAvoidance = local ?? float.MaxValue;
                // A total of one second of blocked time gives up on this target and marks a retry.
                if (totalTime >= 1f) {
                    tryAgain = true;
                    break;
                }
                yield return null;
            }
            IsMoving = false;
            MoveStop();
            // After giving up, the route restarts from the graph position nearest the unit, with
            // the old position passed to GetNext as the previous one, and the wait is cut to 5
            // percent.
            if (tryAgain) {
                debugWPPreviosPointCache = currentPoint;
                currentPoint = _pathData.GetNearest(Trans.position);
            }
            var nextPoint = _pathData.GetNext(currentPoint, debugWPPreviosPointCache);
            yield return new WaitForSeconds(UnityEngine.Random.Range(nextPoint.Wait.Left, nextPoint.Wait.Right)
                * (tryAgain ? 0.05f : 1));
            while (IsPaused) {
                yield return null;
            }
            debugWPPreviosPointCache = currentPoint;
            currentPoint = nextPoint;
        }
    }
    /// <summary>
    /// The appearance gets the local target plus the parent's world position, so the parent's
    /// rotation and scale are not applied.
    /// </summary>
    protected virtual void MoveStart(Vector3 _destination) {
        MoveVector = Vector3.zero;
        appearance.OnMove((Trans.parent != null ? Trans.parent.position : Vector3.zero) + _destination, 1);
    }
    protected virtual void MoveStep(Transform _trans, Vector3 _destination, float _speed) {
        appearance.OnMove((Trans.parent != null ? Trans.parent.position : Vector3.zero) + _destination, 1);
        // Taken before the step, so it holds the full remaining offset rather than the distance
        // moved.
        MoveVector = _destination - _trans.localPosition;
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
        onMove.Execute(this, _destination);
    }
    protected virtual void MoveStop() {
        MoveVector = Vector3.zero;
        // The appearance hears every stop, including nested stops that the guard below keeps from
        // the listeners.
        appearance.OnStop();
        // While the stop listeners run, a listener that calls StopWalking or Move re-entrantly
        // raises no second stop. Handlers added or removed meanwhile count from the next stop.
        if (isStopping) return;
        isStopping = true;
        onStop.Execute(this);
        isStopping = false;
    }
    private bool isStopping;

    /// <summary>
    /// Only IsMoving is cleared; moveCoroutine stays set, so IsWalking can still report true.
    /// </summary>
    protected virtual void OnDisable() {
        IsMoving = false;
    }
}
