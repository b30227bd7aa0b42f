/*
 * Runs a sled vehicle with reindeer whose owner is an EntitySleds found through a parent
 * EntityView. It starts parked at the last path point. It listens for reward collection, hands
 * deferred item effects to itself, and idles with a reward particle when rewards wait. While
 * moving, it pins the shadows to the ground and fades them with height. It also picks walk or run
 * clips from a smoothed speed and scales the reindeer animation speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class Sleds : Vehicle, IClickable
{
	public Animator Anim;
	public SpriteRenderer[] Shadows;
	public UnitAppearance2D[] Reindeers;
	public ParticleSystem RewardEffect;

	/// <summary>
	/// Cached in Awake with the same indices as Shadows; the Y values are ground heights.
	/// </summary>
	private Transform[] shadowTran;
	private float[] shadowGroundY;

	private EntitySleds owner;
	private float speedSaved;
	
	protected override bool UseOrientPath()
	{
		return false;
	}

	protected override void Awake()
	{
		base.Awake();

		available = true;

		collider.enabled = true;
		// Starts at the path's final point, so the path needs at least one point before Awake
		// runs.
		transform.position = path[path.count - 1];

		shadowTran = new Transform[Shadows.Length];
		shadowGroundY = new float[Shadows.Length];

		for (int i = Shadows.Length - 1; i >= 0; --i)
		{
			shadowTran[i] = Shadows[i].transform;
			shadowGroundY[i] = shadowTran[i].position.y;
		}
	}

	protected override void Start()
	{
		base.Start();

		var view = GetComponentInParent<EntityView>();
		if (view != null)
		{
			owner = view.Entity as EntitySleds;
		}

		if (owner != null)
		{
			owner.OnBeforeCollectReward += DoBeforeCollect;
			owner.OnCollectReward += OnCollected;
		}

		SetStayAnim();
	}
    private void DoBeforeCollect()
    {
        owner.Player.Items.EffectDelayBegin();
    }
	void OnDestroy()
	{
		if (owner != null)
		{
			owner.OnBeforeCollectReward -= DoBeforeCollect;
			owner.OnCollectReward -= OnCollected;
		}
	}
	/// <summary>
	/// EffectDelayEnd always closes the delay opened in DoBeforeCollect; the particle is stopped
	/// and the hand-over played only on collect.
	/// </summary>
	void OnCollected(bool _isCollected)
	{
		var effect = owner.Player.Items.EffectDelayEnd();

		if (_isCollected)
		{
			RewardEffect.Stop();
			StartCoroutine(PlayCollectRoutine(effect));
		}
		
	}

	/// <summary>
	/// Effects are anchored to the sled itself and run 0.3s after stay_give starts.
	/// </summary>
	IEnumerator PlayCollectRoutine(PlayerItems.EffectStack _effect)
	{
		Anim.CrossFadeInFixedTime("stay_give", 0.2f);
		foreach(var effect in _effect.Stack)
		{
			effect.Object = gameObject;
		}

		yield return new WaitForSeconds(0.3f);
		owner.Player.Items.EffectDelayExecute(_effect);
	}

	/// <summary>
	/// Clears the reward particle and sled sound, then picks stay_produkt or stay. Each reindeer
	/// idles at a speed from 0.97 to 1.03 and a random clip offset, so they do not move in step.
	/// </summary>
	void SetStayAnim()
	{
		RewardEffect.Stop();
		AudioController.Stop("sleds");

		if (owner == null)
		{
			Anim.CrossFadeInFixedTime("stay", 0.2f);
		}
		else
		{
			Anim.CrossFadeInFixedTime(owner.Rewards.Count > 0 ? "stay_produkt" : "stay", 0.2f);

			if (owner.Rewards.Count > 0)
			{
				RewardEffect.Play();
			}
		}

		foreach (var i in Reindeers)
		{
			i.IsMoving = false;
			i.StartRandomUpdater();
			if (i.IsAnimatorReady)
			{
				i.Animator.speed = UnityEngine.Random.Range(0.97f, 1.03f);
				i.Animator.CrossFade(i.IdleAnimationStates.GetRandom().Hash, 0.2f, 0, UnityEngine.Random.value);
			}
		}
	}

	public void OnTap()
	{
		if (owner != null)
		{
			owner.GetData<ComponentMapObjectData>().OnObjectSelect();
		}
	}

	protected override void PathBegin()
	{
		// Reset so the smoothed speed of a new trip starts from rest.
		speedSaved = 0;
		ToggleWiggle(false);
		ToggleTilt(false);

		base.PathBegin();
	}

	protected override void PathDone()
	{
		AudioController.Stop("sleds");
		var isGoingBack = IsGoingBack;

		if (IsGoingBack)
		{
			PlayPuff(transform.position, "Puff");
			Anim.Play("run_back");
		}
		else
		{
			SetStayAnim();
		}

		base.PathDone();

		if (isGoingBack)
		{
			PlayPuff(transform.position, "Puff");
		}
	}

	protected override void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
	{
		base.OnMove(_trans, _positionPrevious, _positionCurrent, _nodeRotation);

		for (var i = Shadows.Length - 1; i >= 0; --i)
		{
			var alpha = Mathf.Clamp01((_positionCurrent.y - shadowGroundY[i]) * 0.25f);
			// Each shadow is kept at its ground Y while only its alpha follows the sled's height.
			shadowTran[i].position = shadowTran[i].position.SetY(shadowGroundY[i]);
			Shadows[i].color = new Color(1, 1, 1, 1 - alpha);
		}

		// Sampled before and after smoothing; the reindeer clips change only when speedSaved
		// crosses 0.6, for example from 0.58 to 0.61.
		var fastRun = speedSaved > 0.6f;
		float speed;

		speed = (_positionCurrent - _positionPrevious).SetY(0).sqrMagnitude / Time.deltaTime;
		speedSaved = Mathf.Lerp(speedSaved, speed, 0.05f);

		var fastRun2 = speedSaved > 0.6f;
		if (IsGoingBack)
		{
			Anim.CrossFadeInFixedTime(!fastRun2 ? "go" : "run", 0.2f);
		}
		else
		{
			Anim.CrossFadeInFixedTime(!fastRun2 ? "go_back" : "run_back", 0.2f);
		}
		
		foreach (var i in Reindeers)
		{
			if (i.IsAnimatorReady && fastRun != fastRun2)
			{
				i.Animator.CrossFade(!fastRun2 ? "go" : "go_2", 0.2f, 0, UnityEngine.Random.value);
			}

			// Uses the raw speed rather than the smoothed one: 0.04 gives 0.8, and 0.08 or more
			// reaches the cap of 1.
			i.Animator.speed = Mathf.Clamp(0.6f + speed * 5, 0.6f, 1);
		}
	}

	/// <summary>
	/// Going back, it waits out stay_takes, starts the sled sound and sends the sled and reindeer
	/// into go; otherwise it starts run_back and triggers go_2 on each reindeer.
	/// </summary>
	protected override IEnumerator StartPathPrepareRoutine(Transform[] _path)
	{
		if (IsGoingBack)
		{
			Anim.Play("stay_takes");
			yield return null;

			var current = Anim.GetCurrentAnimatorStateInfo(0);
			yield return new WaitForSeconds(current.length * (1 - current.normalizedTime));

			AudioController.Play("sleds", transform);
			Anim.CrossFade("go", 0.2f);
			foreach (var i in Reindeers)
			{
				i.Animator.CrossFade("go", 0.2f);
			}
		}
		else
		{
			Anim.Play("run_back");
			foreach (var i in Reindeers)
			{
				i.TriggerState("go_2");
			}
			yield return null;
		}
	}
}
