/*
 * Tutorial action that sets FloatingGUI visibility for its root to IsVisible and completes at
 * once.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class QuestActionsArrowsEnable : TutorialAction
{
	public const string Name = "Misc/ArrowsEnable";

	public bool IsVisible = true;

	protected override void Begin()
	{
		FloatingGUI.SetVisible(Root, IsVisible);
		Complete();
	}
}
