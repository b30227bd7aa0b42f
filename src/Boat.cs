/*
 * Boat vehicle that tilts and plays particles while following a path, and on player load snaps to
 * the last path node, facing along the final segment, and becomes available. If a path ends away
 * from the final node while cooldown is positive, base completion is delayed by a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;

public class Boat : Vehicle
{
	public static Boat instance;

	private ParticleSystem particleSystem;

	[SerializeField]
	private float cooldown;


	protected override void Awake()
	{
		base.Awake();

		instance = this;

		particleSystem = GetComponentInChildren<ParticleSystem>();
	}

	protected override void Start()
	{
		Player.OnLoaded += OnLoad;
	}

	protected void OnLoad(Player player, bool first)
	{
		StopCoroutine("StartPathRoutine");

		transform.position = path[path.nodes.Length - 1];
		// Needs at least two nodes; it faces from the second-to-last node toward the last.
		transform.rotation = Quaternion.LookRotation(path[path.nodes.Length - 1] - path[path.nodes.Length - 2]);

		available = true;
	}

	#region Base

	private void OnEnable()
	{
		ToggleWiggle(true);
	}

	protected override void PathBegin()
	{
		base.PathBegin();

		ToggleTilt(true);

		particleSystem.Play();
	}

	protected override void PathDone()
	{
		ToggleTilt(false);

		particleSystem.Stop();

		// Uses Unity's approximate Vector3 equality against the final node position.
		bool atEnd = path.nodes[path.nodes.Length - 1].transform.position == transform.position;

		if (atEnd == false && cooldown > 0)
		{
			StopCoroutine("PathDoneRoutine");
			StartCoroutine("PathDoneRoutine");
		}
		else
		{
			base.PathDone();		
		}
	}

	IEnumerator PathDoneRoutine()
	{
		while(cooldown > 0)
		{
			yield return new WaitForSeconds(1f);

			// The cooldown is used up for good: with 3 the first early stop waits three seconds,
			// and later early stops finish at once.
			cooldown -= 1f;
		}
		base.PathDone();
	}

	#endregion

	#region Explode

	private void OnTap()
	{
		Debug.Log("tap");
	}

	#endregion
}
