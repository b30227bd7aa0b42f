/*
 * Closes the chosen window if it is open, or calls CloseAllWindows(true) when no window is set,
 * then completes at once.
 */
using Mimenia.SDK.GUI;

public class TutorialActionUIClose : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/CloseWindow";

	public WindowBase Target;

	protected override void Begin()
	{
		if (this.Target == null)
		{
			GUIManager.Instance.CloseAllWindows(true);
		}
		else if (this.Target.IsOpened)
		{
			this.Target.Close();
		}
		
		this.Complete();
	}
}
