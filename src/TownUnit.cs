using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// A unit walking through the town on the pathfinding grid (citizens, tourists, cars): each move
/// goes through the Seeker's search, so it keeps to the cells its tags allow, and it rests only at
/// the points it was sent to.
/// </summary>
public class TownUnit : Unit {
    public float Speed = 1f;
    /// <summary>
    /// Wandering around a spot also goes through the grid search instead of straight lines.
    /// </summary>
    public bool MoveAroundWithNavigator;

    private Seeker seeker;
    private Coroutine navigation;
    private int request;

    protected override void Awake() {
        base.Awake();
        seeker = GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();
    }

    protected override float GetSpeed() {
        return Speed;
    }

    /// <summary>
    /// Walks to the point (in the parent's space). False when the unit cannot walk now.
    /// </summary>
    public override bool Move(Vector3 _point) {
        return Move(new[] { _point });
    }

    /// <summary>
    /// Walks to each point in turn (in the parent's space), resting at each but the last. The
    /// route is searched on the grid; without one the unit stops where it is.
    /// </summary>
    public override bool Move(params Vector3[] _points) {
        StopWalking();
        if (_points == null || _points.Length == 0 || !gameObject.activeInHierarchy) {
            return false;
        }
        IsMoving = true;
        navigation = StartCoroutine(NavigationRoutine(_points, false));
        return true;
    }

    public override void MoveAround(Vector3 _center, Vector2 _area) {
        if (!MoveAroundWithNavigator) {
            base.MoveAround(_center, _area);
            return;
        }
        StopWalking();
        if (!gameObject.activeInHierarchy) {
            return;
        }
        IsMoving = true;
        navigation = StartCoroutine(WanderRoutine(_center, _area));
    }

    public override void StopWalking() {
        if (navigation != null) {
            StopCoroutine(navigation);
            navigation = null;
            request++;
            IsMoving = false;
            MoveStop();
        }
        base.StopWalking();
    }

    /// <summary>
    /// Stops walking at once.
    /// </summary>
    public void Stop() {
        StopWalking();
    }

    private IEnumerator WanderRoutine(Vector3 _center, Vector2 _area) {
        float halfWidth = _area.x * 0.5f;
        float halfHeight = _area.y * 0.5f;
        while (true) {
            var destination = _center + new Vector3(Random.Range(-halfWidth, halfWidth), 0f, Random.Range(-halfHeight, halfHeight));
            yield return StartCoroutine(NavigationRoutine(new[] { destination }, true));
            yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));
            while (IsPaused) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// One leg per point: search the route, follow its nodes without stopping, rest, go on. With
    /// _keepGoing the routine returns after the legs instead of stopping the unit.
    /// </summary>
    private IEnumerator NavigationRoutine(Vector3[] _points, bool _keepGoing) {
        var parent = Trans.parent;
        for (int leg = 0; leg < _points.Length; leg++) {
            Vector3 start = Trans.position;
            Vector3 end = parent != null ? parent.TransformPoint(_points[leg]) : _points[leg];

            List<Vector3> route = null;
            int ticket = ++request;
            seeker.StartPath(start, end, p => {
                if (ticket == request) {
                    route = p.vectorPath;
                }
            });
            while (route == null) {
                yield return null;
            }

            if (route.Count == 0) {
                // No way there: the walk ends here.
                break;
            }

            IsMoving = true;
            MoveStart(_points[leg]);
            for (int i = 0; i < route.Count; i++) {
                Vector3 target = parent != null ? parent.InverseTransformPoint(route[i]) : route[i];
                target.y = Trans.localPosition.y;
                while (Trans.localPosition != target && IsMoving) {
                    if (!IsPaused) {
                        MoveStep(Trans, target, GetSpeed());
                    }
                    yield return null;
                }
            }

            if (leg + 1 < _points.Length) {
                MoveStop();
                yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));
                while (IsPaused) {
                    yield return null;
                }
            }
        }

        if (_keepGoing) {
            MoveStop();
            yield break;
        }
        navigation = null;
        IsMoving = false;
        MoveStop();
    }
}
