/*
 * Runs the assigned Action through its Execute extension, then completes the step at once.
 */
using System;
using Mimenia.SDK.Tutorial;

public class TutorialActionExecute : TutorialAction
{
	public System.Action Action;
	public TutorialActionExecute()
	{
	}

	protected override void Begin()
	{
		this.Action.Execute();
		this.Complete();
	}
    
}
