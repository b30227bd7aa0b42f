/*
 * Completes the step after Seconds via a coroutine. End stops the coroutine, so an interrupted
 * step never completes late.
 */
using System.Collections;
using UnityEngine;

public class TutorialActionWait : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/Wait";

	public float Seconds = 1;

	protected override string Autoname()
	{
		return base.Autoname() + " for " + this.Seconds + " seconds";
	}

	protected override void Begin()
	{
		this.StartCoroutine(this.WaitForComplete());
	}

	protected override void End()
	{
		this.StopAllCoroutines();
	}

	private IEnumerator WaitForComplete()
	{
		// Zero or negative Seconds yields null, which waits a single frame.
		yield return this.Seconds > 0 ? new WaitForSeconds(this.Seconds) : null;
		this.Complete();
	}
}
