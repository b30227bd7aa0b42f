/*
 * Airplane vehicle that turns on tilt, its trail and propeller spin and stops wiggling when a path
 * begins, then reverses all of these when the path is done. Propeller spin comes from a coroutine
 * whose rotation speed scales with a tweener value, lerped from zero to propellerSpeed. The
 * tweener is created lazily on the first toggle, and its callback stops the coroutine when called
 * with direction false. The static instance holds the last airplane to run Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;

public class Airplane : Vehicle
{
	public static Airplane instance;

	[SerializeField]
	protected GameObject trail;

	[Header("Propeller")]
	[SerializeField]
	private Transform[] propellers;

	[SerializeField]
	private ParticleSystem[] propellersParticles;
	private FloatLinearTweener propellerSpeedTweener;
	public float propellerSpeed = 900;

	#region base

	protected override void Awake()
	{
		base.Awake();

		instance = this;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void PathBegin()
	{
		base.PathBegin();

		ToggleTilt(true);

		trail.SetActive(true);
		TogglePropeller(true);
		ToggleWiggle(false);
    }

	protected override void PathDone()
	{
		ToggleTilt(false);

		trail.SetActive(false);
		TogglePropeller(false);
		ToggleWiggle(true);

		base.PathDone();
    }

	#endregion

	#region Explode

	private void OnTap()
	{
		if (!available) { return; }
	}

	#endregion

	#region Propeller

	private void SetupTweener()
	{
		propellerSpeedTweener = gameObject.AddComponent<FloatLinearTweener>();
		propellerSpeedTweener.Set(0, 0, 1f, 1f, 1f, null, (bool direction) => {
			if(direction == false) { StopCoroutine("PropellerRoutine"); }
		});
	}

	private void TogglePropeller(bool active)
	{
		if(propellerSpeedTweener == null) { SetupTweener(); }

		if (active)
		{
			// Only the first two particle systems are used, so the array needs at least two
			// entries.
			propellersParticles[0].Play();
			propellersParticles[1].Play();

			// Stopping first keeps a single spin routine running even if the propeller is toggled
			// on twice.
			StopCoroutine("PropellerRoutine");
			StartCoroutine("PropellerRoutine");

			propellerSpeedTweener.PlayForward();                        
		}
		else
		{
			propellersParticles[0].Stop();
			propellersParticles[1].Stop();

			propellerSpeedTweener.PlayReverse();        
		}
	}

	private IEnumerator PropellerRoutine()
	{
		while (true)
		{
			foreach(Transform t in propellers)
			{
				// Speed is in degrees per second around local Z; with the default 900 and a
				// tweener value of 0.5 this gives 450 degrees per second.
				t.Rotate(0, 0, Time.deltaTime * Mathf.Lerp(0, propellerSpeed, propellerSpeedTweener.value));
			}
			yield return null;
		}
	}

#endregion
}
