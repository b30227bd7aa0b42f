/*
 * Waits out the remaining time of the current state of the first Animator found, searching entity
 * targets first and then UI targets, and completes. Only that one animator is waited on, and with
 * no animator the step completes at once.
 */
using System.Collections;
using UnityEngine;

public class TutorialActionWaitForAnim : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/WaitForAnim";
	protected override void Begin()
	{
		foreach (var target in this.Owner.Targets)
		{
			if (target == null)
				continue;
			var anim = target.GetViewComponentInChildren<Animator>();
			if (anim != null)
			{
				this.StartCoroutine(this.WaitForAnim(anim));
				return;
			}
		}

		foreach (var target in this.Owner.UITargets)
		{
			var anim = target.GetComponentInChildren<Animator>();
			if (anim != null)
			{
				this.StartCoroutine(this.WaitForAnim(anim));
				return;
			}
		}
		
		this.Complete();
	}

	private IEnumerator WaitForAnim(Animator _anim)
	{
		yield return null;
		var state = _anim.GetCurrentAnimatorStateInfo(0);
		// The remaining time is the length times the unplayed fraction. For example, a 2 s state
		// at normalizedTime 0.25 waits 1.5 s.
		yield return new WaitForSeconds(state.length * (1 - state.normalizedTime));
		this.Complete();
	}
}
