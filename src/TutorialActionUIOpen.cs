/*
 * Opens the window whose type is stored in Target, optionally passing the owner's first target,
 * and completes at once. A null Target just completes.
 */
using System;
using Mimenia.SDK.GUI;

public class TutorialActionUIOpen : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/OpenWindow";

	[TypeSerialisedFilter(typeof (WindowBase))]
	public TypeSerialized Target;

	public bool OpenForTarget;

	protected override void Begin()
	{
		if (this.Target != null)
		{
			// The stored type is cast to Type to look up the window instance.
			var window = GUIManager.Instance.GetWindow((Type) this.Target);
			if (this.OpenForTarget)
				window.Open(this.Owner.Targets.First());
			else
				window.Open();
		}
		
		this.Complete();
	}
}
