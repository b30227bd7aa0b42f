/*
 * Turns animation on or off, per IsEnabled, for each entity target's view object and each UI
 * target, then completes at once.
 */
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionBlockAnim : TutorialAction
{
	public const string Name = "Visual/AllowAnim";

	public bool IsEnabled = true;

	public TutorialActionBlockAnim()
	{
	}

	protected override string Autoname()
	{
		return "AllowAnim: " + this.IsEnabled;
	}

	protected override void Begin()
	{
		foreach (EntityBase entityBase in Owner.Targets)
		{
			if (entityBase == null)
			{
				continue;
			}
			PlayOn(entityBase.ViewGameObject);
		}
		foreach (GameObject iTarget in Owner.UITargets)
		{
			PlayOn(iTarget);
		}
		this.Complete();
	}

	private void PlayOn(GameObject _target)
	{
		// Null UI targets arrive here unchecked and are ignored.
		if (_target == null)
		{
			return;
		}
		// An Animator found in the children takes precedence; the Spine SkeletonAnimation is only
		// checked when none exists, and a target with neither just gets a warning.
		Animator componentInChildren = _target.GetComponentInChildren<Animator>();
		if (componentInChildren != null)
		{
			componentInChildren.enabled = this.IsEnabled;
			return;
		}
		SkeletonAnimation skeletonAnimation = _target.GetComponentInChildren<SkeletonAnimation>();
		if (skeletonAnimation != null)
		{
			skeletonAnimation.enabled = this.IsEnabled;
		}
		else
		{
			Debug.LogWarning("Object " + _target.name + " does not have MechAnim/Spine animator components!");
		}
	}
}
