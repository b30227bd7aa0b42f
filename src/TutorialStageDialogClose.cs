/*
 * Hides the tutorial interface window, passing Weak to Hide, and completes at once.
 */
using System;
using Mimenia.SDK.Entities;

public class TutorialStageDialogClose : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/DialogClose";
	public const string Description = "Скрывает окно диалогов.";
	
	/// <summary>
	/// Not serialized, so it stays false unless code sets it.
	/// </summary>
	[NonSerialized]
	public bool Weak = false;

	protected override void Begin()
	{
		UITutorialInterface.Hide(this.Weak);
		this.Complete();
	}
}
