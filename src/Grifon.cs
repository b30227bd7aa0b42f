/*
 * Drives a flying board vehicle tied to an EntityBoard owner, which it finds through a parent
 * EntityView. It subscribes to the owner's reward and quest events. Collected rewards play a
 * hand-over animation, and the deferred item effects are re-anchored to the bag. Items for
 * unfinished quest tasks play a use animation before they are destroyed. Between trips it switches
 * between a reward-ready pose and a random wing idle loop. While moving along its path it fades
 * the shadows with height and picks the carry animation by direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;

public class Grifon : Vehicle, IClickable
{
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Animator wingAnimator;

	[SerializeField]
	private GameObject bag;

	EntityBoard owner;

	[SerializeField]
	private SpriteRenderer[] shadows;
	/// <summary>
	/// Filled in Awake in the same order as shadows; each entry of shadowGroundY holds that
	/// shadow's starting world Y, which serves as ground level.
	/// </summary>
	private Transform[] shadowTran;
	private float[] shadowGroundY;

	[SerializeField]
	private GameObject readyEffect;

	[SerializeField]
	private LoadedItem loadedItemPrefab;
	 
	/// <summary>
	/// Smoothed squared horizontal speed, updated on every OnMove.
	/// </summary>
	private float speedSaved;

	private List<LoadedItem> loadedItems = new List<LoadedItem>();

	/// <summary>
	/// Kept so that SetStayAnim can stop the random wing loop when rewards are waiting.
	/// </summary>
	private Coroutine stayWingsCoroutine;

	protected override void Awake()
	{
		shadowTran = new Transform[shadows.Length];
		shadowGroundY = new float[shadows.Length];

		for (int i = shadows.Length - 1; i >= 0; --i)
		{
			shadowTran[i] = shadows[i].transform;
			shadowGroundY[i] = shadowTran[i].position.y;
		}

		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		// The owner stays null without a parent EntityView or when the entity is not an
		// EntityBoard; SetStayAnim then falls back to the plain idle branch.
		var view = GetComponentInParent<EntityView>();
		if (view != null)
		{
			owner = view.Entity as EntityBoard;
		}

		if (owner != null)
		{
			owner.OnBeforeCollectReward += DoBeforeCollect;
			owner.OnCollectReward += OnCollected;
			owner.OnQuestComplete += OnRemovedItems;
		}

		SetStayAnim();
	}

	void OnDestroy()
	{
		if (owner != null)
		{
			owner.OnBeforeCollectReward -= DoBeforeCollect;
			owner.OnCollectReward -= OnCollected;
			owner.OnQuestComplete -= OnRemovedItems;
		}
	}

	protected override bool UseOrientPath()
	{
		return false;
	}

	/// <summary>
	/// Opens the item effect delay; OnCollected closes it with EffectDelayEnd.
	/// </summary>
	void DoBeforeCollect()
	{
		owner.Player.Items.EffectDelayBegin();
	}

	void OnRemovedItems(EntityBoard entityBoard, QuestInfo quest)
	{ 
		StartCoroutine(RemoveRoutine(quest.tasks));
	} 

	/// <summary>
	/// Skips tasks whose progress already reaches itemCount. For the rest it takes the first loaded
	/// item bound to that task, plays its use clip or waits 0.5s, then removes and destroys it. The
	/// loop stops at the first unfinished task that has no item. Example: tasks A (3/3) and B (1/2)
	/// skip A and consume B's item.
	/// </summary>
	IEnumerator RemoveRoutine(List<QuestTask> tasks)
	{
		foreach (var t in tasks)
		{
			if (t.progress >= t.itemCount)
				continue;

			LoadedItem loadedItem = null;

			foreach (var i in loadedItems)
			{
				if (i.questTask == t)
				{
					loadedItem = i;
					break;
				}
			}

			if (loadedItem != null)
			{
				var itemAnimation = loadedItem.GetComponent<Animation>();
				if (itemAnimation)
				{
					// The clip name comes from the task data name in lowercase, so data named
					// "Gem" plays "use_gem".
					itemAnimation.Play("use_" + t.Data.name.ToLower());
					yield return new WaitWhile(() => itemAnimation.isPlaying);
				}
				else
				{
					yield return new WaitForSeconds(.5f);
				}

				loadedItems.Remove(loadedItem);
				Destroy(loadedItem.gameObject);
			}
			else break;

			yield return new WaitForSeconds(.5f);
		}
	}

	void OnCollected(bool _isCollected)
	{
		// The delay is ended whether or not the reward was collected, so every DoBeforeCollect is
		// paired; the effects are only played on collect.
		var effect = owner.Player.Items.EffectDelayEnd();

		if (_isCollected)
		{
			StartCoroutine(PlayCollectRoutine(effect));
		}

		readyEffect.SetActive(false);
	}

	/// <summary>
	/// Points every stacked effect at the bag, runs them 2s into give_reward, and returns to the
	/// stay pose 2s later.
	/// </summary>
	IEnumerator PlayCollectRoutine(PlayerItems.EffectStack _effect)
	{
		animator.CrossFadeInFixedTime("give_reward", 0.2f);
		foreach (var effect in _effect.Stack)
		{
			effect.Object = bag;
		}

		yield return new WaitForSeconds(2.0f);

		owner.Player.Items.EffectDelayExecute(_effect);

		yield return new WaitForSeconds(2.0f);

		SetStayAnim();
	}

	/// <summary>
	/// Without an owner, or with no rewards, it plays wait1 with random wings. With rewards
	/// pending, it shows stay_box with steady Flying wings and the ready effect.
	/// </summary>
	void SetStayAnim()
	{
		if (owner == null)
		{
			stayWingsCoroutine = StartCoroutine(StayWingsRoutine());
			animator.CrossFadeInFixedTime("wait1", 0.2f);
			readyEffect.SetActive(false);
		}
		else if (owner.Rewards.Count > 0)
		{
			animator.CrossFadeInFixedTime("stay_box", 0.2f);
			if (stayWingsCoroutine != null)
				StopCoroutine(stayWingsCoroutine);
			wingAnimator.CrossFade("Flying", 0);
			readyEffect.SetActive(true);
		}
		else
		{
			animator.CrossFadeInFixedTime("wait1", 0.2f);
			stayWingsCoroutine = StartCoroutine(StayWingsRoutine());
			readyEffect.SetActive(false);
		}
	}

	/// <summary>
	/// Loops while available. Each pass picks staticOpen or FlyingSlow and yields a frame so the
	/// state info describes the new clip. For staticOpen it waits out the rest of the clip,
	/// otherwise 2s, and that wait runs twice. Example: a 1.5s clip at normalizedTime 0 waits 3s in
	/// total.
	/// </summary>
	IEnumerator StayWingsRoutine()
	{
		while(available)
		{
			string[] anim = { "staticOpen", "FlyingSlow" };

			var randomInt = UnityEngine.Random.Range(0, anim.Length);
			wingAnimator.Play(anim[randomInt]);
			yield return null;

			var current = wingAnimator.GetCurrentAnimatorStateInfo(0);
			var time = randomInt == 0 ? current.length * (1 - current.normalizedTime) : 2.0f;
			yield return new WaitForSeconds(time);
			yield return new WaitForSeconds(time);
		}
	}

	protected override void PathDone()
	{
		// Captured before base.PathDone, so the second puff depends on the direction the finished
		// path had.
		var isGoingBack = IsGoingBack;

		if (IsGoingBack)
		{
			PlayPuff(transform.position, "Puff");
			animator.Play("go_box");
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

		for (var i = shadows.Length - 1; i >= 0; --i)
		{
			// Height above ground times 0.25, clamped: 2 units up gives alpha 0.5, so the shadow
			// is half visible; at 4 units or more it vanishes.
			var alpha = Mathf.Clamp01((_positionCurrent.y - shadowGroundY[i]) * 0.25f);
			shadows[i].color = new Color(1, 1, 1, 1 - alpha);
		}

		// Squared horizontal step divided by frame time, eased 5% toward the new value on each
		// move.
		var speed = (_positionCurrent - _positionPrevious).SetY(0).sqrMagnitude / Time.deltaTime;
		speedSaved = Mathf.Lerp(speedSaved, speed, 0.05f);

		animator.CrossFade(!IsGoingBack ? "go_box" : "go_bag", 0);
	}

	/// <summary>
	/// On the way back it plays take_order, yields a frame so the state info is current, waits for
	/// the rest of the clip, then blends into go_bag.
	/// </summary>
	protected override IEnumerator StartPathPrepareRoutine(Transform[] _path)
	{
		if (IsGoingBack)
		{
			wingAnimator.CrossFade("Flying", 0);
			animator.Play("take_order");
			yield return null;

			var current = animator.GetCurrentAnimatorStateInfo(0);
			yield return new WaitForSeconds(current.length * (1 - current.normalizedTime));
			animator.CrossFade("go_bag", 0.2f);
		}
		else
		{
			animator.Play("go_box");
			yield return null;
		}
	}

	/// <summary>
	/// Selection is forwarded only when an owner entity exists.
	/// </summary>
	public void OnTap()
	{
		if (owner != null)
		{
			owner.GetData<ComponentMapObjectData>().OnObjectSelect();
		}
	}
}
