/*
 * Removes the owner's targets, either at once or after an animation. With UseAnimation, Begin
 * gathers view transforms from entity targets and from UI targets that are not RectTransforms, one
 * or all per FirstTargetOnly. routine, run on Player.Current, starts KillIt on each, waits out the
 * shrink and then destroys the targets. WaitForAnimation decides whether Complete runs in Begin or
 * after the destruction.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionDestroy : TutorialAction
{
	public const string Name = "Entities/Destroy";

	public bool WaitForAnimation;

	public bool UsePuffEffect;

	public bool FirstTargetOnly = true;

	public bool UseAnimation = true;

	public TutorialActionDestroy()
	{
	}

	protected override void Begin()
	{
		if (!this.UseAnimation)
		{
			this.DestroyTargets(this.Owner.Targets, this.Owner.UITargets);
			this.Complete();
			return;
		}
		List<Transform> transforms = new List<Transform>(this.Owner.Targets.Count + this.Owner.UITargets.Count);
		foreach (EntityBase item in this.Owner.Targets)
		{
			if (item == null || item.ViewObject == null)
			{
				continue;
			}
			transforms.Add(item.ViewObjectTransform);
			if (!this.FirstTargetOnly)
			{
				continue;
			}
			break;
		}
		// UI targets are gathered only when all targets are wanted or no entity had a view object.
		if (!this.FirstTargetOnly || transforms.Count == 0)
		{
			foreach (GameObject uITarget in this.Owner.UITargets)
			{
				if (uITarget == null || uITarget.transform is RectTransform)
				{
					continue;
				}
				transforms.Add(uITarget.transform);
				if (!this.FirstTargetOnly)
				{
					continue;
				}
				break;
			}
		}
		if (transforms.Count < 0)
		{
			this.Complete();
			return;
		}
		Player.Current.StartCoroutine(this.routine(transforms));
		if (!this.WaitForAnimation)
		{
			this.Complete();
		}
	}

	private IEnumerator KillIt(Transform _target)
	{
		yield return null;
		// The sign keeps a mirrored x scale mirrored through every keyframe.
		float sign = (_target.localScale.x > 0f ? 1f : -1f);
		Vector3 position = _target.position;
		// With sign -1 the scale goes (-1, 1, 1), (-1.2, 0.9, 1.2), (-1.15, 0.95, 1.15), (-1.1,
		// 1.1, 1.1), (-1, 1, 1) and then to zero, with 0.5 given as the tween time.
		TweenScaleMulti.Begin(_target.gameObject, 0.5f, _target.localScale, new Vector3[] { new Vector3(sign, 1f, 1f), new Vector3(sign * 1.2f, 0.9f, 1.2f), new Vector3(sign * 1.15f, 0.95f, 1.15f), new Vector3(sign * 1.1f, 1.1f, 1.1f), new Vector3(sign, 1f, 1f), Vector3.zero });
		if (this.UsePuffEffect)
		{
			// The puff plays at the position read before the tween, once the shrink has had its
			// 0.5 s.
			yield return new WaitForSeconds(0.5f);
			ClickerObjectBase.PlayPuff(position, "Puff");
		}
	}

	private IEnumerator routine(List<Transform> _targets)
	{
		// The targets are taken now: without WaitForAnimation the owner goes on and may change them.
		List<EntityBase> targets = new List<EntityBase>(this.Owner.Targets);
		List<GameObject> uiTargets = new List<GameObject>(this.Owner.UITargets);
		foreach (Transform tg in _targets)
		{
			this.StartCoroutine(this.KillIt(tg));
		}
		// Waits for KillIt's first frame and the 0.5 s scale animation before removing the targets.
		yield return null;
		yield return new WaitForSeconds(0.5f);
		this.DestroyTargets(targets, uiTargets);
		if (this.WaitForAnimation)
		{
			this.Complete();
		}
	}

	private void DestroyTargets(List<EntityBase> _targets, List<GameObject> _uiTargets)
	{
		// With FirstTargetOnly, the first non-null entity is destroyed and the method returns, so
		// UI targets are reached only when no such entity exists.
		foreach (EntityBase item in _targets)
		{
			if (item == null)
			{
				continue;
			}
			item.Destroy(false, true);
			if (!this.FirstTargetOnly)
			{
				continue;
			}
			return;
		}
		foreach (GameObject uITarget in _uiTargets)
		{
			if (uITarget == null || uITarget.transform is RectTransform)
			{
				continue;
			}
			UnityEngine.Object.Destroy(uITarget);
			if (!this.FirstTargetOnly)
			{
				continue;
			}
			break;
		}
	}
}
