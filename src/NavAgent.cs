/*
 * Drives an object along a queue of waypoints by asking a pathfinding Seeker for a path to each
 * waypoint in turn. MoveToPoint fills the queue and starts a coroutine that waits for map
 * generation to end. ConstructPath then takes one waypoint and requests a path, and its callback
 * flattens the result and runs MoveRoutine. MoveRoutine never changes the transform; it passes
 * each next corner to onMove and waits until the position comes within about 0.03 units of it. At
 * the last corner, the next waypoint is requested, or Stop clears the state and raises onStop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class NavAgent : MonoBehaviour
{
	private Queue<Vector3> waypoints = new Queue<Vector3>();

	private bool moving;

	private bool constructingPath;

	public EventHandler onStop;

	public DirectionEventHandler onMove;

	private Vector3[] path;

	[NonSerialized]
	public bool WaitForGateCheck;

	private Seeker seek;

	private void Awake()
	{
		seek = (base.gameObject.GetComponent<Seeker>() ?? base.gameObject.AddComponent<Seeker>());
		MonoModifier component = base.gameObject.GetComponent<MonoModifier>();
		if (component != null)
		{
			seek.RegisterModifier(component);
		}
	}

	public bool IsMoving()
	{
		return moving || constructingPath;
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		moving = false;
		constructingPath = false;
	}

	private void Refresh(EntityBuilder _entityBuilder, bool _b)
	{
		if (_b && moving)
		{
			ConstructPath();
		}
	}

	public bool MoveToPoint(params Vector3[] _points)
	{
		if (_points.Length == 0)
		{
			return false;
		}
		// A single point closer than about 0.71 units (squared distance under 0.5) counts as
		// already reached.
		if (_points.Length <= 1 && (_points.Last() - base.transform.position).sqrMagnitude < 0.5f)
		{
			Stop();
			return false;
		}
		waypoints = new Queue<Vector3>(_points);
		// The new queue is kept, but a build still in progress is cancelled through Stop instead
		// of being restarted.
		if (constructingPath)
		{
			Stop();
			return false;
		}
		StopCoroutine("ConstructPathRoutine");
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine("ConstructPathRoutine");
		}
		return true;
	}

	private IEnumerator ConstructPathRoutine()
	{
		constructingPath = true;
		// Waits while Map.IsGenerating is true, so path building starts only once that flag turns
		// false.
		while (Map.IsGenerating)
		{
			yield return null;
		}
		ConstructPath();
	}

	private void ConstructPath()
	{
		if (waypoints.Count == 0)
		{
			Stop();
			return;
		}
		constructingPath = true;
		seek.StartPath(base.transform.position, waypoints.Dequeue(), delegate(Path p)
		{
			// Results that arrive after Stop has cleared constructingPath, or after the object is
			// destroyed, are dropped.
			if (!constructingPath || this == null)
			{
				return;
			}
			if (moving)
			{
				Stop();
			}
			path = p.vectorPath.ToArray();
			// Flattening every corner to Y 0 keeps the arrival test on the ground plane.
			for (int i = path.Length - 1; i >= 0; i--)
			{
				path[i] = path[i].SetY(0f);
			}
			constructingPath = false;
			OnPathCalculated();
			if (base.gameObject.activeSelf)
			{
				StartCoroutine(MoveRoutine(path));
			}
		});
	}

	public void OnPathCalculated()
	{
	}

	protected IEnumerator MoveRoutine(Vector3[] _path)
	{
		if (_path.Length == 0)
		{
			yield return null;
			Stop();
			yield break;
		}
		moving = true;
		int lastIndex = _path.Length - 1;
		Transform transform = base.transform;
		int index = 0;
		// The target is the corner after index. With three corners, the agent aims at corner 1
		// first, and the leg ends once index reaches 2.
		Vector3 target = _path[Mathf.Min(lastIndex, index + 1)];
		while (moving)
		{
			if (index == lastIndex)
			{
				yield return null;
				if (waypoints.Count > 0)
				{
					// Clearing moving first keeps the callback's Stop from raising onStop between
					// legs.
					moving = false;
					ConstructPath();
				}
				else
				{
					Stop();
				}
				yield break;
			}
			if (onMove != null)
			{
				onMove(target);
			}
			if ((transform.position - target).sqrMagnitude < 0.001f)
			{
				index++;
				target = _path[Mathf.Min(lastIndex, index + 1)];
			}
			yield return null;
		}
	}

	public void Stop()
	{
		// Stop also ends every finished route, and onStop fires only if a leg was under way.
		seek.ReleaseClaimedPath();
		StopAllCoroutines();
		constructingPath = false;
		if (moving)
		{
			moving = false;
			if (onStop != null)
			{
				onStop();
			}
		}
	}

	private void OnDrawGizmos()
	{
		if (path == null || path.Length == 0)
		{
			return;
		}
		Gizmos.color = Color.white;
		for (int i = 0; i < path.Length - 1; i++)
		{
			Gizmos.DrawLine(path[i], path[i + 1]);
		}
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(base.transform.position, 0.1f);
		Gizmos.DrawCube(path[Mathf.Max(path.Length - 1, 0)], new Vector3(0.1f, 1f, 0.1f));
	}

	public delegate void DirectionEventHandler(Vector3 point);

	public delegate void EventHandler();
}
